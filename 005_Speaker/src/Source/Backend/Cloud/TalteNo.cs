using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NAudio.Wave;

namespace Speaker
{
    /// <summary>
    /// Voice provider backed by the TalteNo service.
    /// </summary>
    [TtsCloud(Id = "talteno", Name = "TalteNo", Description = "1.0.0", ValueType = typeof(TalteNoSettings))]
    public class TalteNoVoiceProvider : WasapiAudioPlayer
    {
        private readonly TalteNoSettings s;
        private readonly TalteNoClient tmClient;
        private List<RemoteVoice> voices;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TalteNoVoiceProvider(CredentialsBase b)
        {
            if (!(b is TalteNoSettings cs))
            {
                throw new ArgumentException("Incorrect class type");
            }
            s = cs;
            tmClient = new TalteNoClient(s.UserId, s.ApiKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TtsCloudVoice ConvertVoiceToCloud(RemoteVoice b)
        {
            return new TtsCloudVoice("TalteNo" + b.GetApiName(), "Unknown", b, TextToSpeech.Identity.Id, TextToSpeech.Identity.Name);
        }

        public override async Task<List<TtsCloudVoice>> ListServicesAsync()
        {
            voices = await tmClient.GetVoices().ConfigureAwait(continueOnCapturedContext: false);
            Entries = new List<TtsCloudVoice>();
            Entries.AddRange(voices.Select(ConvertVoiceToCloud).OrderBy((TtsCloudVoice a) => a.Name));
            return Entries;
        }

        public override async Task SaveAsync(VoiceClip req)
        {
            RemoteVoice voice = req.VoiceData as RemoteVoice;
            req.Retries = req.text.Length;
            MemoryStream stream = await tmClient.TtsFromText(voice, req.text);
            byte[] buffer = stream.GetBuffer();
            WaveFormat waveFormat = new WaveFormat(32000, 16, 1);
            BufferedWaveProvider bufferedWaveProvider = new BufferedWaveProvider(waveFormat)
                {
                    BufferLength = buffer.Length
                };
            bufferedWaveProvider.ReadFully = false;
            bufferedWaveProvider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);
            req.Length = bufferedWaveProvider.BufferDuration;
            req.Format = waveFormat;
            req.Audio = buffer;
            OnFaulted(TextToSpeech.Identity.Id);
            if (!req.SaveOnly)
            {
                PlayBuffered(bufferedWaveProvider, req.RequestId, req.Volume);
                stream.Dispose();
            }
        }
    }
}

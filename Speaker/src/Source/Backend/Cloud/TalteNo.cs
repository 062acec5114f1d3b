/*
 * Wraps a remote text-to-speech client as a voice provider. The constructor accepts only
 * API-key-and-user credentials and builds the client from them. ListVoicesAsync fetches the
 * service's voices, caches them and returns them as name-sorted entries. SpeakAsync synthesizes
 * MP3 audio and stores its length, format and bytes on the request, then plays it unless playback
 * is skipped.
 */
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
    [Service(Id = "talteno", Name = "TalteNo", Version = "1.0.0", ValueType = typeof(UserApiKeyCredentials))]
    public class TalteNoVoiceProvider : WasapiAudioPlayer
    {
        private readonly UserApiKeyCredentials s;
        private readonly VoiceClient tmClient;
        private List<TalteNoVoice> voices;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TalteNoVoiceProvider(CredentialsBase b)
        {
            // A null argument or any other credentials subtype fails this pattern match, so s is
            // always set once construction succeeds.
            if (!(b is UserApiKeyCredentials cs))
            {
                throw new ArgumentException("Incorrect class type");
            }
            s = cs;
            tmClient = new VoiceClient(s.ApiKey, s.UserId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private VoiceInfo ConvertVoiceToCloud(TalteNoVoice b)
        {
            // The display name is the provider name plus the voice name, so a voice "Anna" becomes
            // "TalteNoAnna"; the raw voice object is kept as the entry's voice data.
            return new VoiceInfo("TalteNo" + b.Name, "Unknown", b, Registration.Attribute.Id, Registration.Attribute.Name);
        }

        public override async Task<List<VoiceInfo>> ListVoicesAsync()
        {
            voices = await tmClient.GetVoicesAsync().ConfigureAwait(continueOnCapturedContext: false);
            Entries = new List<VoiceInfo>();
            Entries.AddRange(voices.Select(ConvertVoiceToCloud).OrderBy((VoiceInfo a) => a.Name));
            return Entries;
        }

        public override async Task SpeakAsync(VoiceClip req)
        {
            TalteNoVoice voice = req.VoiceData as TalteNoVoice;
            req.TextLength = req.Text.Length;
            MemoryStream stream = await tmClient.TextToSpeech(voice, req.Text);
            byte[] buffer = stream.ToArray();
            // ToArray copies the bytes whatever the position, while the rewind lets Mp3FileReader
            // parse from the first frame.
            stream.Seek(0, SeekOrigin.Begin);
            Mp3FileReader mp3 = new Mp3FileReader(stream);
            req.Length = mp3.TotalTime;
            req.Format = mp3.Mp3WaveFormat;
            req.Audio = buffer;
            OnRendered(Registration.Attribute.Id);
            if (!req.SkipPlayback)
            {
                PlayMp3File(mp3, req.DeviceId, req.Volume);
                stream.Dispose();
                mp3.Dispose();
            }
        }
    }
}

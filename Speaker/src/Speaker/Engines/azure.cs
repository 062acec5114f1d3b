/*
 * Turns text into speech through the Speech SDK and lists the voices that the configured
 * subscription offers. ListItemsAsync fetches the voices, keeps them, and exposes them as
 * name-sorted VoiceProfile entries whose payload is the SDK VoiceInfo. SubmitAsync expects a clip
 * carrying one of those payloads. It wraps the escaped clip title in SSML with optional rate and
 * pitch prosody, then synthesizes 48 kHz 16-bit mono PCM. It stores the audio and its metadata on
 * the clip, and plays it when the clip is marked as streamed.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using NAudio.Wave;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

[ServiceOption(Id = "azure", Name = "Azure Cognitive Services", Description = "1.0.0", ValueType = typeof(AzureSpeechCredentials))]
public class AzureVoiceProvider : AudioPlugin {
    /// <summary>
    /// Holds the subscription key and service region, which every SDK call reads; it is set once by
    /// the constructor.
    /// </summary>
    private readonly AzureSpeechCredentials _settings;

    /// <summary>
    /// Raw SDK voices from the last ListItemsAsync call; each call replaces them.
    /// </summary>
    private List<VoiceInfo> _voices;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AzureVoiceProvider(SettingsBase sett) {
        // Any settings object that is not AzureSpeechCredentials, null included, is rejected, so
        // _settings is never null afterwards.
        AzureSpeechCredentials evnt = sett as AzureSpeechCredentials;
        if (evnt is null) {
            throw new ArgumentException("Azure engine params does not have expected type.");
        }

        _settings = evnt;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private VoiceProfile MapVoice(VoiceInfo info) {
        // Builds the profile name from a fixed prefix and the SDK voice name with one substring
        // replaced, and keeps the locale, the raw VoiceInfo as payload and the host's id and name.
        return new VoiceProfile(Module.q<string>(948422313) + info.Name.Replace(Module.q<string>(-1710679546), Module.q<string>(-822124196)), info.Locale, info, Host.Descriptor.Id, Host.Descriptor.Name);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync() {
        var config = SpeechConfig.FromSubscription(_settings.SubscriptionKey, _settings.ServiceRegion);
        var speechSynthesizer = new SpeechSynthesizer(config);
        var voices = await speechSynthesizer.GetVoicesAsync("");
        _voices = voices.Voices.ToList();

        // Order by name fo a nicer experience
        Tracks = new List<VoiceProfile>();
        var x = _voices.Select(ConvertVoice);
        var y = x.OrderBy(v => v.Name);
        Tracks.AddRange(y);
        return Tracks;
    }

    /// <summary>
    /// The clip's VoiceData must be a VoiceInfo, as placed there by MapVoice, since its Name,
    /// Locale and ShortName are read without a check.
    /// </summary>
    public override async Task SubmitAsync(AudioClip cmbt) {
        var voice = cmbt.VoiceData as VoiceInfo;
        var config = SpeechConfig.FromSubscription(_settings.SubscriptionKey, _settings.ServiceRegion);
        // This output format matches the 48000 Hz, 16-bit, mono WaveFormat used below, so the
        // returned bytes can be buffered without conversion.
        config.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff48Khz16BitMonoPcm);
        config.SpeechSynthesisVoiceName = voice.Name;
        var speechSynthesizer = new SpeechSynthesizer(config, null);
        var ssml = SsmlTemplates.Escape(cmbt.Title);
        var prosody = new List<string>();
        // Rate is scaled by 5 and clamped to the range -50 to 100; for example, Rate 4 gives 20
        // and Rate 30 gives 150, which is clamped to 100, while Rate 0 adds no entry.
        var rateValue = cmbt.Rate * 5.0;
        if (rateValue != 0) {
            if (rateValue < -50) {
                rateValue = -50;
            }

            if (rateValue > 100) {
                rateValue = 100;
            }

            prosody.Add(Module.p<string>(1273818496) + rateValue.ToString(Module.r<string>(-1190055293)) + Module.p<string>(-1137897538));
        }

        // Pitch comes from Volume: Volume 0.5 gives (1 - 0.5) * 5 * -1 = -2.5, Volume 1 gives 0
        // and no entry, and Volume 12 gives 55, which is clamped to 50.
        var pitchValue = (1.0 - cmbt.Volume) * 5.0 * -1;
        if (pitchValue != 0) {
            if (pitchValue < -50) {
                pitchValue = -50;
            }

            if (pitchValue > 50) {
                pitchValue = 50;
            }

            prosody.Add(Module.r<string>(167396364) + pitchValue.ToString(Module.p<string>(-1337456697)) + Module.q<string>(-1373976866));
        }

        var sb = new StringBuilder();
        sb.Append(Module.s<string>(1691466557) + voice.Locale + Module.r<string>(414897497));
        sb.Append(Module.o<string>(1199435607) + voice.ShortName +
                  Module.q<string>(-882900541));
        // The prosody wrapper is added only when at least one rate or pitch entry exists;
        // otherwise the escaped text sits directly inside the voice element.
        if (prosody.Count > 0) {
            var quotedList = string.Join(Module.p<string>(-1365541779), prosody);
            sb.Append(Module.s<string>(-651947974) + quotedList + Module.p<string>(647055937));
            sb.Append(ssml);
            sb.Append(Module.s<string>(-1853380818));
        } else {
            sb.Append(ssml);
        }

        sb.Append(Module.r<string>(1697108012));
        sb.Append(Module.o<string>(1007816470));
        cmbt.SynthText = sb.ToString();
        // Channel records the raw title length and SampleOffset the length of the full SSML string
        // that was sent.
        cmbt.Channel = cmbt.Title.Length;
        cmbt.SampleOffset = sb.Length;
        var result = await speechSynthesizer.SpeakSsmlAsync(sb.ToString());
        if (result.Reason == ResultReason.SynthesizingAudioCompleted) {
            using (var stream = AudioDataStream.FromResult(result)) {
                using (var memStream = new MemoryStream()) {
                    var buffer = new byte[16000];
                    uint readBytes;
                    // The stream is drained in 16000-byte chunks until ReadData returns 0; each
                    // chunk writes only the bytes actually read.
                    while ((readBytes = stream.ReadData(buffer)) > 0) {
                        memStream.Write(buffer, 0, (int)readBytes);
                    }

                    var bytes = memStream.ToArray();
                    // A completed result with no audio still counts as a failure.
                    if (bytes.Length == 0) {
                        throw new ProviderException(Module.p<string>(-1225116369) + cmbt.VoiceName +
                                                   Module.o<string>(1832977016) + Host.Descriptor.Name + Module.r<string>(1922831438));
                    }

                    var targetFormat = new WaveFormat(48000, 16, 1);
                    // The buffer length is set to the exact byte count, so AddSamples fits all of
                    // it. BufferDuration then gives the clip length: 192000 bytes at 96000 bytes
                    // per second is 2 seconds.
                    var wavProvider = new BufferedWaveProvider(targetFormat) { BufferLength = bytes.Length, ReadFully = false };
                    cmbt.Format = targetFormat;
                    wavProvider.AddSamples(memStream.GetBuffer(), 0, (int)memStream.Length);
                    cmbt.Length = wavProvider.BufferDuration;

                    cmbt.Bytes = bytes;
                    // Listeners are notified once Bytes, Format and Length are set, before any
                    // playback starts.
                    OnStateChanged(Host.Descriptor.Id);
                    if (cmbt.IsStreamed) {
                        // playback
                        PlayBuffered(wavProvider, cmbt.GroupId, cmbt.Speed);
                    }
                }
            }
        } else {
            // Only cancelled results have SDK cancellation details to log; every result other than
            // completed ends in the exception below.
            if (result.Reason == ResultReason.Canceled) {
                var cancellationDetails = SpeechSynthesisCancellationDetails.FromResult(result);
                Log.Debug(Module.p<string>(-1225116369) + cmbt.VoiceName + Module.r<string>(-1785762227) + voice.ShortName + Module.s<string>(220176687));
                Log.Debug(string.Format(Module.p<string>(1543590360), cancellationDetails.ErrorCode));
                Log.Debug(Module.p<string>(45414875) + cancellationDetails.ErrorDetails);
            }

            throw new ProviderException(string.Format(Module.s<string>(613589666), cmbt.VoiceName, Host.Descriptor.Name,
                                       result.Reason));
        }
    }

    /// <summary>
    /// Method-group target for the Select in ListItemsAsync; it just forwards to MapVoice.
    /// </summary>
    private VoiceProfile ConvertVoice(VoiceInfo item) {
        return MapVoice(item);
    }
}

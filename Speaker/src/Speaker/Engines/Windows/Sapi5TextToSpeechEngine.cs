/*
 * Lists the installed speech synthesis voices as voice profiles and turns an audio clip's text
 * into PCM audio using one of them. The constructor creates one synthesizer and caches the
 * installed-voice list. ListItemsAsync filters and sorts that cache into Tracks. SubmitAsync finds
 * the requested voice in the same cache, wraps the escaped title in SSML and synthesizes into
 * memory. It then fills the clip's format, length and bytes, raises a state change, and plays the
 * buffer unless the clip is streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;

[ServiceOption(Id = "sapi5", Name = "Sapi5", Description = "1.0.0")]
public class Sapi5VoiceProvider : AudioPlugin
{
    private const string ExcludedVoicePrefix = "EXCLUDED_VOICE_PREFIX";

    private readonly System.Speech.Synthesis.SpeechSynthesizer _synthesizer;
    private readonly System.Collections.Generic.IReadOnlyCollection<System.Speech.Synthesis.InstalledVoice> _voices;

    private readonly List<string> _voicesToOutput = new List<string>()
    {
        "Microsoft Zira",
        "Microsoft David",
        "Microsoft Hazel",
        "Microsoft Mark",
        "Microsoft Heera"
    };

    public Sapi5VoiceProvider(SettingsBase settings) : base()
    {
        _synthesizer = new System.Speech.Synthesis.SpeechSynthesizer();
        _synthesizer.SetOutputToDefaultAudioDevice();
        // The voice list is read once here and reused by both listing and submitting.
        _voices = _synthesizer.GetInstalledVoices();
    }

    private VoiceProfile CreateVoiceProfile(System.Speech.Synthesis.VoiceInfo voiceInfo)
    {
        return new VoiceProfile(voiceInfo.Name, voiceInfo.Culture.Name, voiceInfo, Host.Descriptor.Id, Host.Descriptor.Name);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync()
    {
        // Tracks is replaced rather than appended to, so repeated calls do not duplicate profiles.
        Tracks = new List<VoiceProfile>();

        var all = _voices
            .Where(v => v.Enabled)
            .Where(v => v.VoiceInfo.Culture != null)
            .Where(v => !v.VoiceInfo.Name.StartsWith(ExcludedVoicePrefix))
            .Select(v => CreateVoiceProfile(v.VoiceInfo))
            .OrderBy(v => v.Name);

        Tracks.AddRange(all);

        return Tracks;
    }

    public override async Task SubmitAsync(AudioClip request)
    {
        // First throws InvalidOperationException when no voice matches the name
        // case-insensitively, before the try block below is reached.
        var installedVoice = _voices
            .First(v => string.Equals(v.VoiceInfo.Name, request.VoiceName, StringComparison.OrdinalIgnoreCase));

        try
        {
            _synthesizer.SelectVoice(installedVoice.VoiceInfo.Name);
        }
        catch (Exception)
        {
            throw new ArgumentOutOfRangeException("Unable to use voice:" + request.VoiceName);
        }

        // The synthesizer accepts rates from -10 to 10 only.
        _synthesizer.Rate = (int) request.Rate;
        _synthesizer.Volume = 100;

        // Escaping keeps markup characters in the title from breaking the SSML document.
        var text = SsmlTemplates.EscapeText(request.Title);

        var builder = new StringBuilder();

        builder.Append(
            $"<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"{installedVoice.VoiceInfo.Culture}\">");

        builder.Append(
            $"<voice name=\"{installedVoice.VoiceInfo.Name}\">");

        builder.Append(text);
        builder.Append("</voice>");
        builder.Append("</speak>");

        request.Ssml = builder.ToString();
        request.Channel = request.Title.Length;
        request.SampleOffset = builder.Length;

        using (var memStream = new MemoryStream())
        {
            _synthesizer.SetOutputToAudioStream(memStream,
                new System.Speech.AudioFormat.SpeechAudioFormatInfo(44100,
                    System.Speech.AudioFormat.AudioBitsPerSample.Sixteen,
                    System.Speech.AudioFormat.AudioChannel.Stereo));
            _synthesizer.SpeakSsml(builder.ToString());
            memStream.Seek(0, SeekOrigin.Begin);

            var bytes = memStream.ToArray();

            // This must match the synthesis format above, or the computed duration and playback
            // will be wrong.
            var waveFormat = new WaveFormat(44100, 16, 2);
            var prov = new BufferedWaveProvider(waveFormat);
            // Sizing the buffer to the data lets AddSamples fit exactly, so BufferDuration is the
            // clip length: at 176400 bytes per second, 352800 bytes gives 2 seconds.
            prov.BufferLength = bytes.Length;
            // With ReadFully off, reads end once the buffer drains instead of padding with
            // silence.
            prov.ReadFully = false;
            prov.AddSamples(bytes, 0, bytes.Length);

            request.Format = waveFormat;
            request.Length = prov.BufferDuration;
            request.Bytes = bytes;

            OnStateChanged(Host.Descriptor.Id);

            // Streamed clips return with their bytes filled but without local playback.
            if (request.IsStreamed)
            {
                return;
            }

            PlayBuffered(prov, request.GroupId, request.Speed);
        }
    }
}

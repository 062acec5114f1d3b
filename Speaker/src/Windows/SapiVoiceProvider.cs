/*
 * Turns text into speech with the System.Speech synthesizer and can play the result. The
 * constructor creates one synthesizer and stores a snapshot of the installed voices.
 * ListVoicesAsync and SpeakAsync both read that snapshot. ListVoicesAsync publishes the usable
 * voices as descriptors. SpeakAsync selects a voice, builds SSML, renders it into memory as 44.1
 * kHz 16-bit stereo PCM, and records the audio, format and duration on the clip. It then signals
 * OnRendered and, unless told to skip, plays the audio through the inherited WASAPI player. Each
 * call changes the shared synthesizer's voice, rate, volume and output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using NAudio.Wave;

[Service(Id = "sapi5", Name = "Sapi5", Version = "1.0.0")]
public class SapiVoiceProvider : WasapiAudioPlayer
{
    private readonly SpeechSynthesizer synthesizer;
    private readonly IReadOnlyCollection<InstalledVoice> installedVoices;
    /// <summary>
    /// Pitch picks one of these names by index, so their order matters.
    /// </summary>
    private readonly List<string> voiceNames = new List<string>
    {
        "Microsoft Zira",
        "Microsoft David",
        "Microsoft Hazel",
        "Microsoft Mark",
        "Microsoft Heera"
    };

    public SapiVoiceProvider(CredentialsBase credentials)
    {
        synthesizer = new SpeechSynthesizer();
        synthesizer.SetOutputToDefaultAudioDevice();
        installedVoices = synthesizer.GetInstalledVoices();
    }

    private VoiceInfo CreateDescriptor(System.Speech.Synthesis.VoiceInfo voice)
    {
        return new VoiceInfo(voice.Name, voice.Culture.Name, voice, Registration.Attribute.Id, Registration.Attribute.Name);
    }

    public override Task<List<VoiceInfo>> ListVoicesAsync()
    {
        // Entries is replaced on each call, not added to.
        Entries = new List<VoiceInfo>();
        Entries.AddRange(installedVoices
            .Where(v => v.Enabled && v.VoiceInfo.Culture != null)
            .Where(v => !v.VoiceInfo.Name.StartsWith("Microsoft Speech"))
            .Select(ToDescriptor)
            .OrderBy(v => v.Name));

        return Task.FromResult(Entries);
    }
    private VoiceInfo ToDescriptor(InstalledVoice voice)
    {
        return CreateDescriptor(voice.VoiceInfo);
    }

    public override async Task SpeakAsync(VoiceClip query)
    {
        // First throws if no installed voice matches, before the catch below can wrap the error.
        InstalledVoice installedVoice = installedVoices.First(
            v => string.Equals(v.VoiceInfo.Name, query.VoiceName, StringComparison.OrdinalIgnoreCase));

        try
        {
            synthesizer.SelectVoice(installedVoice.VoiceInfo.Name);
        }
        catch (Exception)
        {
            throw new ArgumentOutOfRangeException("Invalid voice " + query.VoiceName);
        }

        // The cast drops any fraction, so 2.7 becomes 2.
        synthesizer.Rate = (int)query.Rate;
        string content = TextNormalizer.TransformWords(query.Text);

        synthesizer.Volume = 100;

        System.Text.StringBuilder ssmlBuilder = new System.Text.StringBuilder();
        ssmlBuilder.Append($"<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"{installedVoice.VoiceInfo.Culture}\">");
        // Pitch plus 2 is clamped to 0..4. For example, pitch 0 gives index 2, pitch -5 gives 0,
        // and pitch 9 gives 4.
        ssmlBuilder.Append($"<voice name=\"{voiceNames[Math.Max(0, Math.Min(voiceNames.Count - 1, (int)query.Pitch + 2))]}\">");
        ssmlBuilder.Append(content.EscapeMarkup());
        ssmlBuilder.Append("</voice></speak>");

        string ssml = ssmlBuilder.ToString();
        // The clip keeps the exact SSML that was spoken.
        query.Annotation = ssmlBuilder.ToString();
        query.TextLength = query.Text.Length;
        query.SsmlLength = ssmlBuilder.Length;

        using MemoryStream waveStream = new MemoryStream();
        // Output goes to memory instead of the speakers, and the format matches the WaveFormat
        // built below.
        synthesizer.SetOutputToAudioStream(waveStream, new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Stereo));
        synthesizer.SpeakSsml(ssml);
        waveStream.Seek(0, SeekOrigin.Begin);

        byte[] buffer = waveStream.ToArray();
        WaveFormat waveFormat = new WaveFormat(44100, 16, 2);

        BufferedWaveProvider provider = new BufferedWaveProvider(waveFormat);
        // The buffer is sized to the rendered audio so AddSamples can take it all at once.
        provider.BufferLength = buffer.Length;
        provider.ReadFully = false;
        provider.AddSamples(buffer, 0, buffer.Length);

        query.Audio = buffer;
        query.Format = waveFormat;
        // The duration comes from the buffer length and the format.
        query.Length = provider.BufferDuration;
        OnRendered(Registration.Attribute.Id);

        if (!query.SkipPlayback)
        {
            // Playback runs only after the clip holds its audio and OnRendered has fired.
            PlayBuffered(provider, query.DeviceId, query.Volume);
        }
    }
}

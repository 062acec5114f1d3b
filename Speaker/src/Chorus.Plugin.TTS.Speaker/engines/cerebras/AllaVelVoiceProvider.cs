/*
 * Signs in to a remote speech service with email and password credentials, lists its voices and
 * turns each clip into SSML, synthesized audio and playback. One API client is built in the
 * constructor and shared by every call. SpeakAsync maps the clip's rate and pitch into prosody
 * attributes, records the markup and its lengths on the clip, then buffers the returned audio as
 * 16-bit mono PCM and plays it unless playback is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;

/// <summary>
/// AllaVel voices served by the AllaVel web services, played through the WASAPI output.
/// </summary>
[Service(Id = "cerevoice", Name = "AllaVel Web Services", Version = "1.0.0",
           ValueType = typeof(EmailPasswordCredentials),
           Required = true)]
public class AllaVelVoiceProvider : WasapiAudioPlayer
{
    private readonly EmailPasswordCredentials _settings;
    private readonly SpeechApiClient _client;

    public AllaVelVoiceProvider(CredentialsBase settings)
    {
        // Any other credentials type is rejected, with the parameter name as the exception
        // message.
        _settings = settings as EmailPasswordCredentials
            ?? throw new ArgumentException(nameof(settings));
        _client = CreateClient();
    }

    public override async Task<bool> LoginAsync()
    {
        try
        {
            return await _client.LoginAsync(_settings.Email, _settings.Password);
        }
        catch (ApiStateException)
        {
            return false;
        }
    }

    public override async Task LogoutAsync()
    {
        await _client.LogoutAsync();
    }

    private VoiceInfo CreateVoice(AllaVelVoice voice)
    {
        var displayName = "AllaVel " + voice.DisplayName + " - " + voice.Language + " - " + voice.Gender;
        return new VoiceInfo(displayName, voice.Accent, voice, Registration.Attribute.Id, Registration.Attribute.Name);
    }

    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        var voices = await _client.GetVoicesAsync().ConfigureAwait(false);
        // Entries is replaced rather than appended to, so repeated calls do not duplicate voices.
        Entries = new List<VoiceInfo>();
        Entries.AddRange(voices
            .Select(CreateVoice)
            .OrderBy(v => v.Name));
        return Entries;
    }

    public override async Task SpeakAsync(VoiceClip clip)
    {
        var voice = clip.VoiceData as AllaVelVoice;
        var text = TextNormalizer.TransformWords(clip.Text).EscapeMarkup();

        // Each rate step moves 5 points from 100%: rate 4 gives 120%, rate 30 gives 250, clamped
        // to 200; rate 0 adds no attribute.
        double rate = 100d + clip.Rate * 5d;
        if (rate < -190d)
            rate = -190d;
        else if (rate > 200d)
            rate = 200d;

        var xw = new List<string>();
        if (rate != 100d)
            xw.Add("rate=\"" + rate.ToString("0") + "%\"");

        // Pitch becomes a volume percentage: pitch 1 gives 0 and no attribute, pitch 3 gives
        // (1-3)*5*-1 = 10%.
        double volume = (1d - clip.Pitch) * 5d * -1d;
        if (volume != 0d)
        {
            if (volume < -100d)
                volume = -100d;
            else if (volume > 100d)
                volume = 100d;
            xw.Add("volume=\"" + volume.ToString("0") + "%\"");
        }

        var builder = new StringBuilder();
        builder.Append("<speak>");
        if (xw.Count > 0)
        {
            var attributes = string.Join(" ", xw);
            builder.Append("<prosody " + attributes + ">");
            builder.Append(text);
            builder.Append("</prosody>");
        }
        else
        {
            builder.Append(text);
        }
        builder.Append("</speak>");

        clip.Annotation = builder.ToString();
        clip.TextLength = clip.Text.Length;
        clip.SsmlLength = builder.Length;

        var ms = await _client.SynthesizeAsync(voice, clip.Annotation);
        var audioBytes = ms.ToArray();
        // The buffer is sized to the whole response, so BufferDuration is the clip's length: 44100
        // bytes at 22050 Hz, 16-bit mono, is one second.
        var format = new WaveFormat(voice.SampleRate, 16, 1);
        var bwp = new BufferedWaveProvider(format);
        bwp.BufferLength = audioBytes.Length;
        bwp.ReadFully = false;
        bwp.AddSamples(ms.GetBuffer(), 0, (int)ms.Length);

        clip.Format = format;
        clip.Length = bwp.BufferDuration;
        clip.Audio = audioBytes;
        // The render notice fires before the skip check, so it is raised even when nothing is
        // played.
        OnRendered(Registration.Attribute.Id);
        if (clip.SkipPlayback)
            return;

        PlayBuffered(bwp, clip.DeviceId, clip.Volume);
        ms.Dispose();
    }

    internal static SpeechApiClient CreateClient()
    {
        return new SpeechApiClient();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;

/// <summary>
/// AllaVel voices served by the AllaVel web services, played through the WASAPI output.
/// </summary>
[TTSEngine(Id = "cerevoice", Name = "AllaVel Web Services", Description = "1.0.0",
           ValueType = typeof(EmailLoginCredentials),
           Required = true)]
public class AllaVelVoiceProvider : WasapiAudioPlayer
{
    private readonly EmailLoginCredentials _settings;
    private readonly AllaVelClient _client;

    public AllaVelVoiceProvider(CredentialsBase settings)
    {
        _settings = settings as EmailLoginCredentials
            ?? throw new ArgumentException(nameof(settings));
        _client = CreateClient();
    }

    public override async Task<bool> ValidateAsync()
    {
        return await _client.ValidateAsync(_settings.Email, _settings.Password);
    }

    public override async Task InitializeAsync()
    {
        await _client.ConnectAsync();
    }

    private TTSVoice CreateVoice(RemoteVoice2 voice)
    {
        var displayName = "" + voice.GetDisplayName() + "" + voice.GetLocale() + "" + voice.GetGender();
        return new TTSVoice(displayName, voice.GetSummary(), voice, Info.Identity.Id, Info.Identity.Name);
    }

    public override async Task<List<TTSVoice>> ListServicesAsync()
    {
        var voices = await _client.GetVoiceListAsync().ConfigureAwait(false);
        Entries = new List<TTSVoice>();
        Entries.AddRange(voices
            .Select(CreateVoice)
            .OrderBy(v => v.Name));
        return Entries;
    }

    public override async Task SaveAsync(VoiceClip clip)
    {
        var voice = clip.VoiceData as RemoteVoice2;
        var text = TextNormalizer.TransformWords(clip.Text);

        double pitch = 100d + clip.Weight * 5d;
        if (pitch < -190d)
            pitch = -190d;
        else if (pitch > 200d)
            pitch = 200d;

        var xw = new List<string>();
        if (pitch != 100d)
            xw.Add("" + pitch.ToString("") + "");

        double rate = (1d - clip.Rate) * 5d * -1d;
        if (rate != 0d)
        {
            if (rate < -100d)
                rate = -100d;
            else if (rate > 100d)
                rate = 100d;
            xw.Add("" + rate.ToString("") + "");
        }

        var builder = new StringBuilder();
        builder.Append("");
        if (xw.Count > 0)
        {
            var attributes = string.Join("", xw);
            builder.Append("" + attributes + "");
            builder.Append(text);
            builder.Append("");
        }
        else
        {
            builder.Append(text);
        }
        builder.Append("");

        clip.Annotation = builder.ToString();
        clip.Retries = clip.Text.Length;
        clip.Attempts = builder.Length;

        var ms = await _client.SendRequestAsync(voice, clip.Annotation);
        var audioBytes = ms.GetBuffer();
        var format = new WaveFormat(voice.GetSampleRate(), 16, 1);
        var bwp = new BufferedWaveProvider(format);
        bwp.BufferLength = audioBytes.Length;
        bwp.ReadFully = false;
        bwp.AddSamples(ms.GetBuffer(), 0, (int)ms.Length);

        clip.Format = format;
        clip.Length = bwp.BufferDuration;
        clip.Audio = audioBytes;
        OnFaulted(Info.Identity.Id);
        if (clip.NoPlayback)
            return;

        PlayBuffered(bwp, clip.RequestId, clip.Volume);
        ms.Dispose();
    }

    internal static AllaVelClient CreateClient()
    {
        return new AllaVelClient();
    }
}

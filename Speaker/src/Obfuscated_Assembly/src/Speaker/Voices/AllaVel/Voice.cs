/*
 * Wraps a speech web client as an audio plugin. The constructor requires login credentials,
 * CheckConnectionAsync authenticates with them, and ConnectAsync initializes the client.
 * ListItemsAsync turns the fetched voices into name-sorted profiles kept in Tracks. SubmitAsync
 * builds SSML for a clip, synthesizes it, describes the audio as 16-bit mono PCM and plays it
 * unless the clip is streamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;

[ServiceOption(Id = "cerevoice", Name = "AllaVel Web Services", Description = "1.0.0", ValueType = typeof(LoginCredentials),
    IsOptional = true)]
public class AllaVelVoiceService : AudioPlugin
{
    private readonly LoginCredentials _credentials;
    private readonly SpeechWebClient _client;

    public AllaVelVoiceService(SettingsBase settings)
    {
        // A null settings object or one of any other type fails the pattern match and throws.
        if (!(settings is LoginCredentials credentials))
            throw new ArgumentException("Creation of AllaVel Voice requires - AllaVelEngine");

        _credentials = credentials;
        _client = new SpeechWebClient();
    }

    public override async Task<bool> CheckConnectionAsync()
    {
        return await _client.AuthenticateAsync(_credentials.Email, _credentials.Password);
    }

    public override async Task ConnectAsync()
    {
        await _client.InitializeAsync();
    }

    private VoiceProfile CreateProfile(VoiceRecord voice)
    {
        return new VoiceProfile(
            $"AllaVel {voice.GetIdentifier()} - {voice.GetLanguage()} - {voice.GetGender()}",
            voice.GetDescription(),
            voice,
            Host.Descriptor.Id,
            Host.Descriptor.Name);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync()
    {
        var voices = await _client.GetVoicesAsync().ConfigureAwait(false);

        // Tracks is replaced on every call, so repeated listing never accumulates duplicates.
        Tracks = new List<VoiceProfile>();
        var samples = voices
            .Select(x => CreateProfile(x))
            .OrderBy(x => x.Name);
        Tracks.AddRange(samples);

        return Tracks;
    }

    public override async Task SubmitAsync(AudioClip clip)
    {
        var voice = clip.Voice as VoiceRecord;

        var text = SsmlTemplates.Escape(clip.Title);
        var additionalServices = new List<string>();

        // For example, Rate 4 gives 120 and writes rate="120%", while Rate 0 gives exactly 100 and
        // adds no rate attribute. Results are clamped to the range -190 to 200.
        var rate = 100d + clip.Rate * 5d;
        if (rate != 100d)
        {
            if (rate > 200d)
                rate = 200d;
            if (rate < -190d)
                rate = -190d;
            additionalServices.Add("rate=\"" + rate.ToString("0") + "%\"");
        }

        // For example, Volume 0.8 gives -1 and writes volume="-1%", while Volume 1 gives 0 and is
        // omitted.
        var volume = (1d - clip.Volume) * 5d * -1d;
        if (volume != 0d)
        {
            if (volume > 100d)
                volume = 100d;
            if (volume < -100d)
                volume = -100d;
            additionalServices.Add("volume=\"" + volume.ToString("0") + "%\"");
        }

        var buf = new StringBuilder();
        buf.Append("<speak>");

        // The prosody wrapper is added only when at least one attribute was produced.
        if (additionalServices.Count > 0)
        {
            var paramList = string.Join(" ", additionalServices);
            buf.Append("<prosody " + paramList + ">");
            buf.Append(text);
            buf.Append("</prosody>");
        }
        else
        {
            buf.Append(text);
        }

        buf.Append("</speak>");
        clip.Ssml = buf.ToString();

        clip.Channel = clip.Title.Length;
        clip.SampleOffset = buf.Length;

        var memoryStream = await _client.SynthesizeAsync(voice, clip.Ssml);

        // GetBuffer returns the whole backing array, which can be longer than the stream's Length,
        // so AddSamples copies only Length bytes.
        var bytes = memoryStream.GetBuffer();
        var waveFormat = new WaveFormat(voice.GetSampleRate(), 16, 1);

        var buffer = new BufferedWaveProvider(waveFormat);
        buffer.BufferLength = bytes.Length;
        // With ReadFully off, reads return only the buffered bytes and are not padded with
        // silence.
        buffer.ReadFully = false;

        buffer.AddSamples(buffer: memoryStream.GetBuffer(), offset: 0, count: (int)memoryStream.Length);
        clip.Format = waveFormat;
        // BufferDuration is derived from the buffer's capacity, which was set to the backing
        // array's size.
        clip.Length = buffer.BufferDuration;

        clip.Bytes = bytes;
        OnStateChanged(Host.Descriptor.Id);

        // Buffered clips are played and their stream disposed, while streamed clips leave the
        // stream open.
        if (!clip.IsStreamed)
        {
            PlayBuffered(buffer, clip.GroupId, clip.Speed);
            memoryStream.Dispose();
        }
    }
}

/*
 * Provides a text-to-speech plugin backed by the IBM Watson service. ListItemsAsync fetches the
 * service's voices and wraps each in a VoiceProfile that carries the original Voice. SubmitAsync
 * takes that Voice back from the clip, wraps the clip title in SSML with optional prosody,
 * synthesizes it, and stores the audio bytes and format on the clip. It plays the clip only when
 * the clip is not streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IBM.Watson.TextToSpeech.v1;
using IBM.Watson.TextToSpeech.v1.Model;
using NAudio.Wave;
using System.Text;

[ServiceOption(Id = "watson", Name = "IBM Watson TTS", Description = "1.0.0", ValueType = typeof(ServiceKeyFileSettings))]
public class IBMWatsonEngine : AudioPlugin
{
    readonly ServiceKeyFileSettings _auth;
    readonly TextToSpeechService _client;
    List<Voice> _cachedVoices;

    public IBMWatsonEngine(SettingsBase auth) : base()
    {
        // Any settings type other than ServiceKeyFileSettings, including null, throws here.
        _auth = (auth as ServiceKeyFileSettings) ?? throw new ArgumentException("Invalid auth type provided");

        Environment.SetEnvironmentVariable($"{EngineId}_URL", _auth.CredentialsFile);
        _client = new TextToSpeechService();
    }

    VoiceProfile ConvertVoice(Voice voice)
    {
        // The Voice object itself is kept in the profile so that SubmitAsync can cast it back.
        return new VoiceProfile($"{voice.Name}-{voice.Gender}", voice.Language, voice, Host.Descriptor.Id, Host.Descriptor.Name);
    }

    /// <summary>
    /// Each call replaces both the voice cache and Tracks, with the profiles sorted by name.
    /// </summary>
    public async override Task<List<VoiceProfile>> ListItemsAsync()
    {
        IBM.Cloud.SDK.Core.Http.DetailedResponse<Voices> voiceResult = _client.ListVoices();
        _cachedVoices = new List<Voice>();
        _cachedVoices.AddRange(voiceResult.Result._Voices);

        Tracks = new List<VoiceProfile>();
        Tracks.AddRange(_cachedVoices.Select(ConvertVoice).OrderBy(v => v.Name));
        return Tracks;
    }

    public async override Task SubmitAsync(AudioClip clip)
    {
        // If the clip's voice did not come from ListItemsAsync, this cast yields null and
        // voice.Name later throws.
        Voice voice = clip.Voice as Voice;

        List<string> query_params = new List<string>();

        // The rate is scaled by 5 and clamped to ±100. For example, Rate 4 gives 20, which is
        // written as "+20%". A rate of 0 adds no attribute.
        double rate = clip.Rate * 5d;
        if (rate != 0d)
        {
            if (rate < -100d)
                rate = -100d;
            if (rate > 100d)
                rate = 100d;
            query_params.Add($"rate=\"{rate.ToString("+#;-#;0")}%\"");
        }

        // For example, Volume 0.8 gives (0.2)·5·-1 = -1, which is written as "-1%". Volume 1 gives
        // 0, so no attribute is added.
        double volume = (1d - clip.Volume) * 5d * -1d;
        if (volume != 0d)
        {
            if (volume < -100d)
                volume = -100d;
            if (volume > 100d)
                volume = 100d;
            query_params.Add($"pitch=\"{volume.ToString("+#;-#;0")}%\"");
        }

        StringBuilder sb = new StringBuilder();
        sb.Append($"<speak>");
        if (query_params.Count > 0)
        {
            sb.Append($"<prosody {string.Join(" ", query_params)}>");
            sb.Append($"{clip.Title}");
            sb.Append($"</prosody>");
        }
        else
        {
            sb.Append($"{clip.Title}");
        }
        sb.Append($"</speak>");
        clip.Markup = sb.ToString();
        clip.Channel = clip.Title.Length;
        clip.SampleOffset = sb.Length;

        IBM.Cloud.SDK.Core.Http.DetailedResponse<MemoryStream> response = _client.Synthesize(text: clip.Markup, "text/xml", voice.Name);

        byte[] buffer = new byte[response.Result.Length];
        Stream stream = response.Result;
        await stream.ReadAsync(buffer, 0, buffer.Length);

        // The returned bytes are treated as 22050 Hz, 16-bit mono audio.
        WaveFormat bpm = new WaveFormat(22050, 16, 1);
        var mBufferedWaveProvider = new BufferedWaveProvider(bpm);
        mBufferedWaveProvider.ReadFully = false;
        // The buffer is sized to the whole response, so AddSamples fits all of it.
        mBufferedWaveProvider.BufferLength = (int)stream.Length;
        mBufferedWaveProvider.AddSamples(buffer, 0, buffer.Length);

        clip.Format = bpm;
        clip.Length = mBufferedWaveProvider.BufferDuration;
        clip.Bytes = buffer;
        OnStateChanged(Host.Descriptor.Id);

        if (!clip.IsStreamed)
        {
            PlayBuffered(mBufferedWaveProvider, clip.GroupId, clip.Speed);
        }
    }
}

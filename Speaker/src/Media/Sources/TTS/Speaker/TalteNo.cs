/*
 * Converts a clip's title into speech audio through a remote API and plays it. The constructor
 * builds the client from two URL segments. ListItemsAsync exposes the fetched voices as profiles
 * sorted by name. SubmitAsync treats the returned bytes as 32 kHz 16-bit mono audio, records
 * format, duration and bytes on the clip, then plays unless streamed.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


[ServiceOption(Id = "talteno", Name = "TalteNo", Description = "1.0.0", ValueType = typeof(OverlaySettings))]
public class MonsterSpeechProvider : AudioPlugin
{
    private readonly OverlaySettings _settings;
    private readonly MonsterApiClient _httpClient;
    private List<VoiceDescriptor> _voices;

    public MonsterSpeechProvider(SettingsBase s)
    {
        if (s is OverlaySettings ts)
        {
            _settings = ts;
        }
        else
        {
            throw new ArgumentException(nameof(s));
        }

        // Segments are taken by position: for "a/b/c/d/e/f", pair[4] is "e" and pair[5] is "f";
        // fewer than six segments throws.
        string[] pair = _settings.OverlayUrl.Split('/');
        _httpClient = new MonsterApiClient(pair[4], pair[5]);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync()
    {
        _voices = await _httpClient.GetAcapelaVoices().ConfigureAwait(false);

        Tracks = new List<VoiceProfile>();
        Tracks.AddRange(_voices.Select(x => ConvertTalteNoVoice(x)).OrderBy(x => x.Name));

        return Tracks;
    }

    private VoiceProfile ConvertTalteNoVoice(VoiceDescriptor v) => new VoiceProfile(v.GetVoiceKey(), "Acapela", v, Host.Descriptor.Id, Host.Descriptor.Name);

    public override async Task SubmitAsync(AudioClip clip)
    {
        VoiceDescriptor voice = clip.Voice as VoiceDescriptor;
        clip.Channel = clip.Title.Length;

        MemoryStream stream = await _httpClient.SpeakAsync(voice, clip.Title);
        // GetBuffer can be longer than the data, so only stream.Length bytes are queued below.
        byte[] buffer = stream.GetBuffer();

        var waveFormat = new WaveFormat(32000, 16, 1);
        var provider = new BufferedWaveProvider(waveFormat);
        provider.BufferLength = buffer.Length;

        provider.ReadFully = false;
        provider.AddSamples(buffer, 0, (int)stream.Length);
        clip.Format = waveFormat;
        // Duration comes from the buffer's capacity at 64000 bytes per second, so 128000 bytes
        // give two seconds.
        clip.Length = provider.BufferDuration;

        clip.Bytes = buffer;
        OnStateChanged(Host.Descriptor.Id);

        if (clip.IsStreamed)
        {
            return;
        }

        PlayBuffered(provider, clip.GroupId, clip.Speed);
        stream.Dispose();
    }
}

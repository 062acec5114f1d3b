/*
 * Text-to-speech provider built on an ElevenLabs client. Listing voices fetches the voice
 * summaries, caches them, and exposes them as VoiceInfo entries sorted by name. Speaking sends a
 * clip's text to be synthesized as MP3, records the clip's format, duration and bytes, signals
 * rendering, then plays the audio through the base player unless playback is skipped.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

[Service(
    Id = "elevenlabs",
    Name = "ElevenLabs.io",
    Version = "1.0.0",
    ValueType = typeof(ApiKeyCredentials)
)]
public class SpeechProvider : WasapiAudioPlayer
{
    private readonly ApiKeyCredentials _credentials;
    private readonly ElevenLabsClient _client;
    private List<VoiceSummary> _voices;

    public SpeechProvider(CredentialsBase credentials)
    {
        // A null credential or one of any other type makes the cast yield null, so the constructor
        // throws.
        _credentials = credentials as ApiKeyCredentials;
        if (_credentials == null)
            throw new ArgumentException("provider");

        _client = new ElevenLabsClient(_credentials.ApiKey);
    }

    private VoiceInfo ToVoice(VoiceSummary voice)
    {
        return new VoiceInfo($"elevenlabs.{voice.Name}", "ElevenLabs", voice, Registration.Attribute.Id, Registration.Attribute.Name);
    }

    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        _voices = await _client.GetVoicesAsync().ConfigureAwait(false);

        Entries = new List<VoiceInfo>();
        Entries.AddRange(_voices.Select(v => ToVoice(v)).OrderBy(v => v.Name));
        return Entries;
    }

    public override async Task SpeakAsync(VoiceClip clip)
    {
        // VoiceData is expected to hold the VoiceSummary attached by ToVoice; anything else leaves
        // voice null.
        var voice = clip.VoiceData as VoiceSummary;
        clip.TextLength = clip.Text.Length;

        var memory = await _client.SynthesizeAsync(voice, clip.Text);

        byte[] audio = memory.ToArray();
        // The bytes are taken first, then the stream is rewound so the MP3 reader parses it from
        // the start.
        memory.Seek(0, SeekOrigin.Begin);

        var mp3 = new Mp3FileReader(memory);
        clip.Format = mp3.Mp3WaveFormat;
        clip.Length = mp3.TotalTime;
        clip.Audio = audio;

        OnRendered(Registration.Attribute.Id);

        // When playback is skipped, the clip still carries its audio, format and length for the
        // caller.
        if (!clip.SkipPlayback)
        {
            PlayMp3File(mp3, clip.DeviceId, clip.Volume);
            memory.Dispose();
            mp3.Dispose();
        }
    }
}

/*
 * Fetches voices from the ElevenLabs API and turns each into a VoiceProfile, then synthesizes a
 * clip's title text into MP3 audio, storing its format, duration and bytes on the clip and playing
 * it unless the clip is streamed. ConcatenationStream wraps another stream as read-only and
 * forward-only, refilling a 4096-byte buffer so each Read fills as much of the request as the
 * source allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using System.IO;

[ServiceOption(
          Id = "elevenlabs",
          Name = "ElevenLabs.io",
          Description = "1.0.0",
          ValueType = typeof(ApiKeyCredentials))]
public class ElevenLabsVoiceProvider : AudioPlugin
{
    readonly ApiKeyCredentials _Config;
    readonly ElevenLabsApiClient _Client;
    List<ApiVoice> _Voices;

    public ElevenLabsVoiceProvider(SettingsBase config)
    {
        // Any settings object other than ApiKeyCredentials is rejected, because the client is
        // built from its ApiKey.
        if (!(config is ApiKeyCredentials cfg))
            throw new ArgumentException($"{nameof(config)} must be an instance of {nameof(ApiKeyCredentials)}");

        _Config = cfg;
        _Client = new ElevenLabsApiClient(_Config.ApiKey);
    }

    VoiceProfile ToSynthVoice(ApiVoice voice)
    {
        // The id gets an "elabs_" prefix and the locale is fixed to en-US; the ApiVoice itself is
        // passed into the profile.
        return
            new VoiceProfile("elabs_" + voice.GetId(), "en-US", voice, Host.Descriptor.Id, Host.Descriptor.Name);
    }

    async public override Task<List<VoiceProfile>> ListItemsAsync()
    {
        // Each call replaces the cached voice list and Tracks instead of appending to them.
        _Voices = await _Client.GetVoicesAsync().ConfigureAwait(false);

        Tracks = new List<VoiceProfile>();
        Tracks.AddRange(_Voices.Select(v => ToSynthVoice(v)).OrderBy(_ => _.Name));

        return Tracks;
    }

    async public override Task SubmitAsync(AudioClip clip)
    {
        var voice = clip.Voice as ApiVoice;
        clip.Channel = clip.Title.Length;

        var stream = await _Client.TextToSpeechAsync(voice, clip.Title);

        var arr = stream.GetBuffer();
        // Rewinds so Mp3FileReader parses from the first byte.
        stream.Seek(0, SeekOrigin.Begin);

        var reader = new Mp3FileReader(stream);
        clip.Format = reader.Mp3WaveFormat;
        clip.Length = reader.TotalTime;
        clip.Bytes = arr;

        OnStateChanged(Host.Descriptor.Id);

        // Streamed clips skip playback and disposal here, so their reader and stream stay open.
        if (!clip.IsStreamed)
        {
            PlayMp3(reader, clip.GroupId, clip.Speed);
            stream.Dispose();
            reader.Dispose();
        }
    }
}


public class ConcatenationStream : System.IO.Stream
{
    private readonly System.IO.Stream inputStream;
    private long position;
    private readonly byte[] concatenateByteArray;
    private int concatenateBufferCount;
    private int concatenateBufferIndex;

    public ConcatenationStream(System.IO.Stream inputStream)
    {
        this.inputStream = inputStream;
        this.concatenateByteArray = new byte[4096];
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override void Flush() => throw new InvalidOperationException();
    /// <summary>
    /// Length is the count of bytes delivered so far, not the source's total.
    /// </summary>
    public override long Length => position;
    public override long Position
    {
        get => position;
        set => throw new InvalidOperationException();
    }

    /// <summary>
    /// With count 10000, the loop copies 4096, refills, copies 4096, refills, then copies 1808,
    /// leaving the index at 1808 for the next call.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        var totalBytesRead = 0;

        while (totalBytesRead < count)
        {
            int bytesRemainingInBuffer = concatenateBufferCount - concatenateBufferIndex;
            if (bytesRemainingInBuffer == 0)
            {
                concatenateBufferCount = inputStream.Read(concatenateByteArray, 0, concatenateByteArray.Length);
                // A zero read from the source ends the loop, so the result can be below count, and
                // zero means end of data.
                if (concatenateBufferCount == 0)
                    break;
                concatenateBufferIndex = 0;
                continue;
            }

            int bytesToCopy = Math.Min(bytesRemainingInBuffer, count - totalBytesRead);
            Array.Copy(concatenateByteArray, concatenateBufferIndex, buffer, offset + totalBytesRead, bytesToCopy);
            totalBytesRead += bytesToCopy;
            concatenateBufferIndex += bytesToCopy;
        }
        position += totalBytesRead;
        return totalBytesRead;
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new InvalidOperationException();
    public override void SetLength(long length) => throw new InvalidOperationException();
    public override void Write(byte[] buffer, int offset, int count) => throw new InvalidOperationException();
}

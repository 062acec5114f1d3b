/*
 * Wraps a remote text-to-speech client as an audio plugin. The constructor accepts only
 * client-secret settings and builds the client from them. ListItemsAsync fetches the remote voices
 * and keeps them in _voices, then stores them in Tracks as voice profiles sorted by name.
 * SubmitAsync requests audio for a clip's title with the clip's voice and treats the bytes as
 * 22050 Hz 16-bit mono PCM. It fills in the clip's format, length and bytes, raises a state
 * change, and plays the audio unless the clip is streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;

[ServiceOption(Id = "midemex", 
    Name = "Midemex", 
    Description = "1.0.0", 
    ValueType = typeof(ClientSecretCredentials))]
public class MidemexSpeechProvider : AudioPlugin
{
    private readonly ClientSecretCredentials _credentials;
    private readonly MidemexClient _client;
    private List<RemoteVoice2> _voices;

    public MidemexSpeechProvider(SettingsBase settings)
    {
        if (settings is ClientSecretCredentials credentials)
        {
            _credentials = credentials;
            _client = new MidemexClient(_credentials.ClientId,
                _credentials.SecretKey);
        }
        else
        {
            throw new ArgumentException(nameof(settings));
        }
    }

    private VoiceProfile CreateVoiceProfile(RemoteVoice2 voice)
    {
        // A voice with primary name "Anna", label "Neural" and locale "en-US" gets a display name
        // of the prefix, then "Anna Neural en-US"; an empty primary name drops both the name and
        // its trailing space.
        return new VoiceProfile(string.Concat("[Midemex] ",
                string.IsNullOrEmpty(voice.GetPrimaryName()) ? "" : voice.GetPrimaryName() + " ",
                voice.GetLabel(), " ",
                voice.GetLocale()),
            voice.GetCategory(),
            voice,
            Host.Descriptor.Id,
            Host.Descriptor.Name);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync()
    {
        _voices = await _client.GetVoicesAsync().ConfigureAwait(false);
        // Tracks is replaced rather than appended to, so listing again never duplicates profiles.
        Tracks = new List<VoiceProfile>();

        Tracks.AddRange(
            _voices.Select(CreateVoiceProfile).OrderBy(profile => profile.Name));

        return Tracks;
    }

    public override async Task SubmitAsync(AudioClip clip)
    {
        // The as-cast yields null instead of throwing when the voice data is another type.
        RemoteVoice2 voice = clip.VoiceData as RemoteVoice2;
        clip.Channel = clip.Title.Length;

        MemoryStream stream = await _client.RequestAudioAsync(voice, clip.Title);

        if (stream != null)
        {
            // GetBuffer returns the whole underlying array, which may be longer than the written
            // data, so AddSamples below copies only stream.Length bytes.
            var bytes = stream.GetBuffer();
            WaveFormat format = new WaveFormat(22050, 16, 1);
            BufferedWaveProvider provider =
                new BufferedWaveProvider(format);

            // The buffer is sized to the full array so that every written sample fits.
            provider.BufferLength = bytes.Length;
            // With ReadFully off, reads return only the buffered audio instead of padding with
            // silence.
            provider.ReadFully = false;
            provider.AddSamples(bytes,
                0,
                (int) stream.Length);

            clip.Format =
                format;

            // The duration comes from the buffer length at 44100 bytes per second, so 88200 bytes
            // give 2 seconds.
            clip.Length =
                provider.BufferDuration;

            clip.Bytes =
                bytes;

            stream.Dispose();

            OnStateChanged(Host.Descriptor.Id);

            if (!clip.IsStreamed)
            {
                PlayBuffered(provider, clip.GroupId, clip.Speed);
            }
        }
        else
        {
            // A null stream is reported with the voice name, a notice and the host name.
            throw new ProviderException(
                $"{clip.VoiceName}{Environment.NewLine}{"Do you use https://api.midemex.ai/speak? Probably, the API was permanently switched."}{Host.Descriptor.Name}");
        }
    }
}

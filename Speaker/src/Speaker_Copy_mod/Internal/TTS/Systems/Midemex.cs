/*
 * Turns text into speech through a Midemex client built from client-id and secret credentials, and
 * plays the result through the inherited WASAPI player. ListVoicesAsync fetches voice models,
 * keeps them in a field, and publishes them as sorted VoiceInfo entries whose payload is the model
 * itself. SpeakAsync takes that model back from the clip, synthesizes audio, fills in the clip's
 * format, length and bytes, reports rendering, and plays unless playback is skipped.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Represents the Midemex Service.
/// </summary>
[Service(
    Id = "midemex",
    Name = "Midemex",
    Version = "1.0.0",
    ValueType = typeof(ClientSecretCredentials))]
public class MidemexService : WasapiAudioPlayer
{
    //==========

    private readonly ClientSecretCredentials _configuration;
    private readonly MidemexClient _client;

    private List<VoiceModel> _voices;

    //==========

    /// <summary>
    /// Create a new instance.
    /// </summary>
    /// <param name="configuration">The service configuration</param>
    public MidemexService(CredentialsBase configuration)
    {
        // Any credentials type other than ClientSecretCredentials is rejected before the client is
        // created.
        if (!(configuration is ClientSecretCredentials item)) throw new ArgumentException();

        _configuration = item;
        _client = new MidemexClient(_configuration.ClientId, _configuration.SecretKey);
    }

    //==========

    /// <summary>
    /// Returns the available voices
    /// </summary> 
    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        _voices = await _client.ListVoicesAsync().ConfigureAwait(false);

        // Entries is replaced on each call rather than appended to, so repeated listing yields no
        // duplicates.
        Entries = new List<VoiceInfo>();
        Entries.AddRange(_voices
            .Select(b => ConvertVoice(b))
            .OrderBy(y => y.Name));

        return Entries;
    }

    /// <summary>
    /// Speaks the provided text
    /// </summary>         
    public override async Task SpeakAsync(
        VoiceClip processable)
    {
        var voice = processable.VoiceData as VoiceModel;
        processable.TextLength = processable.Text.Length;

        var ms = await _client.SynthesizeSpeechAsync(voice, processable.Text);
        if (ms == null) throw new MessageException("" + processable.VoiceName + Environment.NewLine + "Do you use https://api.midemex.ai/speak? Probably, the API was permanently switched." + Registration.Attribute.Name);

        var bytes = ms.ToArray();

        // The response is treated as raw 22050 Hz, 16-bit mono PCM, which is 44,100 bytes per
        // second.
        var format = new WaveFormat(22050, 16, 1);

        var p = new BufferedWaveProvider(format)
        {
            BufferLength = bytes.Length,
            ReadFully = false
        };

        p.AddSamples(ms.GetBuffer(), 0, (int)ms.Length);

        processable.Format = format;
        // BufferLength equals the byte count, so duration is bytes divided by 44,100; for example,
        // 88,200 bytes gives 2 seconds.
        processable.Length = p.BufferDuration;
        processable.Audio = bytes;

        // This fires before the skip check, so rendering is reported even when nothing is played.
        OnRendered(Registration.Attribute.Id);

        if (processable.SkipPlayback) return;

        PlayBuffered(p, processable.DeviceId, processable.Volume);
        ms.Dispose();
    }

    //==========

    private VoiceInfo ConvertVoice(
        VoiceModel voice)
    {
        // For DisplayName "Kate", Name "k2" and Locale "en-US", this gives "[Midemex] Kate k2
        // en-US". An empty DisplayName gives "[Midemex] k2 en-US".
        return new VoiceInfo(
            string.Concat(new[]
            {
                "[Midemex] ",
                string.IsNullOrEmpty(voice.DisplayName) ? "" : voice.DisplayName + " ",
                voice.Name,
                " ",
                voice.Locale
            }),
            voice.VoiceModelUuid,
            voice,
            Registration.Attribute.Id,
            Registration.Attribute.Name);
    }

    //==========
}

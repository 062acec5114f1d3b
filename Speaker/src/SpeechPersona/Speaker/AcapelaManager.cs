/*
 * Adapts a cloud speech client into a voice provider that also plays audio through the base class.
 * The constructor requires email and password credentials, which LoginAsync later uses.
 * ListVoicesAsync rebuilds the shared Entries list from the client's voices, sorted by display
 * name. SpeakAsync synthesizes the clip's text, writes format, duration and bytes back onto the
 * clip, raises the render notification, and plays the audio unless the clip asks to skip playback.
 */
using NAudio.Wave;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[Service(
    Id = "acapela",
    Name = "Acapela Cloud",
    Version = "1.0.0",
    ValueType = typeof(EmailPasswordCredentials),
    Required = true)]
public class AcapelaCloudProvider : WasapiAudioPlayer
{
    private EmailPasswordCredentials _credentials;
    private readonly AcapelaCloudClient _acapelaClient;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AcapelaCloudProvider(CredentialsBase serviceObject)
    {
        // Any other credentials type throws ArgumentException, so an instance always holds email
        // and password credentials.
        if (!(serviceObject is EmailPasswordCredentials _cloud))
            throw new ArgumentException("Invalid service object. Expected AcapelaInstaller.");
        _credentials = _cloud;
        _acapelaClient = new AcapelaCloudClient();
    }

    /// <summary>
    /// Logs in to the Acapela client with the stored email and password.
    /// </summary>
    public override async Task<bool> LoginAsync()
    {
        try
        {
            return await _acapelaClient.LogInAsync(_credentials.Email, _credentials.Password);
        }
        catch (ApiStateException)
        {
            // Only ApiStateException is turned into false; any other exception from login
            // propagates to the caller.
            return false;
        }
    }

    public override async Task LogoutAsync()
    {
        await _acapelaClient.LogOutAsync();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private VoiceInfo PopulateProperties(AcapelaVoice persona)
    {
        // The voice object itself is stored in the VoiceInfo so SpeakAsync can cast it back from
        // VoiceData.
        return new VoiceInfo(
          "Acapela: " + persona.Name + " " + persona.Language,
          persona.Locale,
          persona,
          Registration.Attribute.Id,
          Registration.Attribute.Name
        );
    }

    /// <summary>
    /// Returns the list of voices offered by the Acapela client, ordered by name.
    /// </summary>
    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        var voicesResponse = await _acapelaClient
            .GetVoicesAsync()
            .ConfigureAwait(false);

        // Entries is replaced rather than appended to, so repeated calls do not duplicate voices.
        Entries = new List<VoiceInfo>();
        var ordered = voicesResponse.Select(PopulateProperties).OrderBy(x => x.Name);
        Entries.AddRange(ordered);

        return Entries;
    }

    /// <summary>
    /// Synthesizes the clip's text with Acapela Cloud, stores the audio in the clip and plays it.
    /// </summary>
    public override async Task SpeakAsync(VoiceClip request)
    {
        var voice = request.VoiceData as AcapelaVoice;

        // Example: a value of 1 gives (1 - 1) * 10 + 100 = 100, inside the 30 to 300 clamp.
        double pitch = (request.Rate - 1d) * 10d + 100d;
        if (pitch != 0d)
        {
            if (pitch < 30d)
                pitch = 30d;
            if (pitch > 300d)
                pitch = 300d;
        }

        double rate = request.Pitch * 5d + 100d;
        if (rate != 0d)
        {
            if (rate < 50d)
                rate = 50d;
            if (rate > 150d)
                rate = 150d;
        }

        request.TextLength = request.Text.Length;
        var stream = await _acapelaClient.SynthesizeAsync(voice, request.Text, (int)pitch, (int)rate);

        var audio = stream.ToArray();
        // The synthesized bytes are treated as 22050 Hz, 16-bit mono, and BufferDuration is
        // derived from this format.
        var waveFormat = new WaveFormat(22050, 16, 1);
        var provider = new BufferedWaveProvider(waveFormat);
        // The buffer is sized to the whole clip so AddSamples can take all of it, and reads stop
        // when the data runs out.
        provider.BufferLength = audio.Length;
        provider.ReadFully = false;
        provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

        request.Format = waveFormat;
        request.Length = provider.BufferDuration;
        request.Audio = audio;
        OnRendered(Registration.Attribute.Id);

        if (!request.SkipPlayback)
        {
            PlayBuffered(provider, request.DeviceId, request.Volume);
        }

        // Only the stream is released here; the clip keeps its own copy of the bytes from ToArray.
        stream.Dispose();
    }
}

/*
 * Adapts a remote speech service to the audio plugin interface, requiring email credentials at
 * construction and throwing otherwise. CheckConnectionAsync verifies those credentials,
 * ConnectAsync logs in, and ListItemsAsync replaces Tracks with the service's voices sorted by
 * name. SubmitAsync sends a clip's title text with mapped speed and volume, stores the returned
 * audio, format and duration on the clip, raises a state change, and plays it unless the clip is
 * streamed.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[ServiceOption(Id = "acapela", Name = "Acapela Cloud", Description = "1.0.0", ValueType = typeof(EmailCredentials), IsOptional = true)]
public class AcapelaCloudProvider : AudioPlugin
{
    private EmailCredentials mConfig;
    private readonly AcapelaApiClient mNativeInterface;


    public AcapelaCloudProvider(SettingsBase service)
    {
        mConfig = service as EmailCredentials;
        if (mConfig == null)
            throw new ArgumentException("Bad Service passed to factory.  Not of type IAcapelaSettings");

        mNativeInterface = new AcapelaApiClient();
    }

    public override async Task<bool> CheckConnectionAsync()
    {
        return await mNativeInterface.CheckCredentials(mConfig.Email, mConfig.Password);
    }

    public override async Task ConnectAsync()
    {
        await mNativeInterface.LoginAsync();
    }

    public override async Task SubmitAsync(AudioClip clip)
    {
        var voice = clip.VoiceData as RemoteVoice;

        // Example: Rate 3 gives (3-1)*10+100 = 120; results are clamped to 30..300.
        double speed = (clip.Rate - 1d) * 10d + 100d;
        if (speed != 0d)
        {
            if (speed < 30d) speed = 30d;
            if (speed > 300d) speed = 300d;
        }

        // Example: Volume 4 gives 4*5+100 = 120; results are clamped to 50..150.
        double volume = clip.Volume * 5d + 100d;
        if (volume != 0d)
        {
            if (volume < 50d) volume = 50d;
            if (volume > 150d) volume = 150d;
        }

        clip.Channel = clip.Title.Length;
        var stream = await mNativeInterface.MakeRequest(voice, clip.Title, (int)speed, (int)volume);

        // bytes keeps the whole buffer array, while only the first stream.Length bytes are added
        // as samples below.
        byte[] bytes = stream.GetBuffer();
        var format = new WaveFormat(22050, 16, 1);
        clip.Format = format;

        var provider = new BufferedWaveProvider(format);
        // Sizing the buffer to the data lets the single AddSamples call fit.
        provider.BufferLength = bytes.Length;
        provider.ReadFully = false;
        provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

        // BufferDuration follows from BufferLength at 22050*2*1 = 44100 bytes per second.
        clip.Length = provider.BufferDuration;
        clip.Bytes = bytes;

        OnStateChanged(Host.Descriptor.Id);
        if (!clip.IsStreamed)
        {
            PlayBuffered(provider, clip.GroupId, clip.Speed);
            // Streamed clips skip playback and keep the stream undisposed here.
            stream.Dispose();
        }
    }

    private VoiceProfile CreateVoiceFromMetadata(RemoteVoice data)
    {
        // The display name is the language followed by the gender.
        return new VoiceProfile("" + data.GetLanguage() + "" + data.GetGender(), data.GetCode(), data, Host.Descriptor.Id, Host.Descriptor.Name);
    }

    public override async Task<List<VoiceProfile>> ListItemsAsync()
    {
        var voices = await mNativeInterface.GetVoices().ConfigureAwait(false);
        Tracks = new List<VoiceProfile>();
        Tracks.AddRange(voices.Select(CreateVoiceFromMetadata).OrderBy(v => v.Name));
        return Tracks;
    }
}

/*
 * Base class for speech plugins that plays sample audio through WASAPI and reports playback to
 * three lists of string-argument handlers. The plugin's id, name and version come from a registry
 * entry that is looked up by runtime type and then cached. Play builds an output, starts it,
 * raises the stopped handlers, sets PlaybackGate, and then blocks the caller on StoppedSignal.
 * When the output finishes, OnPlaybackStopped disposes it, resets the gate, raises the started
 * handlers and releases the waiting caller. Handler lists are updated without locks through
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Semver;

public abstract class AudioPlugin : IConnectorService
{
    private PluginRegistration host;

    private List<VoiceProfile> tracks;

    private EventHandler<string> stateChanged;

    private EventHandler<string> stopped;

    private EventHandler<string> started;

    internal readonly ManualResetEventSlim PlaybackGate;

    protected WasapiOut Output;

    protected readonly AutoResetEvent StoppedSignal = new AutoResetEvent(false);

    public AudioPlugin()
    {
        PlaybackGate = new ManualResetEventSlim(false);
    }

    protected PluginRegistration Host
    {
        get
        {
            if (host == null)
            {
                // The registry entry is looked up on first access and cached in the field for
                // later calls.
                host = AttributedTypeRegistry.EntriesByType[GetType()];
            }

            return host;
        }
    }

    public string PluginId()
    {
        return Host.Attribute.Id;
    }

    public string PluginName()
    {
        return Host.Attribute.Name;
    }

    public SemVersion PluginVersion()
    {
        // Parses leniently with any version style, allowing input up to 1024 characters.
        return SemVersion.Parse(Host.Attribute.Version, SemVersionStyles.Any, 1024);
    }

    public List<VoiceProfile> Tracks
    {
        get { return tracks; }
        internal set { tracks = value; }
    }

    public int TrackCount()
    {
        // Returns -1 when no track list has been assigned, so callers can tell an unloaded list
        // from an empty one.
        return Tracks?.Count ?? -1;
    }

    public void AddStateChanged(EventHandler<string> handler)
    {
        CombineHandlers(ref stateChanged, handler);
    }

    public void RemoveStateChanged(EventHandler<string> handler)
    {
        RemoveHandler(ref stateChanged, handler);
    }

    public void AddStopped(EventHandler<string> handler)
    {
        CombineHandlers(ref stopped, handler);
    }

    public void RemoveStopped(EventHandler<string> handler)
    {
        RemoveHandler(ref stopped, handler);
    }

    public void AddStarted(EventHandler<string> handler)
    {
        CombineHandlers(ref started, handler);
    }

    public void RemoveStarted(EventHandler<string> handler)
    {
        RemoveHandler(ref started, handler);
    }

    public abstract Task SubmitAsync(AudioClip clip);

    public bool IsReady()
    {
        // The gate is set by OnStopped right after playback begins and cleared by OnStarted when
        // the output finishes.
        return PlaybackGate.IsSet;
    }

    public virtual Task<bool> CheckConnectionAsync()
    {
        return Task.FromResult(true);
    }

    public virtual Task ConnectAsync()
    {
        return Task.CompletedTask;
    }

    public abstract Task<List<VoiceProfile>> ListItemsAsync();

    public virtual void Reset()
    {
        // Output is only touched while the gate is set, which is the span in which Play has
        // created it and OnPlaybackStopped has not yet cleared it.
        if (PlaybackGate.IsSet)
        {
            Output.Stop();
        }
    }

    protected virtual void OnStateChanged(string id)
    {
        stateChanged?.Invoke(this, id);
    }

    protected virtual void OnStopped(string id)
    {
        stopped?.Invoke(this, id);

        PlaybackGate.Set();
    }

    protected virtual void OnStarted(string id)
    {
        PlaybackGate.Reset();

        started?.Invoke(this, id);
    }

    protected void PlayBuffered(BufferedWaveProvider provider, Guid? deviceId, float volume = 1f)
    {
        Play(provider.ToSampleProvider(), deviceId, volume);
    }

    protected void PlayMp3(Mp3FileReader reader, Guid? deviceId, float volume = 1f)
    {
        Play(reader.ToSampleProvider(), deviceId, volume);
    }

    private void OnPlaybackStopped(object sender, StoppedEventArgs e)
    {
        // Unsubscribes before disposing so the disposed output keeps no reference back to this
        // plugin.
        Output.PlaybackStopped -= OnPlaybackStopped;
        Output.Dispose();

        Output = null;

        // The gate is reset and handlers run before StoppedSignal is set, so the blocked Play call
        // returns only after this state update.
        OnStarted(Host.Attribute.Id);

        StoppedSignal.Set();
    }

    private void Play(ISampleProvider provider, Guid? deviceId, float volume)
    {
        MMDevice device = null;

        if (deviceId.HasValue)
        {
            // An empty GUID makes FindDevice return null, which selects the default output device.
            device = FindDevice(deviceId ?? Guid.Empty);
        }

        Output = device == null
            ? new WasapiOut()
            : new WasapiOut(device, AudioClientShareMode.Shared, true, 200);

        Output.PlaybackStopped += OnPlaybackStopped;

        var volumeProvider = new VolumeSampleProvider(provider);
        volumeProvider.Volume = volume;

        Output.Init(volumeProvider, false);

        // Cleared before starting so a signal left over from an earlier run cannot release the
        // wait below early.
        StoppedSignal.Reset();

        Output.Play();

        OnStopped(Host.Attribute.Id);

        // Blocks the calling thread until OnPlaybackStopped sets the signal.
        StoppedSignal.WaitOne();
    }

    private MMDevice FindDevice(Guid? deviceId)
    {
        if (!deviceId.HasValue || deviceId.Value == Guid.Empty)
        {
            return null;
        }

        var devices = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

        using (var enumerator = devices.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                var device = enumerator.Current;

                // Matches by substring of the endpoint ID text, so the first active render
                // endpoint whose ID contains the GUID string is returned.
                if (device.ID.Contains(deviceId.ToString()))
                {
                    return device;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// If another thread changes the field between the read and the exchange, CompareExchange
    /// returns the newer value and the loop recombines from it, so no concurrent addition is lost.
    /// </summary>
    private static void CombineHandlers(ref EventHandler<string> field, EventHandler<string> handler)
    {
        var current = field;
        EventHandler<string> previous;

        do
        {
            previous = current;
            var combined = (EventHandler<string>)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref field, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Same retry loop as CombineHandlers; removing a handler that is not present leaves the list
    /// unchanged.
    /// </summary>
    private static void RemoveHandler(ref EventHandler<string> field, EventHandler<string> handler)
    {
        var current = field;
        EventHandler<string> previous;

        do
        {
            previous = current;
            var remaining = (EventHandler<string>)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref field, remaining, previous);
        }
        while (current != previous);
    }
}

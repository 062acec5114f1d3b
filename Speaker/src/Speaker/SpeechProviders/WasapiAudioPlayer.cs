/*
 * Plays speech audio for a plugin through a WASAPI output and notifies subscribers when audio is
 * rendered and when playback starts and ends. Subclasses pass a buffered or MP3 source to
 * PlayBuffered or PlayMp3File, which both go through PlaySamples. PlaySamples picks an output
 * device, applies volume, starts playback and blocks the calling thread until the output's stop
 * handler disposes Output and releases PlaybackDone. PlayingSignal tracks whether playback is in
 * progress and backs IsPlaying and Stop. The plugin's id, name and version come from the registry
 * entry for the runtime type, and speaking and voice listing fail unless a subclass overrides
 * them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using NAudio.Wave.SampleProviders;
using Semver;
using System.Threading;

public class WasapiAudioPlayer : ISettingsStore
{
    private TypeAttributePair2 _registration;

    protected WasapiOut Output;

    private List<VoiceInfo> _entries;

    private EventHandler<string> _rendered;

    private EventHandler<string> _playbackStarted;

    private EventHandler<string> _playbackEnded;

    protected TypeAttributePair2 Registration
    {
        get
        {
            // Looked up once by the runtime type, so a subclass finds its own entry, and then
            // cached.
            return _registration ?? (_registration = PluginRegistry.PluginsByType[GetType()]);
        }
    }

    public string PluginId()
    {
        return Registration.Attribute.Id;
    }

    public string PluginName()
    {
        return Registration.Attribute.Name;
    }

    public SemVersion PluginVersion()
    {
        // Any lets loosely formatted version strings parse, and 1024 caps the accepted input
        // length.
        return SemVersion.Parse(Registration.Attribute.Version, SemVersionStyles.Any, 1024);
    }

    public List<VoiceInfo> Entries {
        get { return _entries; }
        internal set { _entries = value; }
    }

    public int VoiceCount()
    {
        // Returns -1 when Entries was never set, so callers can tell "not loaded" apart from an
        // empty list (0).
        return Entries?.Count ?? -1;
    }

    public void AddRenderedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        // Lock-free add: if another thread replaced _rendered between the read and the exchange,
        // CompareExchange returns the newer value and the loop combines again onto that.
        EventHandler<string> current = _rendered;
        do
        {
            original = current;
            EventHandler<string> combined = (EventHandler<string>)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref _rendered, combined, original);
        } while (current != original);
    }

    public void RemoveRenderedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        EventHandler<string> current = _rendered;
        do
        {
            original = current;
            // Removing a handler that is not in the list leaves the delegate unchanged, so the
            // exchange still succeeds and the loop ends.
            EventHandler<string> remaining = (EventHandler<string>)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref _rendered, remaining, original);
        } while (current != original);
    }

    public void AddPlaybackStartedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        EventHandler<string> current = _playbackStarted;
        do
        {
            original = current;
            EventHandler<string> combined = (EventHandler<string>)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref _playbackStarted, combined, original);
        } while (current != original);
    }

    public void RemovePlaybackStartedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        EventHandler<string> current = _playbackStarted;
        do
        {
            original = current;
            EventHandler<string> remaining = (EventHandler<string>)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref _playbackStarted, remaining, original);
        } while (current != original);
    }

    public void AddPlaybackEndedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        EventHandler<string> current = _playbackEnded;
        do
        {
            original = current;
            EventHandler<string> combined = (EventHandler<string>)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref _playbackEnded, combined, original);
        } while (current != original);
    }

    public void RemovePlaybackEndedHandler(EventHandler<string> handler)
    {
        EventHandler<string> original;
        EventHandler<string> current = _playbackEnded;
        do
        {
            original = current;
            EventHandler<string> remaining = (EventHandler<string>)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref _playbackEnded, remaining, original);
        } while (current != original);
    }

    public virtual Task SpeakAsync(VoiceClip clip)
    {
        // The default returns a faulted task rather than throwing, so the error surfaces when the
        // task is awaited.
        return Task.FromException(new NotSupportedException());
    }

    public bool IsPlaying()
    {
        return PlayingSignal.IsSet;
    }

    /// <summary>
    /// Auto-reset, so each stop releases one blocked PlaySamples call and the event then clears
    /// itself.
    /// </summary>
    protected readonly AutoResetEvent PlaybackDone = new AutoResetEvent(false);

    internal readonly ManualResetEventSlim PlayingSignal = new ManualResetEventSlim(false);

    public WasapiAudioPlayer()
    {
    }

    public virtual Task<bool> LoginAsync()
    {
        return Task.FromResult(true);
    }

    public virtual Task LogoutAsync()
    {
        return Task.CompletedTask;
    }

    protected virtual void OnRendered(string pluginId)
    {
        _rendered?.Invoke(this, pluginId);
    }

    protected virtual void OnPlaybackStarted(string pluginId)
    {
        // Handlers run before the signal is set, so IsPlaying still reports false inside them.
        _playbackStarted?.Invoke(this, pluginId);
        PlayingSignal.Set();
    }

    protected virtual void OnPlaybackEnded(string pluginId)
    {
        // Cleared before the handlers run, so IsPlaying already reports false inside them.
        PlayingSignal.Reset();
        _playbackEnded?.Invoke(this, pluginId);
    }

    private void OnOutputPlaybackStopped(object sender, StoppedEventArgs e)
    {
        // Unsubscribes and drops the output first, so the next PlaySamples call starts from a new
        // WasapiOut, and only then releases the thread waiting in PlaySamples.
        Output.PlaybackStopped -= OnOutputPlaybackStopped;
        Output.Dispose();
        Output = null;
        OnPlaybackEnded(Registration.Attribute.Id);
        PlaybackDone.Set();
    }

    protected void PlayBuffered(BufferedWaveProvider provider, Guid? deviceId, float volume = 1f)
    {
        PlaySamples(provider.ToSampleProvider(), deviceId, volume);
    }

    protected void PlayMp3File(Mp3FileReader reader, Guid? deviceId, float volume = 1f)
    {
        PlaySamples(reader.ToSampleProvider(), deviceId, volume);
    }

    private void PlaySamples(ISampleProvider samples, Guid? deviceId, float volume)
    {
        VolumeSampleProvider volumeProvider;
        if (deviceId.HasValue)
        {
            // If the id matches no active render device, playback falls back to the default
            // device.
            MMDevice device = FindRenderDevice(deviceId ?? Guid.Empty);
            if (device != null)
                Output = new WasapiOut(device, AudioClientShareMode.Shared, true, 200);
            else
                Output = new WasapiOut();
        }
        else
        {
            Output = new WasapiOut();
        }
        Output.PlaybackStopped += OnOutputPlaybackStopped;
        volumeProvider = new VolumeSampleProvider(samples)
        {
            Volume = volume
        };
        Output.Init(volumeProvider);
        // Cleared before Play so that a signal left over from an earlier stop cannot end the wait
        // below at once.
        PlaybackDone.Reset();
        Output.Play();
        OnPlaybackStarted(Registration.Attribute.Id);
        // Blocks the caller until OnOutputPlaybackStopped runs, which makes each play call
        // synchronous.
        PlaybackDone.WaitOne();
    }

    private MMDevice FindRenderDevice(Guid? deviceId)
    {
        if (!deviceId.HasValue)
            return null;
        // An empty Guid counts as "no device", so the caller uses the default output.
        if (deviceId == Guid.Empty)
            return null;
        using (System.Collections.Generic.IEnumerator<MMDevice> devices = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).GetEnumerator())
        {
            MMDevice device;
            while (devices.MoveNext())
            {
                device = devices.Current;
                // A device matches when its endpoint ID contains the Guid in its default lowercase
                // hyphenated form, compared case-sensitively. The first match in enumeration order
                // wins.
                if (device.ID.Contains(deviceId.ToString()))
                {
                    return device;
                }
            }
        }
        return null;
    }

    public virtual Task<List<VoiceInfo>> ListVoicesAsync()
    {
        return Task.FromException<List<VoiceInfo>>(new NotSupportedException());
    }

    public virtual void Stop()
    {
        // Acts only while playback is marked as running. Stopping Output leads to
        // OnOutputPlaybackStopped, which clears the signal and releases the waiting PlaySamples
        // call.
        if (PlayingSignal.IsSet)
        {
            Output.Stop();
            if (PlayingSignal.IsSet)
                PlayingSignal.Wait();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Speaker.Enums;
using Serilog;
using Newtonsoft.Json.Linq;

/// <summary>
/// Manages the TTS synthesizers and the queue of speech requests.
/// </summary>
public class SpeechEngine
{
    private const string RandomVoiceName = "random";

    private readonly Random _random;
    private readonly List<VoiceInfo> _voices;
    private readonly ConcurrentQueue<VoiceClip> _queueItems;
    private readonly Thread _thread;
    private readonly CancellationTokenSource _shutdownToken;
    private VoiceClip _current;
    private State _state;
    private readonly ManualResetEventSlim _pauseEvent;
    private readonly ManualResetEventSlim _speakingEvent;
    private readonly ConcurrentDictionary<string, ISettingsStore> _synthesizers = new ConcurrentDictionary<string, ISettingsStore>();
    private readonly ConcurrentDictionary<string, List<VoiceInfo>> _synthesizerVoices = new ConcurrentDictionary<string, List<VoiceInfo>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeechEngine" /> class.
    /// </summary>
    public SpeechEngine()
    {
        _random = new Random(DateTime.Now.Millisecond);
        _voices = new List<VoiceInfo>();
        _queueItems = new ConcurrentQueue<VoiceClip>();
        _pauseEvent = new ManualResetEventSlim(false);
        _speakingEvent = new ManualResetEventSlim(false);
        _shutdownToken = new CancellationTokenSource();
        _thread = new Thread(ThreadStart);
        _thread.Start();
    }

    public event EventHandler<VoiceClip> SpeechStarted;

    public event EventHandler<VoiceClip> SpeechFinished;

    public event EventHandler<VoiceClip> SpeechFailed;

    public event EventHandler<VoiceClip> SpeechCancelled;

    public event EventHandler<VoiceClip> SpeechRendered;

    public event EventHandler<VoiceClip> RequestQueued;

    public event EventHandler<State> StateChanged;

    /// <summary>
    /// Gets a value indicating whether this instance is paused.
    /// </summary>
    /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
    public bool IsPaused => _pauseEvent.IsSet;

    /// <summary>
    /// Gets a value indicating whether the speaking signal is set.
    /// </summary>
    public bool IsSpeaking => _speakingEvent.IsSet;

    /// <summary>
    /// Gets the synthesizers.
    /// </summary>
    /// <value>The synthesizers.</value>
    public List<string> Synthesizers => _synthesizers.Keys.ToList();

    private bool AnySpeaking => _synthesizers.Values.Any(s => s.IsPlaying());

    #region Public Methods

    /// <summary>
    /// Adds the synthesizer asynchronously.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="fields">The fields.</param>
    /// <returns>Task&lt;System.Boolean&gt;.</returns>
    public async Task<bool> AddSynthesizerAsync(string name, JObject fields)
    {
        if (!PluginRegistry.PluginsById.TryGetValue(name, out var plugin))
        {
            Log.Error("Unable to load synthesizer: " + name);
            return false;
        }

        if (_synthesizers.ContainsKey(name)) throw new DetailedException(plugin.Attribute.Name);

        CredentialsBase credentials = null;
        if (plugin.Attribute.ValueType != null)
        {
            credentials = CredentialsBase.ConvertFromJson(plugin.Attribute.ValueType, fields);
        }

        var synthesizer = (WasapiAudioPlayer)Activator.CreateInstance(plugin.Type, new object[] { credentials });
        synthesizer.AddPlaybackStartedHandler(HandleSpeechStarted);
        synthesizer.AddPlaybackEndedHandler(HandleSpeechFinished);
        synthesizer.AddRenderedHandler(HandleSpeechRendered);

        if (plugin.Attribute.Required && !await synthesizer.LoginAsync())
        {
            Log.Error("Unable to load synthesizer: " + name);
            return false;
        }

        _synthesizers.TryAdd(name, synthesizer);
        try
        {
            var voices = await synthesizer.ListVoicesAsync().ConfigureAwait(false);
            _synthesizerVoices.TryAdd(name, voices);
            RefreshVoices();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Synthesizer " + plugin.Attribute.Name + " is improperly configured or failed to start.");
            _synthesizers.TryRemove(name, out _);

            synthesizer.RemovePlaybackStartedHandler(HandleSpeechStarted);
            synthesizer.RemovePlaybackEndedHandler(HandleSpeechFinished);
            synthesizer.RemoveRenderedHandler(HandleSpeechRendered);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes the synthesizer.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Task.</returns>
    public async Task RemoveSynthesizerAsync(string name)
    {
        if (!PluginRegistry.PluginsById.TryGetValue(name, out var plugin))
        {
            Log.Error("Unable to remove unknown synthesizer: " + name);
            return;
        }

        if (_synthesizers.TryGetValue(name, out var synthesizer))
        {
            synthesizer.RemovePlaybackStartedHandler(HandleSpeechStarted);
            synthesizer.RemovePlaybackEndedHandler(HandleSpeechFinished);
            synthesizer.RemoveRenderedHandler(HandleSpeechRendered);
            if (plugin.Attribute.Required)
            {
                await synthesizer.LogoutAsync();
            }
        }

        _synthesizers.TryRemove(name, out _);
        _synthesizerVoices.TryRemove(name, out _);
        RefreshVoices();
    }

    /// <summary>
    /// Removes all synthesizers and shuts down the speech thread.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task ShutdownAsync()
    {
        var names = _synthesizers.Keys.ToList();
        foreach (var name in names)
        {
            await RemoveSynthesizerAsync(name);
        }

        _shutdownToken.Cancel();
        _thread.Join();
    }

    /// <summary>
    /// Gets the number of voices a synthesizer has listed.
    /// </summary>
    /// <param name="name">The synthesizer name.</param>
    /// <returns>The count, or -1 if the synthesizer is not loaded.</returns>
    public int GetVoiceCount(string name)
    {
        if (_synthesizers.TryGetValue(name, out var synthesizer))
        {
            return synthesizer.VoiceCount();
        }

        return -1;
    }

    /// <summary>
    /// Gets the voice names with their engine.
    /// </summary>
    /// <returns>List&lt;System.String&gt;.</returns>
    public List<string> GetVoiceNames()
    {
        return _voices.Select(v => v.Name + " (" + v.EngineName + ")").ToList();
    }

    /// <summary>
    /// Gets the voices.
    /// </summary>
    /// <returns>List&lt;Voice&gt;.</returns>
    public List<VoiceInfo> GetVoices()
    {
        return _voices.ToList();
    }

    /// <summary>
    /// Determines whether a voice with the given name exists.
    /// </summary>
    /// <param name="name">The voice name.</param>
    public bool HasVoice(string name)
    {
        return _voices.FirstOrDefault(v => string.Equals(name, v.Name, StringComparison.OrdinalIgnoreCase)) != null;
    }

    /// <summary>
    /// Includes all voices in the random selection.
    /// </summary>
    public void IncludeAllVoices()
    {
        _voices.ForEach(v => v.ExcludeFromRandom = false);
    }

    /// <summary>
    /// Excludes a voice from the random selection.
    /// </summary>
    /// <param name="name">The voice name.</param>
    /// <returns><c>true</c> if the voice was found; otherwise, <c>false</c>.</returns>
    public bool ExcludeVoice(string name)
    {
        var voice = _voices.FirstOrDefault(v => string.Equals(name, v.Name, StringComparison.OrdinalIgnoreCase));
        if (voice == null) return false;

        voice.ExcludeFromRandom = true;
        return true;
    }

    /// <summary>
    /// Excludes all voices of a locale from the random selection.
    /// </summary>
    /// <param name="locale">The locale.</param>
    public bool ExcludeLocale(string locale)
    {
        if (string.IsNullOrEmpty(locale)) return false;

        foreach (var voice in _voices.Where(v => string.Equals(v.Locale, locale, StringComparison.OrdinalIgnoreCase)))
        {
            voice.ExcludeFromRandom = true;
        }

        return true;
    }

    /// <summary>
    /// Sets the voices and locales that are excluded from the random selection.
    /// </summary>
    /// <param name="voices">The voices.</param>
    /// <param name="locales">The locales.</param>
    public void SetExclusions(List<string> voices, List<string> locales = null)
    {
        IncludeAllVoices();

        foreach (var voice in voices)
        {
            ExcludeVoice(voice);
        }

        if (locales == null) return;

        foreach (var locale in locales)
        {
            foreach (var voice in _voices.Where(v => string.Equals(v.Locale, locale, StringComparison.OrdinalIgnoreCase)))
            {
                voice.ExcludeFromRandom = true;
            }
        }
    }

    /// <summary>
    /// Gets the voices that take part in the random selection.
    /// </summary>
    /// <returns>List&lt;Voice&gt;.</returns>
    public List<VoiceInfo> GetIncludedVoices()
    {
        return _voices.Where(v => !v.ExcludeFromRandom).ToList();
    }

    /// <summary>
    /// Adds a clip to the queue.
    /// </summary>
    /// <param name="item">The clip.</param>
    /// <returns>The id of the clip, or an empty guid if it has no text.</returns>
    public Guid EnqueueItem(VoiceClip item)
    {
        item.Text = item.Text.Trim();
        if (string.IsNullOrEmpty(item.Text)) return Guid.Empty;

        RequestQueued?.Invoke(this, item);
        _queueItems.Enqueue(item);
        return item.Id;
    }

    /// <summary>
    /// Gets a random voice with randomized settings.
    /// </summary>
    /// <param name="pitch">The pitch.</param>
    /// <param name="rate">The rate.</param>
    public VoiceDescriptor GetRandomVoice(double pitch = 1, double rate = 1)
    {
        var voice = SelectVoice(string.Empty, true);
        RandomizeVoice(true, voice.EngineId, ref pitch, ref rate);
        return new VoiceDescriptor(voice, pitch, 1, rate);
    }

    /// <summary>
    /// Adds the text to the speech queue.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="voiceName">The voice name.</param>
    /// <param name="pitch">The pitch.</param>
    /// <param name="volume">The volume.</param>
    /// <param name="rate">The rate.</param>
    /// <param name="deviceId">The output device.</param>
    /// <param name="context">The context.</param>
    /// <param name="skipPlayback">if set to <c>true</c>, the clip is rendered but not played.</param>
    /// <returns>Guid.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Guid AddToQueue(string text, string voiceName, double pitch = 1, float volume = 1.0f, double rate = 1, Guid? deviceId = null, object context = null, bool skipPlayback = false)
    {
        var isRandom = string.Equals(RandomVoiceName, voiceName, StringComparison.OrdinalIgnoreCase);
        var voice = SelectVoice(voiceName, isRandom);
        if (isRandom)
        {
            RandomizeVoice(isRandom, voice.EngineId, ref pitch, ref rate);
        }

        text = text.Replace("[break ", "<break ");
        text = text.Replace("/]", "/>");

        return EnqueueItem(new VoiceClip(text, isRandom, voice, pitch, volume, rate, deviceId, context, skipPlayback));
    }

    /// <summary>
    /// Gets the queue.
    /// </summary>
    /// <returns>List&lt;VoiceClip&gt;.</returns>
    public List<VoiceClip> QueueItems()
    {
        return _queueItems.ToList();
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <returns>State.</returns>
    public State GetState()
    {
        return _state;
    }

    /// <summary>
    /// Clears the queue.
    /// </summary>
    public void Skip()
    {
        while (_queueItems.TryDequeue(out _))
        {
        }
    }

    /// <summary>
    /// Pauses the speech.
    /// </summary>
    public void Pause()
    {
        _pauseEvent.Set();
        if (!IsSpeaking)
        {
            SetState(State.Paused);
        }
    }

    /// <summary>
    /// Resumes the speech.
    /// </summary>
    public void Resume()
    {
        if (!_pauseEvent.IsSet) return;
        _pauseEvent.Reset();
        SetState(State.Waiting);
    }

    /// <summary>
    /// Stops every synthesizer that is speaking.
    /// </summary>
    public void Stop()
    {
        foreach (var pair in _synthesizers)
        {
            if (pair.Value.IsPlaying())
            {
                pair.Value.Stop();
            }
        }
    }

    /// <summary>
    /// Stops the current clip if it matches the predicate.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <returns><c>true</c> if the current clip was stopped; otherwise, <c>false</c>.</returns>
    public bool StopCurrent(Func<VoiceClip, bool> predicate)
    {
        if (!predicate(_current)) return false;

        Stop();
        return true;
    }

    /// <summary>
    /// Cancels the queued clips and the current clip that match the predicate.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <returns>ToggleState.</returns>
    public ToggleState CancelWhere(Func<VoiceClip, bool> predicate)
    {
        var result = new ToggleState();
        var wasPaused = _pauseEvent.IsSet;
        if (!wasPaused)
        {
            Pause();
        }

        foreach (var item in _queueItems)
        {
            if (!predicate(item)) continue;

            item.IsCancelled = true;
            result.WaitingCancelled = true;
            result.WaitingCancelledCount++;
        }

        if (predicate(_current))
        {
            Stop();
            result.CurrentStopped = true;
        }

        if (!wasPaused)
        {
            Resume();
        }

        return result;
    }

    /// <summary>
    /// Gets the voices of a synthesizer.
    /// </summary>
    /// <param name="name">The synthesizer name.</param>
    /// <returns>List&lt;Voice&gt;.</returns>
    public List<VoiceInfo> GetSynthesizerVoices(string name)
    {
        if (_synthesizerVoices.TryGetValue(name, out var voices))
        {
            return voices;
        }

        return new List<VoiceInfo>();
    }

    #endregion

    #region Private Methods

    private void RefreshVoices()
    {
        _voices.Clear();
        foreach (var plugin in PluginRegistry.Plugins.OrderBy(p => p.Attribute.Name))
        {
            if (_synthesizerVoices.TryGetValue(plugin.Attribute.Id, out var voices))
            {
                _voices.AddRange(voices);
            }
        }
    }

    private void SetState(State state)
    {
        _state = state;
        StateChanged?.Invoke(this, _state);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleSpeechStarted(object sender, string id)
    {
        if (!PluginRegistry.PluginsById.TryGetValue(id, out var plugin))
        {
            return;
        }

        Console.WriteLine(plugin.Attribute.Name + " speaking");
        SpeechStarted?.Invoke(this, _current);
        SetState(State.Speaking);
        _speakingEvent.Set();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleSpeechFinished(object sender, string id)
    {
        if (!PluginRegistry.PluginsById.TryGetValue(id, out var plugin))
        {
            return;
        }

        Console.WriteLine(plugin.Attribute.Name + " completed");
        SpeechFinished?.Invoke(this, _current);
        SetState(IsPaused ? State.Paused : State.Waiting);
        _speakingEvent.Reset();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleSpeechRendered(object sender, string id)
    {
        if (!PluginRegistry.PluginsById.TryGetValue(id, out var plugin))
        {
            return;
        }

        Console.WriteLine(plugin.Attribute.Name + " canceled");
        SpeechRendered?.Invoke(this, _current);
    }

    private void ThreadStart()
    {
        SpeakAsync(_shutdownToken).Wait();
    }

    private async Task SpeakAsync(CancellationTokenSource shutdownToken)
    {
        while (true)
        {
            if (!AnySpeaking && !_pauseEvent.IsSet && !_queueItems.IsEmpty && _queueItems.TryDequeue(out var item))
            {
                await SpeakItemAsync(item);
            }

            if (shutdownToken.IsCancellationRequested) break;

            Task.Delay(100).Wait();
        }

        Stop();
    }

    private async Task SpeakItemAsync(VoiceClip item)
    {
        if (item.IsCancelled)
        {
            SpeechCancelled?.Invoke(this, item);
            return;
        }

        _current = item;
        try
        {
            if (!_synthesizers.ContainsKey(item.EngineId))
            {
                throw new ArgumentException(item.EngineName + " is not loaded.");
            }

            await _synthesizers[item.EngineId].SpeakAsync(item);
        }
        catch (Exception ex)
        {
            Console.WriteLine(_current.EngineName + " error: " + ex.Message);
            _current.ExceptionText = ex.Message;
            Log.Error(ex, _current.EngineName + ": Unable to say text.");
            SpeechFailed?.Invoke(this, _current);
            SetState(State.Error);
        }
    }

    private VoiceInfo SelectVoice(string name, bool random)
    {
        if (random)
        {
            return PickRandomVoice();
        }

        return _voices.FirstOrDefault(v => string.Equals(name, v.Name, StringComparison.OrdinalIgnoreCase)) ?? throw new SuffixedException(name);
    }

    private VoiceInfo PickRandomVoice()
    {
        return CollectionExtensions.PickRandom(_voices.Where(v => !v.ExcludeFromRandom));
    }

    private void RandomizeVoice(bool isRandom, string engineId, ref double pitch, ref double rate)
    {
        if (!isRandom) return;

        if (pitch != 1)
        {
            pitch = 1;
        }
        else
        {
            pitch = _random.Next(-2, 3);
        }

        if (rate == 1)
        {
            rate = _random.Next(-10, 11);
        }
        else
        {
            rate = 0;
        }
    }

    #endregion
}

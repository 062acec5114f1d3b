using Newtonsoft.Json.Linq;
using Serilog;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

/// <summary>
/// Main speech service, wrapping the speech engine and its voice providers.
/// </summary>
public class SpeechService : IRefreshable
{
    #region Fields

    private readonly TtsSettings _settings;

    private readonly ViewerRegistry _viewerStore;

    private readonly VoiceHistory _voiceStore;

    private readonly SpeechEngine _engine;

    /// <summary>
    /// The queue's id of each engine.
    /// </summary>
    private static readonly Dictionary<VoiceType, string> EngineIds = new Dictionary<VoiceType, string>
    {
        { VoiceType.Windows, "sapi5" },
        { VoiceType.Amazon, "amazonpolly" },
        { VoiceType.Google, "google" },
        { VoiceType.IBM_Watson, "watson" },
        { VoiceType.Azure, "azure" },
        { VoiceType.Acapela, "acapela" },
        { VoiceType.AllaVel, "cerevoice" },
        { VoiceType.MideMex, "midemex" },
        { VoiceType.TalteNo, "talteno" },
        { VoiceType.ElevenLabs, "elevenlabs" }
    };

    /// <summary>
    /// The list of voices currently loaded.
    /// </summary>
    public readonly List<VoiceInfo> Voices = new List<VoiceInfo>();

    #endregion

    #region Events

    /// <summary>
    /// Called once all configured voice providers have been connected.
    /// </summary>
    public event EventHandler Started;

    /// <summary>
    /// Called when the voice list has been reloaded.
    /// </summary>
    public event EventHandler VoicesLoaded;

    /// <summary>
    /// Called when the current state of the engine has changed.
    /// </summary>
    public event EventHandler<State> StateChanged;

    /// <summary>
    /// Called when a message has been queued.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechQueued;

    /// <summary>
    /// Called when a message has started.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechStarted;

    /// <summary>
    /// Called when a message has finished.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechFinished;

    /// <summary>
    /// Called when a message has been cancelled.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechCancelled;

    /// <summary>
    /// Called when a message has been rendered.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechRendered;

    /// <summary>
    /// Called when a message could not be spoken.
    /// </summary>
    public event EventHandler<VoiceClip> SpeechFailed;

    /// <summary>
    /// Called when an error has occurred while connecting a voice provider.
    /// </summary>
    public event EventHandler<string> ErrorOccurred;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the current state of the engine.
    /// </summary>
    public string EngineState => _engine.GetState().ToString();

    /// <summary>
    /// Gets the count of voices currently loaded.
    /// </summary>
    public int VoiceCount => Voices.Count;

    /// <summary>
    /// Gets a value indicating whether the engine is speaking or not.
    /// </summary>
    public bool IsSpeaking => _engine.IsSpeaking;

    /// <summary>
    /// Gets a value indicating whether speaking is paused or not.
    /// </summary>
    public bool IsPaused => _engine.IsPaused;

    /// <summary>
    /// Gets a value indicating how many messages are currently queued.
    /// </summary>
    public int QueuedCount => _engine.QueueItems().Count;

    /// <summary>
    /// Gets the voice types supported by the engine.
    /// </summary>
    public List<VoiceType> SupportedVoiceTypes => EngineIds.Where(pair => _engine.Synthesizers.Contains(pair.Value)).Select(pair => pair.Key).ToList();

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public SpeechService(TtsSettings settings, ViewerRegistry viewerStore, VoiceHistory voiceStore, SpeechEngine engine)
    {
        _settings = settings;
        _viewerStore = viewerStore;
        _voiceStore = voiceStore;
        _engine = engine;
        _engine.SpeechRendered += OnEngineSpeechRendered;
        _engine.SpeechCancelled += OnEngineSpeechCancelled;
        _engine.SpeechFinished += OnEngineSpeechFinished;
        _engine.SpeechStarted += OnEngineSpeechStarted;
        _engine.SpeechFailed += OnEngineSpeechFailed;
        _engine.RequestQueued += OnEngineSpeechQueued;
        _engine.StateChanged += OnEngineStateChanged;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Connects every configured voice provider, then reloads the voices.
    /// </summary>
    public async void ConnectEngines()
    {
        HashSet<VoiceType> enabled = _settings.textToSpeech.Engines;

        if (enabled.Contains(VoiceType.Windows))
        {
            await ConnectWindowsAsync();
        }

        if (enabled.Contains(VoiceType.Amazon))
        {
            await ConnectAwsAsync();
        }

        if (enabled.Contains(VoiceType.Google))
        {
            try
            {
                await ConnectGoogleAsync();
            }
            catch (VoiceFailureException ex)
            {
                ErrorOccurred?.Invoke(this, ex.Message);
            }
        }

        if (enabled.Contains(VoiceType.IBM_Watson))
        {
            await ConnectWatsonAsync();
        }

        if (enabled.Contains(VoiceType.Azure))
        {
            await ConnectAzureAsync();
        }

        if (enabled.Contains(VoiceType.Acapela))
        {
            await ConnectAcapelaAsync();
        }

        if (enabled.Contains(VoiceType.AllaVel))
        {
            await ConnectAllaVelAsync();
        }

        if (enabled.Contains(VoiceType.MideMex))
        {
            await ConnectMideMexAsync();
        }

        if (enabled.Contains(VoiceType.TalteNo))
        {
            await ConnectTalteNoAsync();
        }

        if (enabled.Contains(VoiceType.ElevenLabs))
        {
            await ConnectElevenLabsAsync();
        }

        ReloadVoices();
        Started?.Invoke(this, EventArgs.Empty);
    }

    private void ReloadVoices()
    {
        SpeechProfile profile = _settings.ignoredVoicesProfiles.FirstOrDefault(IsIgnoredVoicesProfile);
        if (profile != null)
        {
            _engine.SetExclusions(profile.Voices.ToList(), profile.Locales.ToList());
        }
        else
        {
            _engine.IncludeAllVoices();
        }

        Voices.Clear();
        Voices.AddRange(_engine.GetVoices());
        VoicesLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Connects the AWS voices.
    /// </summary>
    public async Task<bool> ConnectAwsAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsAwsConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.Amazon], new JObject { ["accessKeyId"] = _settings.textToSpeech.AwsAccessKeyId, ["secretAccessKey"] = _settings.textToSpeech.AwsSecretAccessKey }))
            {
                throw new VoiceFailureException(VoiceType.Amazon, string.Format("Unable to connect to {0}.", VoiceType.Amazon));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the Azure voices.
    /// </summary>
    public async Task<bool> ConnectAzureAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsAzureConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.Azure], new JObject { ["subscriptionKey"] = _settings.textToSpeech.AzureSubscriptionKey, ["serviceRegion"] = _settings.textToSpeech.AzureServiceRegion }))
            {
                throw new VoiceFailureException(VoiceType.Azure, string.Format("Unable to connect to {0}.", VoiceType.Azure));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the Acapela voices.
    /// </summary>
    public async Task<bool> ConnectAcapelaAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsAcapelaConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.Acapela], new JObject { ["email"] = _settings.textToSpeech.AcapelaUsername, ["password"] = _settings.textToSpeech.AcapelaPassword }))
            {
                throw new VoiceFailureException(VoiceType.Acapela, string.Format("Unable to connect to {0}.", VoiceType.Acapela));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the AllaVel voices.
    /// </summary>
    public async Task<bool> ConnectAllaVelAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsAllaVelConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.AllaVel], new JObject { ["email"] = _settings.textToSpeech.AllaVelUsername, ["password"] = _settings.textToSpeech.AllaVelPassword }))
            {
                throw new VoiceFailureException(VoiceType.AllaVel, string.Format("Unable to connect to {0}.", VoiceType.AllaVel));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the MideMex voices.
    /// </summary>
    public async Task<bool> ConnectMideMexAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsMideMexConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.MideMex], new JObject { ["clientId"] = _settings.textToSpeech.MideMexClient, ["secretKey"] = _settings.textToSpeech.MideMexSecret }))
            {
                throw new VoiceFailureException(VoiceType.MideMex, string.Format("Unable to connect to {0}.", VoiceType.MideMex));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the TalteNo voices.
    /// </summary>
    public async Task<bool> ConnectTalteNoAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsTalteNoConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.TalteNo], new JObject { ["userId"] = _settings.textToSpeech.TalteNoUserId, ["apiKey"] = _settings.textToSpeech.TalteNoApiKey }))
            {
                throw new VoiceFailureException(VoiceType.TalteNo, string.Format("Unable to connect to {0}.", VoiceType.TalteNo));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the Google voices.
    /// </summary>
    public async Task<bool> ConnectGoogleAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsGoogleConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.Google], new JObject { ["credentialsFile"] = _settings.textToSpeech.GoogleJsonConfig }))
            {
                throw new VoiceFailureException(VoiceType.Google, string.Format("Unable to connect to {0}.", VoiceType.Google));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the IBM Watson voices.
    /// </summary>
    public async Task<bool> ConnectWatsonAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsWatsonConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.IBM_Watson], new JObject { ["credentialsFile"] = _settings.textToSpeech.WatsonServiceFile }))
            {
                throw new VoiceFailureException(VoiceType.IBM_Watson, string.Format("Unable to connect to {0}.", VoiceType.IBM_Watson));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Connects the ElevenLabs voices.
    /// </summary>
    public async Task<bool> ConnectElevenLabsAsync(bool supressMessage = false)
    {
        if (!_settings.textToSpeech.IsElevenLabsConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.AddSynthesizerAsync(EngineIds[VoiceType.ElevenLabs], new JObject { ["apiKey"] = _settings.textToSpeech.ElevenLabsApiKey }))
            {
                throw new VoiceFailureException(VoiceType.ElevenLabs, string.Format("Unable to connect to {0}.", VoiceType.ElevenLabs));
            }

            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }
        catch (VoiceFailureException ex) when (!supressMessage)
        {
            ErrorOccurred?.Invoke(this, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Loads the local voices.
    /// </summary>
    public async Task<bool> ConnectWindowsAsync()
    {
        try
        {
            await _engine.AddSynthesizerAsync(EngineIds[VoiceType.Windows], new JObject());
            ReloadVoices();
            return true;
        }
        catch (ProviderException ex)
        {
            ErrorOccurred?.Invoke(this, ex.ToString());
        }

        return false;
    }

    /// <summary>
    /// Unloads the voices of a given type (its engine logs out).
    /// </summary>
    /// <param name="voiceType">Type of voice to unload.</param>
    public async Task DisconnectEngineAsync(VoiceType voiceType)
    {
        await _engine.RemoveSynthesizerAsync(EngineIds[voiceType]);
        ReloadVoices();
    }

    /// <summary>
    /// Shuts the engine down: every engine is unloaded and the queue stops.
    /// </summary>
    public async void Shutdown()
    {
        await _engine.ShutdownAsync();
    }

    /// <summary>
    /// Pause speaking.
    /// </summary>
    public void Pause()
    {
        _engine.Pause();
    }

    /// <summary>
    /// Resume speaking.
    /// </summary>
    public void Resume()
    {
        _engine.Resume();
    }

    /// <summary>
    /// Clears the messages waiting to be spoken.
    /// </summary>
    public void ClearQueue()
    {
        _engine.Skip();
    }

    /// <summary>
    /// Stops the message being spoken.
    /// </summary>
    public void StopSpeaking()
    {
        _engine.Stop();
    }

    private void OnEngineStateChanged(object sender, State state)
    {
        StateChanged?.Invoke(this, state);
    }

    private void OnEngineSpeechQueued(object sender, VoiceClip item)
    {
        SpeechQueued?.Invoke(this, item);
    }

    private void OnEngineSpeechStarted(object sender, VoiceClip item)
    {
        SpeechStarted?.Invoke(this, item);
    }

    private void OnEngineSpeechFinished(object sender, VoiceClip item)
    {
        ReportBase context = item.Context as ReportBase;
        if (context != null)
        {
            context.Measurement = item;
        }

        SpeechFinished?.Invoke(this, item);
    }

    private void OnEngineSpeechFailed(object sender, VoiceClip item)
    {
        ReportBase report = item.Context as ReportBase;
        if (report != null)
        {
            report.Measurement = item;
        }

        MeasurementReport context = report as MeasurementReport;
        if (context != null)
        {
            _viewerStore.ClearLastVoice(context.Unit);
        }

        SpeechFailed?.Invoke(this, item);
    }

    private void OnEngineSpeechCancelled(object sender, VoiceClip item)
    {
        SpeechCancelled?.Invoke(this, item);
    }

    private void OnEngineSpeechRendered(object sender, VoiceClip item)
    {
        item.VoiceType = EngineIds.FirstOrDefault(pair => pair.Value == item.EngineId).Key;
        item.CharacterCount = item.Text.Length;
        item.SsmlCharacterCount = item.Annotation?.Length ?? 0;
        ReportBase report = item.Context as ReportBase;
        if (report != null)
        {
            report.Measurement = item;
        }

        MeasurementReport context = report as MeasurementReport;
        if (context != null && item.IsRandomVoice)
        {
            VoicePreset settings = new VoicePreset
            {
                Name = item.VoiceName,
                Pitch = item.Pitch,
                Volume = item.Volume,
                Rate = item.Rate
            };
            _voiceStore.RecordVoice(context.Unit, settings);
            _viewerStore.SetLastVoiceDevice(context.Unit, settings, item.DeviceId);
        }

        SpeechRendered?.Invoke(this, item);
    }

    /// <summary>
    /// Speak a text with the given settings.
    /// </summary>
    /// <param name="text">Text to speak.</param>
    /// <param name="settings">Voice settings.</param>
    /// <param name="device">Output device.</param>
    /// <param name="state">State passed to the engine.</param>
    /// <returns>The id of the queued message.</returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Guid SpeakText(string text, VoicePreset settings, Guid? device, object state = null)
    {
        if (settings == null)
        {
            return Guid.Empty;
        }

        foreach (Replacement rule in _settings.replacements)
        {
            if (!rule.Enabled)
            {
                continue;
            }

            try
            {
                text = Regex.Replace(text, rule.Replace, rule.With);
            }
            catch (ArgumentException ex)
            {
                Log.Error("Invalid replacement pattern '" + rule.Replace + "': " + ex.Message);
            }
        }

        float volume = settings.Volume != 1f ? settings.Volume : _settings.Volume;
        return _engine.AddToQueue(text, settings.Name, settings.Pitch, volume, settings.Rate, device, state);
    }

    /// <summary>
    /// Speak a request.
    /// </summary>
    /// <param name="item">The request to speak.</param>
    /// <returns>The id of the queued message.</returns>
    public Guid SpeakRequest(VoiceClip item)
    {
        return _engine.EnqueueItem(item);
    }

    /// <summary>
    /// Applies a voice profile, or clears it when none is given.
    /// </summary>
    /// <param name="profile">The profile to apply.</param>
    public void ApplyVoiceProfile(SpeechProfile profile)
    {
        if (profile == null)
        {
            _engine.IncludeAllVoices();
            return;
        }

        _engine.SetExclusions(profile.Voices.ToList(), profile.Locales.ToList());
    }

    /// <summary>
    /// Gets whether the engine holds a message matching the given values.
    /// </summary>
    public bool HasSpeechMatching(string userName, string messageId)
    {
        return _engine.QueueItems().Any(item =>
        {
            MeasurementReport context = item?.Context as MeasurementReport;
            if (context == null)
            {
                return false;
            }

            return string.Equals(context.Unit.Name, userName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(context.Scale?.Id, messageId, StringComparison.OrdinalIgnoreCase);
        });
    }

    /// <summary>
    /// Drops the messages of a viewer (only the given chat message when one is named): those waiting are cancelled, the
    /// one being spoken is stopped.
    /// </summary>
    public ToggleState CancelViewerMessages(string userId, string messageId = null)
    {
        return _engine.CancelWhere(item =>
        {
            MeasurementReport context = item?.Context as MeasurementReport;
            if (context == null)
            {
                return false;
            }

            if (context.Unit.Id != userId)
            {
                return false;
            }

            if (string.IsNullOrEmpty(messageId))
            {
                return true;
            }

            return string.Equals(context.Scale?.Id, messageId, StringComparison.OrdinalIgnoreCase);
        });
    }

    private bool IsIgnoredVoicesProfile(SpeechProfile profile)
    {
        return profile.Id == _settings.IgnoredVoicesProfile;
    }

    #endregion
}

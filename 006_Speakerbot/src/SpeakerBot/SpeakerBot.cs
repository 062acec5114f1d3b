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

    private readonly AppSettings _settings;

    private readonly ViewerStore _viewerStore;

    private readonly VoiceStore _voiceStore;

    private readonly SpeechEngine _engine;

    /// <summary>
    /// The list of voices currently loaded.
    /// </summary>
    public readonly List<CatalogEntry> Voices = new List<CatalogEntry>();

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
    /// Called when a message has started.
    /// </summary>
    public event EventHandler<MeasurementItem> SpeechStarted;

    /// <summary>
    /// Called when a message has finished.
    /// </summary>
    public event EventHandler<MeasurementItem> SpeechFinished;

    /// <summary>
    /// Called when a message has been cancelled.
    /// </summary>
    public event EventHandler<MeasurementItem> SpeechCancelled;

    /// <summary>
    /// Called when a message has been rendered.
    /// </summary>
    public event EventHandler<MeasurementItem> SpeechRendered;

    /// <summary>
    /// Called when an error has occurred while connecting a voice provider.
    /// </summary>
    public event EventHandler<string> ErrorOccurred;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the current state of the engine.
    /// </summary>
    public string EngineState => _engine.State.ToString();

    /// <summary>
    /// Gets the count of voices currently loaded.
    /// </summary>
    public int VoiceCount => Voices.Count;

    /// <summary>
    /// Gets a value indicating whether the engine is speaking or not.
    /// </summary>
    public bool IsSpeaking => _engine.IsSpeaking;

    /// <summary>
    /// Gets a value indicating how many messages are currently queued.
    /// </summary>
    public int QueuedCount => _engine.Queue.Count;

    /// <summary>
    /// Gets the voice types supported by the engine.
    /// </summary>
    public List<VoiceType> SupportedVoiceTypes => _engine.SupportedVoiceTypes;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public SpeechService(AppSettings settings, ViewerStore viewerStore, VoiceStore voiceStore)
    {
        _settings = settings;
        _viewerStore = viewerStore;
        _voiceStore = voiceStore;
        _engine = new SpeechEngine();
        _engine.SpeechRendered += OnEngineSpeechRendered;
        _engine.SpeechCancelled += OnEngineSpeechCancelled;
        _engine.SpeechFinished += OnEngineSpeechFinished;
        _engine.SpeechStarted += OnEngineSpeechStarted;
        _engine.StateChanged += OnEngineStateChanged;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Connects every configured voice provider, then reloads the voices.
    /// </summary>
    public async void Refresh()
    {
        List<VoiceType> enabled = _settings.textToSpeech.EnabledVoiceTypes;

        if (enabled.Contains(VoiceType.Windows))
        {
            await EnsureVoiceAsync();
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
            catch (OperationException ex)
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

        ReloadVoices();
        Started?.Invoke(this, EventArgs.Empty);
    }

    private void ReloadVoices()
    {
        VoiceProfile profile = _settings.ignoredVoicesProfiles.FirstOrDefault(IsIgnoredVoicesProfile);
        if (profile != null)
        {
            _engine.SetVoiceProfile(profile.IgnoredVoices.ToList(), profile.IgnoredLanguages.ToList());
        }
        else
        {
            _engine.ClearVoiceProfile();
        }

        Voices.Clear();
        Voices.AddRange(_engine.Voices);
        VoicesLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Connects the AWS voices.
    /// </summary>
    public async Task<bool> ConnectAwsAsync()
    {
        if (!_settings.textToSpeech.IsAwsConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectAwsAsync(_settings.textToSpeech.AwsAccessKeyId, _settings.textToSpeech.AwsSecretAccessKey))
            {
                throw new OperationException(VoiceType.Amazon, string.Format("Unable to connect to {0}.", VoiceType.Amazon));
            }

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
    /// Connects the Azure voices.
    /// </summary>
    public async Task<bool> ConnectAzureAsync()
    {
        if (!_settings.textToSpeech.IsAzureConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectAzureAsync(_settings.textToSpeech.AzureSubscriptionKey, _settings.textToSpeech.AzureServiceRegion))
            {
                throw new OperationException(VoiceType.Azure, string.Format("Unable to connect to {0}.", VoiceType.Azure));
            }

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
    /// Connects the Acapela voices.
    /// </summary>
    public async Task<bool> ConnectAcapelaAsync()
    {
        if (!_settings.textToSpeech.IsAcapelaConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectAcapelaAsync(_settings.textToSpeech.AcapelaUsername, _settings.textToSpeech.AcapelaPassword))
            {
                throw new OperationException(VoiceType.Acapela, string.Format("Unable to connect to {0}.", VoiceType.Acapela));
            }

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
    /// Connects the AllaVel voices.
    /// </summary>
    public async Task<bool> ConnectAllaVelAsync()
    {
        if (!_settings.textToSpeech.IsAllaVelConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectAllaVelAsync(_settings.textToSpeech.AllaVelUsername, _settings.textToSpeech.AllaVelPassword))
            {
                throw new OperationException(VoiceType.AllaVel, string.Format("Unable to connect to {0}.", VoiceType.AllaVel));
            }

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
    /// Connects the MideMex voices.
    /// </summary>
    public async Task<bool> ConnectMideMexAsync()
    {
        if (!_settings.textToSpeech.IsMideMexConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectMideMexAsync(_settings.textToSpeech.MideMexClient, _settings.textToSpeech.MideMexSecret, _settings.textToSpeech.MideMexMinimumQuality))
            {
                throw new OperationException(VoiceType.MideMex, string.Format("Unable to connect to {0}.", VoiceType.MideMex));
            }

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
    /// Connects the TalteNo voices.
    /// </summary>
    public async Task<bool> ConnectTalteNoAsync()
    {
        if (!_settings.textToSpeech.IsTalteNoConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectTalteNoAsync(_settings.textToSpeech.TalteNoUserId, _settings.textToSpeech.TalteNoApiKey))
            {
                throw new OperationException(VoiceType.TalteNo, string.Format("Unable to connect to {0}.", VoiceType.TalteNo));
            }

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
    /// Connects the Google voices.
    /// </summary>
    public async Task<bool> ConnectGoogleAsync()
    {
        if (!_settings.textToSpeech.IsGoogleConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectGoogleAsync(_settings.textToSpeech.GoogleJsonConfig))
            {
                throw new OperationException(VoiceType.Google, string.Format("Unable to connect to {0}.", VoiceType.Google));
            }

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
    /// Connects the IBM Watson voices.
    /// </summary>
    public async Task<bool> ConnectWatsonAsync()
    {
        if (!_settings.textToSpeech.IsWatsonConfigured)
        {
            return false;
        }

        try
        {
            if (!await _engine.ConnectWatsonAsync(_settings.textToSpeech.WatsonServiceFile))
            {
                throw new OperationException(VoiceType.IBM_Watson, string.Format("Unable to connect to {0}.", VoiceType.IBM_Watson));
            }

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
    /// Loads the local voices.
    /// </summary>
    public async Task<bool> EnsureVoiceAsync()
    {
        try
        {
            await _engine.ConnectAsync(VoiceType.Windows);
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
    /// Loads the voices of a given type.
    /// </summary>
    /// <param name="voiceType">Type of voice to load.</param>
    public async Task LoadVoiceAsync(VoiceType voiceType)
    {
        await _engine.LoadVoiceAsync(voiceType);
        ReloadVoices();
    }

    /// <summary>
    /// Initializes the engine.
    /// </summary>
    public async void InitializeAsync()
    {
        await _engine.InitializeAsync();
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
    /// Stop speaking.
    /// </summary>
    public void Stop()
    {
        _engine.Stop();
    }

    /// <summary>
    /// Reset the engine.
    /// </summary>
    public void Reset()
    {
        _engine.Reset();
    }

    private void OnEngineStateChanged(object sender, State state)
    {
        StateChanged?.Invoke(this, state);
    }

    private void OnEngineSpeechStarted(object sender, MeasurementItem item)
    {
        SpeechStarted?.Invoke(this, item);
    }

    private void OnEngineSpeechFinished(object sender, MeasurementItem item)
    {
        SpeechContext context = item.Payload as SpeechContext;
        if (context != null)
        {
            context.Item = item;
            _viewerStore.ClearLastVoice(context.Viewer);
            item.Payload = context;
        }

        SpeechFinished?.Invoke(this, item);
    }

    private void OnEngineSpeechCancelled(object sender, MeasurementItem item)
    {
        SpeechCancelled?.Invoke(this, item);
    }

    private void OnEngineSpeechRendered(object sender, MeasurementItem item)
    {
        SpeechContext context = item.Payload as SpeechContext;
        if (context != null)
        {
            context.Item = item;
            if (item.RememberVoice)
            {
                PlaybackSettings settings = new PlaybackSettings
                {
                    Name = item.VoiceName,
                    Pitch = item.Pitch,
                    Volume = item.Volume,
                    Rate = item.Rate
                };
                _voiceStore.SaveVoiceRecord(context.Viewer, settings);
                _viewerStore.SetLastVoiceDevice(context.Viewer, settings, item.Device);
            }

            item.Payload = context;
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
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SpeakText(string text, PlaybackSettings settings, Guid? device, object state = null)
    {
        if (settings == null)
        {
            return;
        }

        foreach (FilterRule rule in _settings.replacements)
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
        _engine.Speak(text, settings.Name, settings.Pitch, volume, settings.Rate, device, state);
    }

    /// <summary>
    /// Speak a request.
    /// </summary>
    /// <param name="item">The request to speak.</param>
    public void SpeakRequest(MeasurementItem item)
    {
        _engine.Speak(item);
    }

    /// <summary>
    /// Applies a voice profile, or clears it when none is given.
    /// </summary>
    /// <param name="profile">The profile to apply.</param>
    public void ApplyVoiceProfile(VoiceProfile profile)
    {
        if (profile == null)
        {
            _engine.ClearVoiceProfile();
            return;
        }

        _engine.SetVoiceProfile(profile.IgnoredVoices.ToList(), profile.IgnoredLanguages.ToList());
    }

    /// <summary>
    /// Gets whether the engine holds a message matching the given values.
    /// </summary>
    public bool HasSpeechMatching(string pattern, string replacement)
    {
        return _engine.Any(item =>
        {
            SpeechContext context = item?.Payload as SpeechContext;
            if (context == null)
            {
                return false;
            }

            return string.Equals(context.Message.UserName, pattern, StringComparison.OrdinalIgnoreCase)
                && string.Equals(context.Message.Platform, replacement, StringComparison.OrdinalIgnoreCase);
        });
    }

    /// <summary>
    /// Finds a message held by the engine.
    /// </summary>
    public BanSkipState FindVoice(string voiceName, string languageCode = null)
    {
        return _engine.Find(item =>
        {
            SpeechContext context = item?.Payload as SpeechContext;
            if (context == null)
            {
                return false;
            }

            if (context.Message.MessageId != voiceName)
            {
                return false;
            }

            if (string.IsNullOrEmpty(languageCode))
            {
                return true;
            }

            return string.Equals(context.Message.Platform, languageCode, StringComparison.OrdinalIgnoreCase);
        });
    }

    private bool IsIgnoredVoicesProfile(VoiceProfile profile)
    {
        return profile.Id == _settings.IgnoredVoicesProfile;
    }

    #endregion
}

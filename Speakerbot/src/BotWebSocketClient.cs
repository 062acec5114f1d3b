/*
 * Wraps a WebSocketClient that delivers donation and merchandise events, turns each event into
 * spoken text and forwards connection changes as events. The constructor registers four socket
 * handlers. Socket closes drive an auto-reconnect loop on a one-shot timer whose interval doubles
 * per attempt and returns to two seconds once any message arrives. ConnectAsync needs a stored
 * token, and Disconnect with manual set to true stops reconnection. The donation and merchandise
 * handlers share one path: check the settings, format a template, resolve a voice preset and
 * output device, then hand the text to SpeechService.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using System.Timers;

public class BotWebSocketClient : IRefreshable
{
    private readonly TtsSettings _settings;
    private readonly TokenStore2 _tokenStore;
    private readonly ViewerRegistry _viewers;
    private readonly VoiceManager _voices;
    private readonly SpeechService _speech;
    private readonly WebSocketClient _socket;
    /// <summary>
    /// Set by Disconnect and cleared by ConnectAsync; while it is true, both the close handler and
    /// a pending timer tick skip reconnecting.
    /// </summary>
    private bool _manualDisconnect;
    /// <summary>
    /// One-shot (AutoReset false) backoff timer; its Elapsed handler is attached only while a
    /// reconnect is pending, so each Start yields at most one attempt.
    /// </summary>
    private readonly Timer _reconnectTimer;

    public event EventHandler Ready;

    public event EventHandler Disconnected;

    public event EventHandler Closed;

    public event EventHandler<Tuple<string, string>>? LogEmitted;

    public bool IsConnected =>
        !(_socket is not null)
            ? false
            : _socket.IsConnected();

    public BotWebSocketClient(
      TtsSettings settings,
      TokenStore2 tokenStore,
      ViewerRegistry viewers,
      VoiceManager voices,
      SpeechService speech)
    {
        _settings = settings;
        _tokenStore = tokenStore;
        _viewers = viewers;
        _voices = voices;
        _speech = speech;
        _reconnectTimer = new Timer();
        _reconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
        _socket = new WebSocketClient();
        _socket.AddMessageHandler(new EventHandler<string>(OnSocketMessage));
        _socket.AddCloseHandler(new EventHandler<System.Net.WebSockets.WebSocketCloseStatus>(OnSocketClosed));
        _socket.AddDonationHandler(new EventHandler<DonationEventArgs>(OnDonation));
        _socket.AddMerchandiseHandler(new EventHandler<MerchandiseEventArgs>(OnMerchandise));
        _reconnectTimer.AutoReset = false;
    }

    /// <summary>
    /// Any incoming message counts as a live connection: it detaches the pending reconnect handler
    /// and resets the backoff to two seconds before raising Ready.
    /// </summary>
    private void OnSocketMessage(object? sender, string message)
    {
        _reconnectTimer.Elapsed -= new ElapsedEventHandler(OnReconnectTimerElapsed);
        _reconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
        EventHandler? ready = Ready;
        if (ready == null)
            return;
        ready(this, EventArgs.Empty);
    }

    private void OnSocketClosed(object? sender, System.Net.WebSockets.WebSocketCloseStatus status)
    {
        EventHandler? closed = Closed;
        if (closed != null)
            closed(this, EventArgs.Empty);
        if (_manualDisconnect)
            return;
        if (!_settings.streamlabs.AutoReconnect)
            return;
        // Removing and then re-adding the handler keeps a single subscription, so a restarted
        // timer calls ConnectAsync once rather than once per close.
        if (_reconnectTimer.Enabled)
        {
            _reconnectTimer.Elapsed -= new ElapsedEventHandler(OnReconnectTimerElapsed);
            _reconnectTimer.Stop();
        }
        _reconnectTimer.Elapsed += new ElapsedEventHandler(OnReconnectTimerElapsed);
        _reconnectTimer.Start();
    }

    private async void OnReconnectTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        if (_manualDisconnect)
            return;
        Log.Debug("Reconnecting...");
        _reconnectTimer.Elapsed -= new ElapsedEventHandler(OnReconnectTimerElapsed);
        // Doubling before connecting lengthens the wait after each failed attempt: the first close
        // waits 2 s, the next 4 s, then 8 s, until a message resets it.
        _reconnectTimer.Interval *= 2.0;
        await ConnectAsync();
    }

    public void Release()
    {
    }

    public void StopReconnectTimer()
    {
        if (!_reconnectTimer.Enabled)
            return;
        _reconnectTimer.Stop();
    }

    public async Task ConnectAsync()
    {
        // Without a stored, non-empty token it only emits a log entry and leaves the socket
        // untouched.
        if (!_tokenStore.TryGetToken(KnownGuids.ThirdId, out ChatMessage token) || string.IsNullOrEmpty(token.GetText()))
        {
            RaiseLog(Module.q<string>(-242167885), Module.p<string>(-1261127630));
            return;
        }
        // Clearing the manual flag re-enables auto-reconnect for any close that follows this
        // connect.
        _manualDisconnect = false;
        Disconnected?.Invoke(this, EventArgs.Empty);
        _socket.SetToken(token.GetText());
        await _socket.ConnectAsync();
    }

    public void Disconnect(bool manual = false)
    {
        // Passing manual as true makes later closes skip reconnection; the default false leaves
        // auto-reconnect active.
        _manualDisconnect = manual;
        if (_reconnectTimer.Enabled)
        {
            _reconnectTimer.Elapsed -= new ElapsedEventHandler(OnReconnectTimerElapsed);
            _reconnectTimer.Stop();
        }
        // Close is skipped when the socket is not connected, so a repeated call only updates the
        // flag and the timer.
        if (!_socket.IsConnected())
            return;
        _socket.Close();
    }

    public void Send(string text) => _socket.Send(text);

    /// <summary>
    /// Raises LogEmitted with a source and text pair; with no subscribers the entry is dropped.
    /// </summary>
    private void RaiseLog(string source, string text)
    {
        EventHandler<Tuple<string, string>>? message = LogEmitted;
        if (message == null)
            return;
        message(this, new Tuple<string, string>(source, text));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnDonation(object? sender, DonationEventArgs e)
    {
        // The event is logged before any filtering, so it appears even when speech is turned off.
        RaiseLog(Module.p<string>(-845208969), e.GetName() + Module.r<string>(-678365769) + e.GetUser() + Module.s<string>(1950580512) + e.GetNote() + Module.q<string>(1625983706));
        // A minimum of zero or less disables the amount check; with a minimum of 5, a donation of
        // 3 is dropped and one of 5 is spoken.
        if (!_settings.Enabled || !_settings.events.Speak || (!_settings.events.Donations || _settings.events.DonationMinAmount > 0 && (Decimal)_settings.events.DonationMinAmount > e.GetAmount()))
            return;
        DonationRecord<string, Decimal, string, string, string> userEvent = new DonationRecord<string, Decimal, string, string, string>(e.GetName(), e.GetAmount(), e.GetUser(), e.GetNote(), e.GetCurrency());
        string message = TemplateFormatter.Format(_settings.events.GetTemplate(Speaker.bot.Enums.EventString.Donation), new object[1]
        {
            (object) userEvent
        });
        // The event voice is looked up with the default voice in the candidate list; if no device
        // model or preset results, the donation stays silent.
        DeviceModel voice = _voices.FindVoice(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });
        if (voice == null)
            return;
        VoicePreset preset = voice.GetVoicePreset();
        if (preset == null)
            return;
        // The output device is chosen between the voice's own audio device and the global
        // text-to-speech device.
        Guid? deviceId = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, _settings.textToSpeech.DeviceGuid);
        SpeechReport data = new SpeechReport()
        {
            Message = e.GetName(),
            Target = preset,
            Label = message,
            EventData = e
        };
        // Only SpeechException is caught and reported through both Serilog and LogEmitted; any
        // other exception leaves the handler.
        try
        {
            _speech.SpeakText(message, preset, deviceId, data);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + Module.s<string>(852951354) + e.GetName());
            RaiseLog(Module.r<string>(-1027989455), preset.Name + Module.q<string>(-142623706) + e.GetName());
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnMerchandise(object? sender, MerchandiseEventArgs e)
    {
        RaiseLog(Module.q<string>(-242167885), e.GetName() + Module.r<string>(-86117090) + e.GetUser() + Module.q<string>(1625983706));
        // Unlike donations, merchandise has no amount threshold; these three switches alone decide
        // whether it is spoken.
        if (!_settings.Enabled || !_settings.events.Speak || !_settings.events.Merchandise)
            return;
        MerchandiseRecord<string, string, string> data = new MerchandiseRecord<string, string, string>(e.GetName(), e.GetUser(), e.GetItem());
        string message = TemplateFormatter.Format(_settings.events.GetTemplate(Speaker.bot.Enums.EventString.Merchandise), new object[1]
        {
            (object) data
        });
        // Uses the same voice lookup and silent early returns as the donation path.
        DeviceModel voice = _voices.FindVoice(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });
        if (voice == null)
            return;
        VoicePreset preset = voice.GetVoicePreset();
        if (preset == null)
            return;
        Guid? deviceId = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, _settings.textToSpeech.DeviceGuid);
        SpeechReport data1 = new SpeechReport()
        {
            Message = e.GetName(),
            Target = preset,
            Label = message,
            EventData = e
        };
        try
        {
            _speech.SpeakText(message, preset, deviceId, data1);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + Module.r<string>(1756951855) + e.GetName());
            RaiseLog(Module.q<string>(-1498402075), preset.Name + Module.t<string>(-1385311791) + e.GetName());
        }
    }
}

/*
 * Connects a socket client using a stored OAuth access token, relays its connection state as
 * events, and turns donation and merchandise notifications into spoken announcements through the
 * speech service. The constructor wires socket events to private handlers, and ConnectAsync builds
 * the query path from the token and opens the socket. When the socket closes unexpectedly and
 * auto-reconnect is on, a one-shot timer calls ConnectAsync again with a doubling delay capped at
 * two minutes. A status change from the socket resets that delay to two seconds. Disconnect(true)
 * sets a stop flag that suppresses reconnection until the next ConnectAsync clears it.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Speaker.bot.Enums;
using Speaker.bot.Models;

public class EventBridge
{
    private readonly TtsSettings _settings;

    private readonly TokenStore2 _tokenStore;

    private readonly ViewerRegistry _viewerCache;

    private readonly SpeakerPersistence _speakerStore;

    private readonly SpeechService _speechService;

    private readonly SocketIoClient _socketClient;

    /// <summary>
    /// Set only by Disconnect and cleared by ConnectAsync; it is checked both in the close handler
    /// and when the timer fires, so a stop requested while a retry is pending still wins.
    /// </summary>
    private bool _stopRequested;

    /// <summary>
    /// One-shot timer (AutoReset is false) whose Elapsed handler is attached only while a retry is
    /// scheduled, and detached before any reattach so one tick never runs it twice.
    /// </summary>
    private readonly Timer _reconnectTimer;

    public event EventHandler Connected;

    public event EventHandler Connecting;

    public event EventHandler ErrorOccurred;

    public event EventHandler Closed;

    /// <summary>
    /// Carries a (title, message) pair and is raised only through AddLogEntry.
    /// </summary>
    public event EventHandler<Tuple<string, string>> LogEntryAdded;

    public bool IsConnected
    {
        get
        {
            var socketClient = this._socketClient;
            if (socketClient == null) {
                return false;
            }
            return socketClient.IsConnected;
        }
    }

    public EventBridge(TtsSettings settings, TokenStore2 tokenStore, ViewerRegistry viewerCache, SpeakerPersistence speakerStore, SpeechService speechService)
    {
        this._settings = settings;
        this._tokenStore = tokenStore;
        this._viewerCache = viewerCache;
        this._speakerStore = speakerStore;
        this._speechService = speechService;
        this._socketClient = new SocketIoClient();
        this._socketClient.StatusChanged += this.OnSocketConnected;
        this._socketClient.Disconnected += this.OnSocketClosed;
        this._socketClient.DonationReceived += this.OnDonation;
        this._socketClient.MerchReceived += this.OnMerchandise;
        this._reconnectTimer = new Timer();
        // Initial retry delay of 2000 ms, which OnReconnectTimerElapsed doubles on each attempt.
        this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        this._reconnectTimer.AutoReset = false;
    }

    private void OnSocketConnected(object sender, string message)
    {
        // Detaching the handler and resetting the interval makes a later close start its backoff
        // again from two seconds.
        this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
        this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        Connected?.Invoke(this, EventArgs.Empty);
    }

    private void OnSocketClosed(object sender, WebSocketCloseStatus status)
    {
        Closed?.Invoke(this, EventArgs.Empty);
        if (this._stopRequested)
        {
            return;
        }
        if (!this._settings.streamlabs.AutoReconnect)
        {
            return;
        }
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
            this._reconnectTimer.Stop();
        }
        this._reconnectTimer.Elapsed += this.OnReconnectTimerElapsed;
        this._reconnectTimer.Start();
    }

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        if (this._stopRequested)
        {
            return;
        }
        Log.Debug(Module.t<string>(1963059567));
        // The handler is removed before connecting, so each close event schedules at most one
        // further attempt.
        this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
        // Waits between attempts run 2, 4, 8, 16, 32 and 64 seconds; the next doubling to 128 s is
        // clamped to 120 s. The new interval only matters if another close restarts the timer.
        this._reconnectTimer.Interval = this._reconnectTimer.Interval * 2.0;
        if (this._reconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
        {
            this._reconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
        }
        await this.ConnectAsync();
    }

    /// <summary>
    /// Halts a pending retry without setting the stop flag or touching the socket.
    /// </summary>
    public void StopReconnect()
    {
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Stop();
        }
    }

    public async Task<bool> ConnectAsync()
    {
        OAuthTokens token;
        // A missing token or an empty access token is reported through a log entry, a Serilog
        // error and ErrorOccurred, and the method returns false without raising Connecting or
        // clearing the stop flag.
        if (!this._tokenStore.TryGetToken(KnownGuids.ThirdId, out token) || string.IsNullOrEmpty(token.AccessToken))
        {
            this.AddLogEntry(Module.p<string>(-166217196), Module.q<string>(-645543790));
            Log.Error(Module.q<string>(-226193801));
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
            return false;
        }
        // Clearing the flag turns auto-reconnect back on after an earlier Disconnect(true).
        this._stopRequested = false;
        Connecting?.Invoke(this, EventArgs.Empty);
        // The token is URI-escaped so characters such as & or = cannot break the query string;
        // EIO=3 and transport=websocket ask for Engine.IO protocol version 3 over a websocket.
        this._socketClient.SetPath("?token=" + Uri.EscapeDataString(token.AccessToken) + "&EIO=3&transport=websocket");
        // With ConfigureAwait(false), ErrorOccurred may be raised on a thread-pool thread rather
        // than the caller's context.
        if (!await this._socketClient.TryConnectAsync().ConfigureAwait(false))
        {
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both forms drop the socket and any pending retry, but only stop=true keeps a later close
    /// notification from scheduling a new retry.
    /// </summary>
    public void Disconnect(bool stop = false)
    {
        this._stopRequested = stop;
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
            this._reconnectTimer.Stop();
        }
        if (this._socketClient.IsConnected)
        {
            this._socketClient.Disconnect();
        }
    }

    public void Send(string message)
    {
        // The send task is discarded, so the caller does not learn whether the send failed.
        _ = this._socketClient.SendTextAsync(message);
    }

    private void AddLogEntry(string title, string message)
    {
        LogEntryAdded?.Invoke(this, new Tuple<string, string>(title, message));
    }

    private void OnDonation(object sender, DonationEventArgs donation)
    {
        // The donation is logged before any filtering, so it shows up even when speech is turned
        // off.
        this.AddLogEntry(Module.s<string>(1031549178), string.Concat(new string[]
        {
            donation.From, Module.q<string>(1012182059), donation.FormattedAmount, Module.q<string>(377509774), donation.Currency, Module.s<string>(-2047450565)
        }));
        if (!this._settings.Enabled || !this._settings.events.Speak)
        {
            return;
        }
        if (!this._settings.events.Donations)
        {
            return;
        }
        // A minimum of zero or less turns the threshold off; with a minimum of 5, a 4.99 donation
        // is skipped and a 5.00 one is spoken.
        if (this._settings.events.DonationMinAmount > 0 && (decimal)this._settings.events.DonationMinAmount > donation.Amount)
        {
            return;
        }
        // These property names are the fields handed to TemplateFormatter together with the
        // donation event string.
        var payload = new { user = donation.From, amount = donation.Amount, formatted_amount = donation.FormattedAmount, currency = donation.Currency, message = donation.Message };
        string text = TemplateFormatter.Format(this._settings.events.GetEventString(EventString.Donation), new object[] { payload });
        // The speaker is looked up from the events voice with DefaultVoice as a further id; if no
        // speaker or no voice is found, the event is skipped silently.
        DeviceModel speaker = this._speakerStore.FindSpeakerInIds(this._settings.events.Voice, new Guid?[] { this._settings.DefaultVoice });
        if (speaker == null)
        {
            return;
        }
        VoicePreset voice = speaker.GetRandomVoice();
        if (voice == null)
        {
            return;
        }
        // The output device is picked by CoalesceGuid from the speaker's own device and the global
        // text-to-speech device.
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(speaker.AudioDevice, this._settings.textToSpeech.DeviceGuid);
        EventReport item = new EventReport()
        {
            Message = donation.From,
            Target = voice,
            Label = text,
            EventData = donation
        };
        // A SuffixedException from SpeakText is caught and logged with the voice name and sender,
        // so a failed announcement does not escape the socket event handler.
        try
        {
            this._speechService.SpeakText(text, voice, deviceId, item);
        }
        catch (SuffixedException)
        {
            Log.Debug(voice.Name + Module.t<string>(-231367607) + donation.From);
            this.AddLogEntry(Module.s<string>(1697122126), voice.Name + Module.q<string>(-1844571436) + donation.From);
        }
    }

    /// <summary>
    /// Follows the same steps as OnDonation but has no amount threshold.
    /// </summary>
    private void OnMerchandise(object sender, MerchEventArgs merchandise)
    {
        this.AddLogEntry(Module.r<string>(1899709648), merchandise.From + Module.t<string>(1515706751) + merchandise.Product + Module.s<string>(-2047450565));
        if (!this._settings.Enabled || !this._settings.events.Speak)
        {
            return;
        }
        if (!this._settings.events.Merchandise)
        {
            return;
        }
        // amount is fixed at 1 and type repeats Product, so a template that uses those fields
        // still has values.
        var payload = new { user = merchandise.From, product = merchandise.Product, message = merchandise.Message, amount = 1, type = merchandise.Product };
        string text = TemplateFormatter.Format(this._settings.events.GetEventString(EventString.Merchandise), new object[] { payload });
        DeviceModel speaker = this._speakerStore.FindSpeakerInIds(this._settings.events.Voice, new Guid?[] { this._settings.DefaultVoice });
        if (speaker == null)
        {
            return;
        }
        VoicePreset voice = speaker.GetRandomVoice();
        if (voice == null)
        {
            return;
        }
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(speaker.AudioDevice, this._settings.textToSpeech.DeviceGuid);
        EventReport item = new EventReport()
        {
            Message = merchandise.From,
            Target = voice,
            Label = text,
            EventData = merchandise
        };
        try
        {
            this._speechService.SpeakText(text, voice, deviceId, item);
        }
        catch (SuffixedException)
        {
            // Handles a SuffixedException the same way the donation handler does.
            Log.Debug(voice.Name + Module.t<string>(-928171904) + merchandise.From);
            this.AddLogEntry(Module.p<string>(-80072248), voice.Name + Module.r<string>(-1134194430) + merchandise.From);
        }
    }
}

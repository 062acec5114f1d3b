/*
 * Listens on a websocket client for donation and merchandise events, logs each one through
 * MessageReceived and, when the settings allow, fills in a message template and sends it to the
 * speech service with a voice from the selected profile. Connection changes are passed on as
 * events. An unexpected disconnect can arm a one-shot timer that calls ReconnectAsync, with the
 * delay doubling on each retry. The _isOwnReconnect flag is set by Connect and cleared by
 * ReconnectAsync, and it decides whether a disconnect starts that retry timer. ReconnectAsync only
 * connects when a stored token exists.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Speaker.bot.Enums;

public class DonationAlertListener : IRefreshable
{
    private readonly AppSettings _settings;
    private readonly TokenStore _tokenStore;
    private readonly ViewerStore _viewerStore;
    private readonly ProfileStore _profileStore;
    private readonly SpeechService _speechService;
    private readonly WebSocketClient WebSocketClient;
    private readonly System.Timers.Timer PingTimer;
    /// <summary>
    /// True while a disconnect was requested through Connect(true). Both the disconnect handler and
    /// the timer callback skip reconnecting while it is set.
    /// </summary>
    private bool _isOwnReconnect;

    public event EventHandler Connected;
    public event EventHandler Disconnected;
    public event EventHandler ConnectionClosed;
    public bool IsConnected => WebSocketClient?.IsConnected ?? false;
    public event EventHandler<Tuple<string, string>> MessageReceived;

    public DonationAlertListener(AppSettings settings, TokenStore tokenStore, ViewerStore viewerStore, ProfileStore profileStore, SpeechService speechService)
    {
        _settings = settings;
        _tokenStore = tokenStore;
        _viewerStore = viewerStore;
        _profileStore = profileStore;
        _speechService = speechService;

        WebSocketClient = new WebSocketClient();
        // On connect the retry handler is detached and the delay is reset to two seconds, so the
        // next outage starts backing off from the beginning again.
        WebSocketClient.OnConnected += (s, e) =>
        {
            PingTimer.Elapsed -= PingTimerElapsed;
            PingTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;

            Connected?.Invoke(this, EventArgs.Empty);
        };
        WebSocketClient.OnDisconnected += (s, e) =>
        {
            ConnectionClosed?.Invoke(this, EventArgs.Empty);

            // ConnectionClosed fires for every disconnect, but a requested one stops here.
            if (_isOwnReconnect)
                return;

            if (_settings.streamlabs.AutoReconnect)
            {
                // Stopping and detaching first means the handler is attached only once. A second
                // += on an already attached handler would make it run twice per tick.
                if (PingTimer.Enabled)
                {
                    PingTimer.Elapsed -= PingTimerElapsed;
                    PingTimer.Stop();
                }

                PingTimer.Elapsed += PingTimerElapsed;
                PingTimer.Start();
            }
        };
        WebSocketClient.OnDonation += WebSocketClient_OnWatchDonation;
        WebSocketClient.OnMerchandise += WebSocketClient_OnWatchMerchandise;
        PingTimer = new System.Timers.Timer();
        PingTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        // With AutoReset off, the timer fires once per Start, so each further retry has to be
        // armed by a later disconnect.
        PingTimer.AutoReset = false;
    }

    private async void PingTimerElapsed(object sender, ElapsedEventArgs e)
    {
        if (_isOwnReconnect)
            return;

        Serilog.Log.Debug("Trying to reconnect websocket");
        // Doubling gives delays of 2, 4, 8 seconds and so on across retries, until a successful
        // connect resets the interval.
        PingTimer.Elapsed -= PingTimerElapsed;
        PingTimer.Interval = PingTimer.Interval * 2;
        await ReconnectAsync();
    }

    public void Refresh()
    {
    }

    public void StopReconnectTimer()
    {
        if (PingTimer.Enabled)
            PingTimer.Stop();
    }

    public async Task ReconnectAsync()
    {
        // Without a stored, non-empty token nothing connects, and the failure is only reported
        // through MessageReceived.
        if (_tokenStore.TryLoad(WellKnownIds.ServiceId, out ChannelInfo2 channel) && !string.IsNullOrEmpty(channel.Token))
        {
            // Clearing the flag lets later unexpected disconnects trigger automatic retries again.
            _isOwnReconnect = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
            WebSocketClient.SetToken(channel.Token);
            await WebSocketClient.ConnectAsync();
        }
        else
        {
            EmitLog("Reconnect", "No token available");
        }
    }

    /// <summary>
    /// Only tears the connection down. It records whether the coming disconnect was requested,
    /// stops any pending retry and closes the socket if it is open. Passing true suppresses the
    /// automatic reconnect.
    /// </summary>
    public void Connect(bool b = false)
    {
        _isOwnReconnect = b;

        if (PingTimer.Enabled)
        {
            PingTimer.Elapsed -= PingTimerElapsed;
            PingTimer.Stop();
        }

        if (WebSocketClient.IsConnected)
            WebSocketClient.Disconnect();
    }

    public void SendMessage(string s)
    {
        WebSocketClient.SendMessage(s);
    }

    void EmitLog(string title, string message)
    {
        MessageReceived?.Invoke(this, new Tuple<string, string>(title, message));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void WebSocketClient_OnWatchDonation(object sender, DonationEventArgs e)
    {
        // Every donation is logged before any setting is checked, so the log shows events even
        // when speech is turned off.
        EmitLog("Donation", $"{e.User}: {e.Message} ({e.Id})");

        if (!_settings.Enabled)
        {
            return;
        }

        if (!_settings.events.Speak)
        {
            return;
        }

        if (!_settings.events.Donations)
        {
            return;
        }

        // A minimum of zero or less disables this filter. With a minimum of 5, an amount of 4.99
        // is skipped while 5.00 is spoken.
        if (_settings.events.DonationMinAmount > 0)
        {
            if ((decimal)_settings.events.DonationMinAmount > e.Amount)
            {
                return;
            }
        }

        var payload = new DonationPayload<string, decimal, string, string, string>(e.User, e.Amount, e.Message, e.Id, e.Currency);
        string speakThis = TemplateFormatter.Format(_settings.events.GetMessage(EventString.Donation), new object[] { payload });
        SpeechProfile profile = _profileStore.FindProfileByIds(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });

        // If no profile is found, or the profile yields no voice, the event ends here silently
        // after being logged.
        if (profile == null)
        {
            return;
        }

        PlaybackSettings voice = profile.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        // The output device comes from the profile's audio device and the text-to-speech device
        // setting.
        Guid? sid = Device.CoalesceGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);

        EventContext q = new EventContext
        {
            NickName = e.User,
            Boost = voice,
            SpeakThis = speakThis,
            FullArgs = e
        };

        // Only SpeechException is caught, so a failed voice is logged instead of breaking the
        // handler. Any other exception propagates to the websocket client's event invocation.
        try
        {
            _speechService.SpeakText(speakThis, voice, sid, q);
        }
        catch (SpeechException)
        {
            Serilog.Log.Debug($"{voice.Name} failed to run: {e.User}");
            EmitLog("Donation", $"{voice.Name} failed to run: {e.User}");
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void WebSocketClient_OnWatchMerchandise(object sender, MerchandiseEventArgs e)
    {
        // Follows the same path as donations, but is gated by the merchandise switch and has no
        // amount threshold.
        EmitLog("Merchandise", $"{e.User}: {e.Item}");

        if (!_settings.Enabled)
        {
            return;
        }

        if (!_settings.events.Speak)
        {
            return;
        }

        if (!_settings.events.Merchandise)
        {
            return;
        }

        var payload = new MerchandisePayload<string, string, string>(e.User, e.Item, e.Id);
        string speakThis = TemplateFormatter.Format(_settings.events.GetMessage(EventString.Merchandise), new object[] { payload });
        SpeechProfile profile = _profileStore.FindProfileByIds(_settings.events.Voice, new Guid?[] { _settings.DefaultVoice });

        if (profile == null)
        {
            return;
        }

        PlaybackSettings voice = profile.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        Guid? sid = Device.CoalesceGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);

        EventContext q = new EventContext
        {
            NickName = e.User,
            Boost = voice,
            SpeakThis = speakThis,
            FullArgs = e
        };

        // Failures are reported under the Merchandise title so the log separates them from
        // donation failures.
        try
        {
            _speechService.SpeakText(speakThis, voice, sid, q);
        }
        catch (SpeechException)
        {
            Serilog.Log.Debug($"{voice.Name} failed to run: {e.User}");
            EmitLog("Merchandise", $"{voice.Name} failed to run: {e.User}");
        }
    }
}

/*
 * Builds a SpeechEventHandler that connects a chat socket, a page loader and an event stream to
 * its own handlers, and keeps a token refresh timer in step with each new token. The constructor
 * stores the injected services and fills the outbox. It starts a one-second heartbeat timer,
 * builds the auth request from the default connection settings and subscribes to every event the
 * three connection objects expose. One ViewerRepository, built from the default URL, is shared by
 * the socket and the stream. OnActivity runs on each TokenRefreshed: it hands the token on, writes
 * it onto that repository and rearms the one-shot refresh timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;

public partial class SpeechEventHandler
{
    /// <summary>
    /// Both accessors change the delegate without a lock. They combine or remove against a
    /// snapshot, publish the result with CompareExchange, and loop if another thread changed the
    /// field in between, so concurrent subscribers are not lost.
    /// </summary>
    public event EventHandler<Choice> StatusChanged
    {
        add
        {
            EventHandler<Choice> eventHandler = statusChangedHandler;
            EventHandler<Choice> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<Choice> value2 = (EventHandler<Choice>) Delegate.Combine(eventHandler2, value);
                // CompareExchange returns the value it found. When that differs from the snapshot,
                // the store did not happen, and the loop retries with the newer delegate.
                eventHandler = Interlocked.CompareExchange(ref statusChangedHandler, value2, eventHandler2);
            } while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<Choice> eventHandler = statusChangedHandler;
            EventHandler<Choice> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                // Removing a handler that was never added leaves the list unchanged, and removing
                // the last one leaves the field null.
                EventHandler<Choice> value2 = (EventHandler<Choice>) Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref statusChangedHandler, value2, eventHandler2);
            } while (eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Uses the same compare-and-swap loop as StatusChanged, on logMessageHandler.
    /// </summary>
    public event EventHandler<Tuple<string, string>> LogMessage
    {
        add
        {
            EventHandler<Tuple<string, string>> eventHandler = logMessageHandler;
            EventHandler<Tuple<string, string>> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<Tuple<string, string>> value2 =
                    (EventHandler<Tuple<string, string>>) Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref logMessageHandler, value2, eventHandler2);
            } while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<Tuple<string, string>> eventHandler = logMessageHandler;
            EventHandler<Tuple<string, string>> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<Tuple<string, string>> value2 =
                    (EventHandler<Tuple<string, string>>) Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref logMessageHandler, value2, eventHandler2);
            } while (eventHandler != eventHandler2);
        }
    }

    private string AuthToken
    {
        // A null accessToken yields the prefix alone, because Concat treats a null part as empty.
        get { return string.Concat(Module.r<string>(1040138750), Convert.ToString(accessToken)); }
    }

    private readonly ConcurrentDictionary<string, CachedResponse> cachedResponses =
        new ConcurrentDictionary<string, CachedResponse>();

    private readonly ConcurrentDictionary<string, CachedPage> pendingRequests =
        new ConcurrentDictionary<string, CachedPage>();

    private readonly List<QueuedMessage> outbox = new List<QueuedMessage>();

    private readonly SpeechEventHandler.ConnectionDefaults defaultSettings =
        new SpeechEventHandler.ConnectionDefaults
        {
            Url = Module.t<string>(434141006),
            Origin = Module.s<string>(1662502143)
        };

    /// <summary>
    /// Holds fourteen header names, kept in this order.
    /// </summary>
    private readonly List<string> headerNames = new List<string>
    {
        Module.q<string>(-203422823),
        Module.s<string>(17843444),
        Module.p<string>(627553547),
        Module.s<string>(-659913817),
        Module.q<string>(117738403),
        Module.t<string>(187431498),
        Module.q<string>(-1919989221),
        Module.t<string>(-1382909978),
        Module.s<string>(1912233059),
        Module.s<string>(-2024148976),
        Module.p<string>(235205701),
        Module.q<string>(1116928108),
        Module.t<string>(-1455628577),
        Module.s<string>(135418426)
    };

    private readonly ConcurrentDictionary<string, DateTime> cooldowns = new ConcurrentDictionary<string, DateTime>();

    /// <summary>
    /// Once started in the constructor, it raises Elapsed every second, because AutoReset keeps its
    /// default of true.
    /// </summary>
    private readonly System.Timers.Timer heartbeatTimer = new System.Timers.Timer();

    private readonly HashSet<string> seenIds = new HashSet<string>();

    private readonly ConcurrentDictionary<string, Viewer> subscriptions = new ConcurrentDictionary<string, Viewer>();

    private readonly object syncLock = new object();

    private readonly Dictionary<string, DateTime> expiryTimes = new Dictionary<string, DateTime>();

    private string lastSpeakerId = string.Empty;

    public SpeechEventHandler(
        BotSettings2 botSettings,
        VoiceStore voiceStore,
        ViewerCache viewerCache,
        ChannelDatabase channelDatabase,
        PresetStore presetStore,
        SpeechService speechService)
    {
        settings = botSettings;
        controller = voiceStore;
        endpoint = viewerCache;
        retryPolicy = channelDatabase;
        connectionState = presetStore;
        _2G0HHsBEB4YQIw3JVAnaoUiM6OM = speechService;

        envelope = new Envelope();
        frame = new FrameMessage();
        payload = new ChannelClient();
        header = new Header();
        outbox.Add(envelope);
        outbox.Add(frame);
        outbox.Add(payload);
        outbox.Add(header);

        // Every refreshed token goes through OnActivity, which also arms the refresh timer created
        // just below; the constructor only creates that timer and never starts it.
        TokenRefreshed += OnActivity;

        _wEXSPpTI0dULDaUbzT7IGOR8cOI = new System.Timers.Timer();
        // This timer fires once. After firing, it stays stopped until OnActivity sets a new
        // interval and starts it again.
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.AutoReset = false;
        heartbeatTimer.Elapsed += OnHeartbeatTimerElapsed;
        heartbeatTimer.Interval = 1000d;
        heartbeatTimer.Start();

        // The ping, secondary and keep-alive timers each fire once, 2000 ms after being started.
        // None of them is started here.
        pingTimer = new System.Timers.Timer();
        pingTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        pingTimer.AutoReset = false;

        secondaryTimer = new System.Timers.Timer();
        secondaryTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        secondaryTimer.AutoReset = false;

        keepAliveTimer = new System.Timers.Timer();
        keepAliveTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        keepAliveTimer.AutoReset = false;

        AuthRequestBody body = new AuthRequestBody();
        body.ClientName = Module.s<string>(-1369028503);
        body.ClientVersion = Module.r<string>(220023883);
        body.Platform = Module.q<string>(877741953);
        // The auth body and the server repository take the same default URL and origin settings.
        body.Url = defaultSettings.Url;
        body.Origin = defaultSettings.Origin;
        body.Device = Module.q<string>(2116117813);
        body.OsName = Module.p<string>(-1120177767);
        body.OsVersion = Module.t<string>(1820364342);
        body.Locale = Module.r<string>(539524010);
        body.Build = Module.q<string>(1418233455);
        request = new AuthApiClient(body);

        // This single instance is handed to both the chat socket and the event stream, and
        // OnActivity later sets its AccessToken.
        serverUri = new ViewerRepository(defaultSettings.Url);
        logger = new ChatSocket(Module.s<string>(1397324356), serverUri);
        logger.Disconnected += OnDisconnectedAsync;
        logger.Closed += OnSocketClosedAsync;
        logger.MessageReceived += OnMessageReceived;
        logger.WhisperReceived += OnWhisperReceived;
        logger.BatchReceived += OnBatchReceived;
        logger.BatchUpdated += OnBatchUpdated;
        logger.AlertReceived += OnAlert;
        logger.RawMessageReceived += OnRawMessage;
        logger.DataReceived += OnDataReceived;
        logger.BufferReceived += OnBufferReceived;
        logger.MessageDeleted += OnMessageDeleted;

        channel = new IPageLoader();
        channel.Heartbeat += RaiseHeartbeat;
        channel.TimedOut += RaiseTimeoutWarning;
        channel.FlushRequested += FlushBuffer;
        channel.GoalUpdated += OnGoal;
        channel.ProgressChanged += OnProgress;
        channel.Announcement += OnAnnouncement;
        channel.BanRequested += OnBan;
        channel.ExpiryChanged += OnExpiry;

        eventStream = new EventStream(serverUri);
        eventStream.Ready += OnReady;
        eventStream.Closed += OnClosed;
        eventStream.Closing += OnClosing;
        eventStream.CheerReceived += OnCheer;
        eventStream.NoticeReceived += OnNotice;
        eventStream.ErrorReceived += OnError;
        eventStream.Connected += OnConnected;
        eventStream.Disconnected += OnStreamDisconnected;
        eventStream.Draining += OnDrain;
        eventStream.Resumed += OnResume;
        eventStream.AudioReceived += OnAudio;
        eventStream.AuthRequired += OnAuth;
    }

    /// <summary>
    /// Runs on each TokenRefreshed. It records the time, passes the token to controller.SaveVoice
    /// under KnownGuids.TokenKey, copies the access token onto serverUri and reschedules the next
    /// refresh.
    /// </summary>
    private void OnActivity(object sender, Channel2 e)
    {
        lastActivity = DateTime.Now;
        controller.SaveVoice(KnownGuids.TokenKey, e);
        serverUri.AccessToken = e.AccessToken;
        // Detaching first keeps a single subscription even though this method runs on every
        // refresh. Without it, the handler would be added again each time and fire once per
        // earlier refresh.
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.Elapsed -= OnTokenRefreshTimerElapsed;
        // Stopping before setting Interval makes the new countdown start from now, not from the
        // previous start.
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.Stop();
        // ExpiresIn is read as seconds, and the refresh is scheduled ten minutes early, in
        // milliseconds. For example, ExpiresIn 3600 gives (3600 - 600) * 1000 = 3,000,000 ms,
        // which is 50 minutes.
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.Interval = (e.ExpiresIn - TimeSpan.FromMinutes(10d).TotalSeconds) * 1000d;
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.Elapsed += OnTokenRefreshTimerElapsed;
        _wEXSPpTI0dULDaUbzT7IGOR8cOI.Start();
    }
}

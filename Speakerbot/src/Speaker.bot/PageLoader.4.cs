using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

public partial class PageLoader
{
    public event EventHandler<Character> CharacterReceived;
    public event EventHandler<Tuple<string, string>> StringPairChanged;
    public event EventHandler<ChannelInfo2> PageLoaded;

    // --- Private readonly fields ---
    private readonly AppSettings settings;
    private readonly TokenStore tokenStore;
    private readonly ViewerStore keyLogger;
    private readonly ResourceHandle resourceHandle;
    private readonly ProfileStore voiceResolver;
    private readonly SpeechService messageStore;
    private readonly ChatSender socketWriter;
    private readonly PageClient pageClient;
    private readonly _Wq69ACiCJKiYvaCh2nApextdYij eventClient;
    private readonly ChatClient chatClient;

    private readonly System.Timers.Timer tokenRefreshTimer;
    private readonly UdpMessageReceiver messageReceiver;
    private readonly ApiClient apiClient;

    private static DateTime lastActivity;

    private readonly System.Timers.Timer heartbeatTimer;
    private readonly System.Timers.Timer reconnectTimer;
    private readonly System.Timers.Timer pendingTimer;

    private string PageUrl { get { return Module.q<string>(1870904233) + _topleveldomain(Page); } }

    private readonly HashSet<string> subscribedIds = new HashSet<string>();

    private readonly _GIsx3j98sOz1s4uBADkejAtLLfH clientCredentials = new _GIsx3j98sOz1s4uBADkejAtLLfH
    {
        _PU860IEKLaDPazfsmpJ6rftWxtD = Module.t<string>(222815942)
        ,_hM2kb2EGUsOPOwyeMBqeTHgpcSR = Module.s<string>(-2025646548)
    };

    private readonly List<string> scopes = new List<string>
    {
        Module.r<string>(-893988994)
        ,Module.t<string>(1845646448)
        ,Module.p<string>(-1637941539)
        ,Module.p<string>(709294539)
        ,Module.s<string>(1452801833)
        ,Module.q<string>(1040496875)
        ,Module.p<string>(1533200800)
        ,Module.r<string>(1026131732)
        ,Module.q<string>(516360976)
        ,Module.q<string>(-191526323)
        ,Module.r<string>(1196879047)
        ,Module.r<string>(1418235037)
        ,Module.r<string>(-1805993901)
        ,Module.q<string>(-143882821)
    };

    private readonly ConcurrentDictionary<string, DateTime> expiryTimes = new ConcurrentDictionary<string, DateTime>();
    private readonly System.Timers.Timer expiryTimer = new System.Timers.Timer();
    private readonly HashSet<string> handledIds = new HashSet<string>();
    private readonly ConcurrentDictionary<string, ChatUser> chatUsers = new ConcurrentDictionary<string, ChatUser>();
    private readonly object syncRoot = new object();
    private readonly Dictionary<string, DateTime> lastSpokenTimes = new Dictionary<string, DateTime>();
    private string lastUserId = string.Empty;

    public PageLoader(AppSettings settings, TokenStore tokenStore, ViewerStore viewerStore, ResourceHandle resourceHandle, ProfileStore profileStore, SpeechService speechService, UdpMessageReceiver messageReceiver)
    {
        this.settings = settings; this.tokenStore = tokenStore;
        keyLogger = viewerStore; this.resourceHandle = resourceHandle;
        voiceResolver = profileStore; messageStore = speechService; this.messageReceiver = messageReceiver;
        PageLoaded += OnTokenRefreshed;
        var builder = new HandshakeBuilder();
        builder.WithName(Module.t<string>(864604351));
        builder.WithRedirectUri(Module.r<string>(-1720848096));
        builder.WithClientId(clientCredentials._PU860IEKLaDPazfsmpJ6rftWxtD);
        builder.WithClientSecret(clientCredentials._hM2kb2EGUsOPOwyeMBqeTHgpcSR);
        builder.WithAuthorizeUrl(Module.s<string>(-2021047414));
        builder.WithTokenUrl(Module.p<string>(1085063062));
        builder.WithValidateUrl(Module.t<string>(-1709790279));
        builder.WithRevokeUrl(Module.t<string>(669120031));
        builder.WithUserAgent(Module.p<string>(909627071));
        apiClient = builder.Build();
        pageClient = new PageClient(clientCredentials._PU860IEKLaDPazfsmpJ6rftWxtD);
        socketWriter = new ChatSender(Module.t<string>(-282444093), pageClient);
        socketWriter._PEaJx7cIMhO5k1NDQxhpb1oxoAI += OnConnectedAsync;
        socketWriter._krhu6IGxCOivgVIPIrjNvgLkQb5 += OnRemoteCloseAsync;
        socketWriter._5VrzOmBf12z3LX8wdjI2c6pNJAB += _ksYDfWvY9g9YmWUHezNidqXYeGk;
        socketWriter._HYtTXeJh6ioIQD56tNgTXbAKhpMf += _0hVDtebYVTJrkl1nz5lM74Phr2B;
        socketWriter._effLIoVHsZjAENkQJUu6S4PFknQT += _Gq0b6LVjBiyJViUm3dSiV7jMcIR;
        socketWriter._AMUxmNxWmT65HGB9RtY8ttgCu81 += _krh9BfUqtXij4tjwDMyaBTJKgac;
        socketWriter._NdphfK1NQ26146p3AUhaTNHsKaD += _1BAbvvhZ0XQTKFyA47HlVWuzi2q;
        socketWriter._OA4N5GJUC4MSbMyCsLiSEx9Nc3j += _DWqqpLa5M0rzWc9a64UR27AamjG;
        socketWriter._wKf9ossLDgem1WkiZVuRqXq6jK6 += _ZAN6NGKwuaWCvE4YjpiOMs2Btlk;
        socketWriter._dwMGfatjavdVd7zPwWIkoysyFzM += _hVnqT87K6wTZFldjzRE6FjFGmB;
        socketWriter._RwG9DYS28lCVhydED00fVroWHgF += _GmsJaDSGvq2AwCnmlNQG6BuBE3AA;
        socketWriter._dJsMN1uEwbZZGJiSyRsFJyW4jmP += HandleMessageReceived;
        eventClient = new _Wq69ACiCJKiYvaCh2nApextdYij();
        eventClient._7wNUdmmSUmFgpqM6h5lM0LWr0YGH += ScheduleRetry;
        eventClient._8XLyojJSHjK8Aw9TZmcMKHMlNvyy += RaiseReconnecting;
        eventClient._z6NuZxHhjhcYXD8lPXOr1wfrAC4K += CloseSocket;
        eventClient.BitsUsed += HandleBitsAsync;
        eventClient._mhveq1siWybkRZE3LQXXcNk8DeD += ProcessGoalFinished;
        eventClient._MKsswPm5LUw8kLbaefMKqFFuSstb += _HrdZd1oACVXHS6liaz78j85qf7n;
        eventClient._reQpRwLf7izEMsp1pntzqhdhpSO += _pSK5GvS7BpW12tjbEkBIw86V0kq;
        chatClient = new ChatClient(pageClient);
        chatClient._XHQGtrUQtSt4HsIHgRq8Cy02fUE += OnIdleCheck;
        chatClient._ZpYY8UtFzwVebGsqkElNYqqR07o += OnConnectionClosed;
        chatClient._P7ceqEfU5pedibBRRNSkh4zqMF8 += OnHeartbeatAsync;
        chatClient._YLikJV785fqs9vszVtvYUf2uyXx += OnMessageAsync;
        chatClient._yISMKJx2FxxPqYnO2nq7dH7xpfwa += HandleCheerAsync;
        chatClient._SOp3bpYkVAGHRyDqd2qvliAwOyO += OnBinaryAsync;
        chatClient._tilHfVnMiH66EG2bGkePCPZjvMt += OnErrorAsync;
        chatClient._f4XHGfr07kbMpPqABWlSTldt5t1 += HandleChatMessageAsync;
        chatClient._Ye8lpPBrnCfzREgqdqK8mW8tfWv += HandleSubscriptionAsync;
        chatClient._M89qvMjqukBnuO3x6HdVSXpyPkm += HandleRaidAsync;
        chatClient._E9Z2WAuk1sROYVS05QuiJZjq0Lr += HandleFollowAsync;
        tokenRefreshTimer = new System.Timers.Timer();
        tokenRefreshTimer.AutoReset = false;
        expiryTimer.Elapsed += RemoveExpiredEntries;
        expiryTimer.Interval = 1000;
        expiryTimer.Start();
        heartbeatTimer = new System.Timers.Timer();
        heartbeatTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        heartbeatTimer.AutoReset = false;
        reconnectTimer = new System.Timers.Timer();
        reconnectTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        reconnectTimer.AutoReset = false;
        pendingTimer = new System.Timers.Timer();
        pendingTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        pendingTimer.AutoReset = false;

        messageReceiver.MessageReceived += ProcessVoiceCommand;
    }

    private void OnTokenRefreshed(object sender, ChannelInfo2 channelInfo)
    {
        lastActivity = DateTime.Now;
        tokenStore.Upsert(WellKnownIds._2nuds5GuF4cd0J84JjKmInQso7k, channelInfo);
        pageClient._9nxEtCiPOw3FziSOjWwO1PuIoRD(_bkfX5VVNWssCPo4cYfmk5Pr6NyU(channelInfo));
        tokenRefreshTimer.Elapsed -= OnCheckElapsedAsync;
        tokenRefreshTimer.Stop();
        tokenRefreshTimer.Interval = (_GsjqZV57DH4LphCzAsjs9yMU8X7B(channelInfo) - TimeSpan.FromMinutes(10).TotalSeconds) * 1000;
        tokenRefreshTimer.Elapsed += OnCheckElapsedAsync;
        tokenRefreshTimer.Start();
    }
}

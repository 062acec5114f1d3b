using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Timers;
using Speaker.bot.Models;

public partial class PageLoader
{
    public event EventHandler<Character> RewardUpdated
    {
        add
        {
            EventHandler<Character> current = rewardUpdatedHandler;
            EventHandler<Character> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<Character>)CombineDelegates(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref rewardUpdatedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        remove
        {
            EventHandler<Character> current = rewardUpdatedHandler;
            EventHandler<Character> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<Character>)RemoveDelegate(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref rewardUpdatedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }

    public event EventHandler<Tuple<string, string>> MessageLogged
    {
        add
        {
            EventHandler<Tuple<string, string>> current = messageLoggedHandler;
            EventHandler<Tuple<string, string>> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<Tuple<string, string>>)CombineDelegates(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref messageLoggedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        remove
        {
            EventHandler<Tuple<string, string>> current = messageLoggedHandler;
            EventHandler<Tuple<string, string>> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<Tuple<string, string>>)RemoveDelegate(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref messageLoggedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }

    private string AuthHeaderValue
    {
        get
        {
            return ConcatStrings(Module.t<string>(1867488158), GetUserDisplayName(_account));
        }
    }

    private readonly HashSet<string> _subscriberIds = new HashSet<string>();

    private readonly ClientDefaults _clientDefaults = new ClientDefaults
    {
        ClientId = Module.s<string>(-1920251160),
        ClientSecret = Module.s<string>(882080973)
    };

    private readonly List<string> _scopes = new List<string>
    {
        Module.s<string>(-610554190),
        Module.s<string>(634926758),
        Module.r<string>(-888388311),
        Module.p<string>(-1070862709),
        Module.t<string>(-221167168),
        Module.t<string>(-1498107724),
        Module.q<string>(-580916976),
        Module.s<string>(-1663387072),
        Module.t<string>(-2078289759),
        Module.r<string>(921519180),
        Module.p<string>(-2064676205),
        Module.q<string>(777947049),
        Module.s<string>(-1223584791),
        Module.t<string>(940277060)
    };

    private readonly ConcurrentDictionary<string, DateTime> cooldowns = new ConcurrentDictionary<string, DateTime>();
    private readonly System.Timers.Timer _cooldownTimer = CreateTimer();
    private readonly HashSet<string> followerIds = new HashSet<string>();
    private readonly ConcurrentDictionary<string, Viewer> _hypeTrainViewers = new ConcurrentDictionary<string, Viewer>();
    private readonly object syncLock = CreateObject();
    private readonly Dictionary<string, DateTime> lastSpokeByViewer = new Dictionary<string, DateTime>();
    private string lastNamedViewerId = string.Empty;

    public PageLoader(
        TtsSettings settings,
        TokenStore2 tokenStore,
        ViewerRegistry viewerRepository,
        RewardRedemptionStore redemptionStore,
        SpeakerPersistence speakers,
        SpeechService speechService,
        UdpDiscoveryListener remoteControl)
    {
        this.settings = settings;
        this.tokenStore = tokenStore;
        _viewerRepository = viewerRepository;
        this.redemptionStore = redemptionStore;
        this.speakers = speakers;
        this.speechService = speechService;
        _remoteControl = remoteControl;
        _clientDefaults.ClientId = settings.twitch.ClientId;
        _clientDefaults.ClientSecret = settings.twitch.ClientSecret;

        TokenReceived += new EventHandler<OAuthTokens>(OnTokenReceived);
        ConnectOptions builder = CreateSignInOptions();
        SetName(builder, Module.s<string>(-1159368769));
        SetRedirectUri(builder, settings.twitch.RedirectUri);
        SetListenerPrefix(builder, settings.twitch.RedirectUri);
        SetClientId(builder, _clientDefaults.ClientId);
        SetClientSecret(builder, _clientDefaults.ClientSecret);
        SetAuthorizeUrl(builder, settings.twitch.AuthUrl + Module.s<string>(-472412273));
        SetTokenUrl(builder, settings.twitch.AuthUrl + Module.r<string>(877303908));
        SetValidateUrl(builder, settings.twitch.AuthUrl + Module.q<string>(1174571859));
        SetRevokeUrl(builder, settings.twitch.AuthUrl + Module.p<string>(901133621));
        SetUserAgent(builder, Module.s<string>(-1525245155));
        authClient = CreateAuthClient(builder);

        _api = CreateApiClient(_clientDefaults.ClientId);

        clientSocket = CreateChatClient(Module.p<string>(-902337663), _api);
        SubscribeConnected(clientSocket, new EventHandler(OnChatConnectedAsync));
        SubscribeCloseStatus(clientSocket, new EventHandler<WebSocketCloseStatus>(OnChatClosed));
        SubscribeChatMessage(clientSocket, new EventHandler<RaidRequest>(OnChatMessageReceived));
        SubscribeWhisper(clientSocket, new EventHandler<ChatNoticeArgs>(OnWhisperReceived));
        SubscribeViewersJoined(clientSocket, new EventHandler<List<ChatterEntry>>(OnViewersJoined));
        SubscribeViewersLeft(clientSocket, new EventHandler<List<ChatterEntry>>(OnViewersLeft));
        SubscribeSubscription(clientSocket, new EventHandler<ClientConnectedEventArgs>(OnSubscriptionReceived));
        SubscribeResubscription(clientSocket, new EventHandler<ClientDisconnectedEventArgs>(OnResubscriptionReceived));
        SubscribeGiftSubscription(clientSocket, new EventHandler<ReplyRequest>(OnGiftSubscriptionReceived));
        SubscribeGiftBomb(clientSocket, new EventHandler<CommandRequest>(OnGiftBombReceived));
        SubscribeMessageDeleted(clientSocket, new EventHandler<DeliveryInfo>(OnMessageDeleted));

        pubSub = CreatePubSubClient();
        SubscribePubSubConnected(pubSub, new EventHandler(OnPubSubConnected));
        SubscribePubSubCloseStatus(pubSub, new EventHandler<WebSocketCloseStatus>(OnPubSubClosed));
        SubscribePubSubListenRequested(pubSub, new EventHandler(SyncSubscriptions));
        SubscribePubSubGoalContribution(pubSub, new EventHandler<ContributorGoalEventArgs>(AnnounceGoalContribution));
        SubscribePubSubGoalCompleted(pubSub, new EventHandler<GoalCompletedEventArgs>(SpeakGoalFinished));
        SubscribePubSubBanned(pubSub, new EventHandler<BanEventArgs>(EnforceBanPolicy));
        SubscribePubSubTimedOut(pubSub, new EventHandler<TimeoutEventArgs>(OnUserTimedOut));

        eventSub = CreateEventSubClient(_api);
        SubscribeEventSubConnected(eventSub, new EventHandler(OnEventSubConnected));
        SubscribeEventSubCloseStatus(eventSub, new EventHandler<WebSocketCloseStatus>(OnEventSubClosed));
        SubscribeEventSubReconnecting(eventSub, new EventHandler(OnEventSubReconnecting));
        SubscribeEventSubFollow(eventSub, new EventHandler<ClearChatArgs>(OnFollow));
        SubscribeEventSubRaid(eventSub, new EventHandler<BanArgs>(OnRaidAsync));
        SubscribeEventSubRewardAdded(eventSub, new EventHandler<HubUnsubscribeEventArgs>(OnRewardAddedHandler));
        SubscribeEventSubRewardUpdated(eventSub, new EventHandler<CheerEventArgs>(OnRewardUpdated));
        SubscribeEventSubRewardRemoved(eventSub, new EventHandler<AnonymousCheerEventArgs>(OnRewardRemoved));
        SubscribeEventSubRedemption(eventSub, new EventHandler<GoalEventArgs>(OnRedemptionAsync));
        SubscribeEventSubHypeTrainBegan(eventSub, new EventHandler<EventContext>(OnHypeTrain));
        SubscribeEventSubHypeTrainProgressed(eventSub, new EventHandler<AudioEventArgs>(OnHypeTrainProgressionHandler));
        SubscribeEventSubHypeTrainEnded(eventSub, new EventHandler<HandlerArgs>(OnHypeTrainEndedHandler));

        _tokenRefreshTimer = CreateTimer();
        SetTimerAutoReset(_tokenRefreshTimer, false);

        SubscribeTimerElapsed(_cooldownTimer, new ElapsedEventHandler(OnCooldownTimerElapsed));
        SetTimerInterval(_cooldownTimer, 1000d);
        StartTimer(_cooldownTimer);

        chatReconnectTimer = CreateTimer();
        SetTimerInterval(chatReconnectTimer, TimeSpan.FromSeconds(2d).TotalMilliseconds);
        SetTimerAutoReset(chatReconnectTimer, false);

        pubSubReconnectTimer = CreateTimer();
        SetTimerInterval(pubSubReconnectTimer, TimeSpan.FromSeconds(2d).TotalMilliseconds);
        SetTimerAutoReset(pubSubReconnectTimer, false);

        eventSubReconnectTimer = CreateTimer();
        SetTimerInterval(eventSubReconnectTimer, TimeSpan.FromSeconds(2d).TotalMilliseconds);
        SetTimerAutoReset(eventSubReconnectTimer, false);

        _remoteControl.MessageReceived += new EventHandler<DiscoveryMessage>(OnCommandReceived);
    }

    private void OnTokenReceived(object sender, OAuthTokens message)
    {
        tokenReceivedTime = DateTime.Now;

        tokenStore.Upsert(KnownGuids.SecondId, message);
        SetSessionToken(_api, GetAccessToken(message));

        UnsubscribeTimerElapsed(_tokenRefreshTimer, new ElapsedEventHandler(OnTokenRefreshTimerElapsedAsync));
        StopTimer(_tokenRefreshTimer);
        SetTimerInterval(_tokenRefreshTimer, (GetExpiresIn(message) - TimeSpan.FromMinutes(10d).TotalSeconds) * 1000d);
        SubscribeTimerElapsed(_tokenRefreshTimer, new ElapsedEventHandler(OnTokenRefreshTimerElapsedAsync));
        StartTimer(_tokenRefreshTimer);
    }

    public event EventHandler<OAuthTokens> TokenReceived
    {
        add
        {
            EventHandler<OAuthTokens> current = tokenReceivedHandler;
            EventHandler<OAuthTokens> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<OAuthTokens>)CombineDelegates(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref tokenReceivedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        remove
        {
            EventHandler<OAuthTokens> current = tokenReceivedHandler;
            EventHandler<OAuthTokens> previous;
            do
            {
                previous = current;
                var updated = (EventHandler<OAuthTokens>)RemoveDelegate(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref tokenReceivedHandler, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }
}

/*
 * Connects a chat bot's pieces at construction time. The constructor stores the injected settings
 * and services, builds four buffer components into a shared list and writes fixed strings into a
 * log writer. It then creates one connection and three event sources, routing each of their events
 * to a handler method here. Sources raised through MessageReceived reach HandleMessageReceived,
 * which persists the source, updates the connection's request path and schedules a one-shot timer;
 * ClearStoredSource removes what was persisted. All public events use lock-free add and remove
 * accessors, so any thread can subscribe or unsubscribe.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

public partial class ChatCommandHandler
{
	public event EventHandler<DialogueChoice> StatusChanged2
	{
		add
		{
			// The accessor builds a new invocation list and publishes it with a compare-and-swap.
			// If another thread replaced the field in between, the loop retries against that newer
			// list, so concurrent subscriptions are not lost and no lock is taken.
			EventHandler<DialogueChoice> current = _statusChanged;
			EventHandler<DialogueChoice> original;
			do
			{
				original = current;
				EventHandler<DialogueChoice> combined = (EventHandler<DialogueChoice>)Delegate.Combine(original, value);
				// CompareExchange stores combined only if the field still holds original, and it
				// returns whatever it found, so finding original means the write succeeded.
				current = Interlocked.CompareExchange(ref _statusChanged, combined, original);
			}
			while (!ReferenceEquals(current, original));
		}
		remove
		{
			EventHandler<DialogueChoice> current = _statusChanged;
			EventHandler<DialogueChoice> original;
			do
			{
				original = current;
				// Delegate.Remove drops the last matching occurrence of value. Removing a handler
				// that was never added leaves the list unchanged, and the exchange still succeeds.
				EventHandler<DialogueChoice> remaining = (EventHandler<DialogueChoice>)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange(ref _statusChanged, remaining, original);
			}
			while (!ReferenceEquals(current, original));
		}
	}

	/// <summary>
	/// Uses the same compare-and-swap accessor pattern as StatusChanged2.
	/// </summary>
	public event EventHandler<Tuple<string, string>> HeaderReceived
	{
		add
		{
			EventHandler<Tuple<string, string>> current = _headerReceived;
			EventHandler<Tuple<string, string>> original;
			do
			{
				original = current;
				EventHandler<Tuple<string, string>> combined = (EventHandler<Tuple<string, string>>)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange(ref _headerReceived, combined, original);
			}
			while (!ReferenceEquals(current, original));
		}
		remove
		{
			EventHandler<Tuple<string, string>> current = _headerReceived;
			EventHandler<Tuple<string, string>> original;
			do
			{
				original = current;
				EventHandler<Tuple<string, string>> remaining = (EventHandler<Tuple<string, string>>)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange(ref _headerReceived, remaining, original);
			}
			while (!ReferenceEquals(current, original));
		}
	}

	private string ConnectionUrl
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The address is a fixed prefix followed by the current session's key. It is rebuilt
			// on every read, so it follows CurrentSession.
			return string.Concat(Module.s<string>(511732269), GetItemKey(CurrentSession));
		}
	}

	private readonly ConcurrentDictionary<string, ArchivedPage> _sessionsByKey = new ConcurrentDictionary<string, ArchivedPage>();

	private readonly ConcurrentDictionary<string, PageEntry> _channelsByKey = new ConcurrentDictionary<string, PageEntry>();

	private readonly List<ChatEntry> _components = new List<ChatEntry>();

	/// <summary>
	/// The constructor uses the first value twice, as the log writer's debug value and as the
	/// address given to CreateRequest. The second value feeds only the verbose setting.
	/// </summary>
	private readonly EndpointSettings _endpoints = new EndpointSettings
	{
		_81ZKRrqRd3bRutZtakYbxefOGsA = Module.q<string>(719165708),
		_1W9B7MlsMXmKJ4N5YH4jHQ0Elzj = Module.p<string>(377907032)
	};

	private readonly List<string> _defaultHeaders = new List<string>
	{
		Module.r<string>(1619882594),
		Module.t<string>(810884287),
		Module.p<string>(-870857234),
		Module.r<string>(1299172785),
		Module.s<string>(1517198939),
		Module.s<string>(-1423922529),
		Module.p<string>(1925899299),
		Module.q<string>(701366804),
		Module.r<string>(-508104051),
		Module.s<string>(186719633),
		Module.r<string>(94321561),
		Module.r<string>(-469110045),
		Module.t<string>(-400568054),
		Module.q<string>(-1705670704)
	};

	private readonly ConcurrentDictionary<string, DateTime> _lastSeenByKey = new ConcurrentDictionary<string, DateTime>();

	/// <summary>
	/// A repeating one-second timer that is started in the constructor and calls
	/// PruneExpiredEntries on each tick. It is separate from the two-second heartbeatTimer field
	/// set up later.
	/// </summary>
	private readonly Timer _heartbeatTimer = new Timer();

	/// <summary>
	/// This HashSet and the Dictionary below are not thread-safe, unlike the concurrent
	/// dictionaries. System.Timers callbacks run on thread-pool threads, so shared access to them
	/// needs coordination.
	/// </summary>
	private readonly HashSet<string> _seenKeys = new HashSet<string>();

	private readonly ConcurrentDictionary<string, Chatter> _chattersByKey = new ConcurrentDictionary<string, Chatter>();

	private readonly object _syncLock = new object();

	private readonly Dictionary<string, DateTime> _timestampsByKey = new Dictionary<string, DateTime>();

	private string _lastError = string.Empty;

	/// <summary>
	/// Order matters where a step consumes an earlier result. The log options must be fully written
	/// before CreateStreamWrapper takes them, and _socketConnection must exist before CreateSession
	/// and CreateChannel receive it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ChatCommandHandler(BotSettings botSettings, RecordStore recordStore, ViewerRegistry viewerRegistry, ChannelDatabase channelDatabase, VoiceCatalog voiceCatalog, TextToSpeechService speechService)
	{
		settings = botSettings;
		_dhYbOxz3t4rbRzsWQrptb6Csn4p = recordStore;
		entryLogger = viewerRegistry;
		userFilter = channelDatabase;
		voiceSelector = voiceCatalog;
		audioQueue = speechService;
		_heartbeatComponent = CreateMessageBuffer();
		_pingComponent = CreateResponseBuffer();
		_timeoutComponent = CreateRequestBuffer();
		_retryComponent = CreateFrameBuffer();
		// Each component is cast to ChatEntry for the shared list, so a creator returning any
		// other type makes construction throw InvalidCastException.
		_components.Add((ChatEntry)_heartbeatComponent);
		_components.Add((ChatEntry)_pingComponent);
		_components.Add((ChatEntry)_timeoutComponent);
		_components.Add((ChatEntry)_retryComponent);
		// Because the class subscribes to its own event, every raise of MessageReceived also runs
		// HandleMessageReceived alongside any outside subscribers.
		MessageReceived += new EventHandler<AlternateTextSource>(HandleMessageReceived);
		ConnectionOptions options = CreateLogWriter();
		WriteInfo(options, Module.p<string>(1837540662));
		WriteWarning(options, Module.r<string>(735741179));
		WriteError(options, Module.r<string>(1043452986));
		WriteDebug(options, _endpoints._81ZKRrqRd3bRutZtakYbxefOGsA);
		WriteVerbose(options, _endpoints._1W9B7MlsMXmKJ4N5YH4jHQ0Elzj);
		WriteHeader(options, Module.p<string>(829457957));
		WriteBody(options, Module.t<string>(-583567854));
		WriteFooter(options, Module.t<string>(-1154520895));
		WriteField(options, Module.p<string>(-90266111));
		WriteValue(options, Module.q<string>(-458236400));
		_eL3RuO70fA5PianMOLEcvsEJ6qd = CreateStreamWrapper(options);
		// _socketEvents and _tertiarySocket are both built from this connection, and
		// HandleMessageReceived later changes its request path.
		_socketConnection = CreateRequest(_endpoints._81ZKRrqRd3bRutZtakYbxefOGsA);
		_socketEvents = CreateSession(Module.r<string>(493019382), _socketConnection);
		AddClosedHandler(_socketEvents, new EventHandler(OnConnectionChanged));
		AddCloseStatusHandler(_socketEvents, new EventHandler<WebSocketCloseStatus>(OnSocketClosed));
		AddMessageHandler(_socketEvents, new EventHandler<ChatEvent>(ProcessAsync));
		AddErrorHandler(_socketEvents, new EventHandler<ChatNotice>(HandleMessageAsync));
		AddBatchHandler(_socketEvents, new EventHandler<List<_rfgIsGACW8zXh01TCwne0hj7r4f>>(ProcessEntriesAsync));
		AddBatchCompleteHandler(_socketEvents, new EventHandler<List<_rfgIsGACW8zXh01TCwne0hj7r4f>>(NotifyEntriesAsync));
		AddProgressHandler(_socketEvents, new EventHandler<ChatEnvelope>(ClearAsync));
		AddStateHandler(_socketEvents, new EventHandler<RefreshArgs>(_fdcNQffiiN2OoEPWfraRA2arDTk));
		AddConnectHandler(_socketEvents, new EventHandler<ChannelViewer>(HandleCommandAsync));
		AddDisconnectHandler(_socketEvents, new EventHandler<DisconnectEventArgs>(ProcessRequestAsync));
		AddRetryHandler(_socketEvents, new EventHandler<MessageEnvelope>(OnMessageReceived));
		// Unlike the other two event sources, this one is created without the shared connection.
		_secondarySocket = CreateSocket();
		AddOpenedHandler(_secondarySocket, new EventHandler(HandleReconnectRequested));
		AddClosingHandler(_secondarySocket, new EventHandler<WebSocketCloseStatus>(RaiseStatusChanged));
		AddFailedHandler(_secondarySocket, new EventHandler(RefreshClientState));
		AddFrameHandler(_secondarySocket, new EventHandler<FrameEventArgs>(HandleChannelPoints));
		AddPingHandler(_secondarySocket, new EventHandler<FrameInfo>(AnnounceCompletion));
		AddPongHandler(_secondarySocket, new EventHandler<GoalFinishedArgs>(SpeakInBackground));
		AddCancelHandler(_secondarySocket, new EventHandler<AwaitStage>(QueueSpeech));
		AddResumeHandler(_secondarySocket, new EventHandler<CooldownRequestArgs>(ApplyCooldown));
		_tertiarySocket = CreateChannel(_socketConnection);
		AddChannelOpenedHandler(_tertiarySocket, new EventHandler(OnRetryElapsed));
		AddChannelClosedHandler(_tertiarySocket, new EventHandler<WebSocketCloseStatus>(OnSocketClosed2));
		AddChannelReadyHandler(_tertiarySocket, new EventHandler(OnStarted));
		AddChannelDataHandler(_tertiarySocket, new EventHandler<ChannelDataEventArgs>(_CuQqWCOD8KAgHEWJMurtuJs93e1));
		AddChannelErrorHandler(_tertiarySocket, new EventHandler<ChannelErrorEventArgs>(HandleCheerAnonymous));
		AddChannelAckHandler(_tertiarySocket, new EventHandler<CacheSettings>(_OG2wDXmbjwPZlOusfeF7Oypgd2r));
		AddChannelNackHandler(_tertiarySocket, new EventHandler<ChannelNackEventArgs>(HandleBits));
		AddChannelTimeoutHandler(_tertiarySocket, new EventHandler<ChannelTimeoutEventArgs>(HandleSubscription));
		AddChannelStatusHandler(_tertiarySocket, new EventHandler<ChannelPointRedemption>(HandleFollow));
		AddChannelRetryHandler(_tertiarySocket, new EventHandler<ChannelRetryEventArgs>(_tnGApzT655qfIBRA9KR3EldpgRk));
		AddChannelResetHandler(_tertiarySocket, new EventHandler<ChannelInfo>(HandleTtsRequest));
		AddChannelCloseHandler(_tertiarySocket, new EventHandler<ChannelCloseEventArgs>(HandleHypeTrain));
		// This one-shot timer is left stopped here; HandleMessageReceived sets its interval and
		// starts it.
		_reconnectTimer = new Timer();
		_reconnectTimer.AutoReset = false;
		_heartbeatTimer.Elapsed += new ElapsedEventHandler(PruneExpiredEntries);
		_heartbeatTimer.Interval = 1000.0;
		_heartbeatTimer.Start();
		// Three more one-shot timers are each set to 2000 ms and left stopped. With AutoReset
		// false, each Start yields one firing.
		heartbeatTimer = new Timer();
		heartbeatTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		heartbeatTimer.AutoReset = false;
		reconnectTimer = new Timer();
		reconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		reconnectTimer.AutoReset = false;
		timeoutTimer = new Timer();
		timeoutTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		timeoutTimer.AutoReset = false;
	}

	private void HandleMessageReceived(object sender, AlternateTextSource source)
	{
		// The time is stamped first, so it updates even if the save or path update below throws.
		_lastMessageTime = DateTime.Now;
		// The source is saved under the same registry key that ClearStoredSource deletes.
		_dhYbOxz3t4rbRzsWQrptb6Csn4p.Save(GuidRegistry._E8HArfgISBTzC1Wg7d7GSmNm0zm, source);
		SetRequestPath(_socketConnection, GetSourceName(source));
		// Detaching before re-attaching keeps a single subscription no matter how many sources
		// arrive; on the first call the removal does nothing. Stop also discards the countdown
		// left from the previous source.
		_reconnectTimer.Elapsed -= new ElapsedEventHandler(_m1ltRCuYb4rE59NLyly5b4MmCgN);
		_reconnectTimer.Stop();
		Timer timer = _reconnectTimer;
		double lifetimeSeconds = GetSourceLength(source);
		TimeSpan margin = TimeSpan.FromMinutes(10.0);
		// The timer fires ten minutes before the source's length in seconds runs out: 3600 s gives
		// (3600 − 600) × 1000 = 3,000,000 ms. A length of 600 s or less gives zero or a negative
		// value. Math.Max lifts that to 1 ms, because Timer.Interval rejects values of zero or
		// below, and the timer then fires almost at once.
		timer.Interval = Math.Max((lifetimeSeconds - margin.TotalSeconds) * 1000.0, 1.0);
		_reconnectTimer.Elapsed += new ElapsedEventHandler(_m1ltRCuYb4rE59NLyly5b4MmCgN);
		_reconnectTimer.Start();
	}

	/// <summary>
	/// Runs as an async void method. The state machine starts at state -1 and executes
	/// synchronously up to its first incomplete await. Exceptions are not returned to the timer;
	/// they surface on the synchronization context or the thread pool.
	/// </summary>
	private void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
	{
		ElapsedStateMachine stateMachine = default(ElapsedStateMachine);
		stateMachine.builder = AsyncVoidMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
	}

	/// <summary>
	/// HandleMessageReceived is subscribed to this event from construction.
	/// </summary>
	public event EventHandler<AlternateTextSource> MessageReceived
	{
		add
		{
			EventHandler<AlternateTextSource> current = _messageReceived;
			EventHandler<AlternateTextSource> original;
			do
			{
				original = current;
				EventHandler<AlternateTextSource> combined = (EventHandler<AlternateTextSource>)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange(ref _messageReceived, combined, original);
			}
			while (!ReferenceEquals(current, original));
		}
		remove
		{
			EventHandler<AlternateTextSource> current = _messageReceived;
			EventHandler<AlternateTextSource> original;
			do
			{
				original = current;
				EventHandler<AlternateTextSource> remaining = (EventHandler<AlternateTextSource>)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange(ref _messageReceived, remaining, original);
			}
			while (!ReferenceEquals(current, original));
		}
	}

	/// <summary>
	/// Uses the same lock-free accessors, with a plain string payload.
	/// </summary>
	public event EventHandler<string> ErrorRaised
	{
		add
		{
			EventHandler<string> current = _errorRaised;
			EventHandler<string> original;
			do
			{
				original = current;
				EventHandler<string> combined = (EventHandler<string>)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange(ref _errorRaised, combined, original);
			}
			while (!ReferenceEquals(current, original));
		}
		remove
		{
			EventHandler<string> current = _errorRaised;
			EventHandler<string> original;
			do
			{
				original = current;
				EventHandler<string> remaining = (EventHandler<string>)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange(ref _errorRaised, remaining, original);
			}
			while (!ReferenceEquals(current, original));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ClearStoredSource()
	{
		// Logs first, then clears both the in-memory pending message and the copy persisted by
		// HandleMessageReceived. _reconnectTimer keeps running as scheduled.
		LogDebug(Module.r<string>(-737827846));
		_pendingMessage = null;
		_dhYbOxz3t4rbRzsWQrptb6Csn4p.Delete2(GuidRegistry._E8HArfgISBTzC1Wg7d7GSmNm0zm);
	}
}

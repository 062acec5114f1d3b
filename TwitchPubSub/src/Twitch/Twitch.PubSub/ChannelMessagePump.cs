/*
 * Exposes the connection surface of a Twitch PubSub client built on a WebSocketSharp socket: a
 * fixed endpoint, connection and retry state, a listen nonce, and a set of public events. Each
 * event's add and remove accessors update a private delegate field through a compare-and-swap
 * loop. This lets subscribers on different threads attach or detach without a lock and without
 * losing each other's updates. IsSocketOpen reads the socket field and reports false while that
 * field is null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

public partial class ChannelMessagePump
	{
		/// <summary>
		/// Address for the PubSub connection. Endpoint returns an equal literal instead of this
		/// constant, so both must be edited together.
		/// </summary>
		private const string PubSubEndpoint = "wss://pubsub-edge.twitch.tv:443";
		private bool isConnected;
		private int retryCount;
		/// <summary>
		/// Delegate list behind the HeartbeatDisconnect event, written by that event's accessors.
		/// </summary>
		private EventHandler<object> JsonReceived;
		/// <summary>
		/// Delegate list behind the Disconnecting event.
		/// </summary>
		private EventHandler<object> JsonSent;
		private WebSocket socket;
		private CancellationTokenSource cancellation;
		private Channel<ChannelItem> messageChannel;
		/// <summary>
		/// Delegate list behind the Connected event.
		/// </summary>
		private EventHandler Opened;
		/// <summary>
		/// Delegate list behind the Closed2 event, whose handlers receive a System.Net.WebSockets
		/// close status rather than a WebSocketSharp one.
		/// </summary>
		private EventHandler<WebSocketCloseStatus> Closed3;
		/// <summary>
		/// Delegate list behind the Reconnecting event.
		/// </summary>
		private EventHandler Ready;
		/// <summary>
		/// Delegate list behind the ErrorOccurred event.
		/// </summary>
		private EventHandler<Exception> Failed;
		/// <summary>
		/// Delegate list behind the MessageReceived event, whose handlers receive
		/// ContributorEventArgs.
		/// </summary>
		private EventHandler<ContributorEventArgs> messageHandler;
		private EventHandler<ChannelUpdateEventArgs> pongHandler;
		private EventHandler<StreamStatusEventArgs> listenHandler;
		private EventHandler<ViewerCountEventArgs> unlistenHandler;
		private EventHandler<RaidEventArgs> responseHandler;
		private EventHandler<FollowEventArgs> whisperHandler;
		private EventHandler<ChannelSubscriptionEventArgs> subscribeHandler;
		private EventHandler<RewardRedemptionEventArgs> unsubscribeHandler;
		private EventHandler<RewardChangedEventArgs> bitsHandler;
		private EventHandler<RewardUpdatedEventArgs> subscriptionHandler;
		private EventHandler<RewardCreatedEventArgs> moderationHandler;
		private EventHandler<ProgressEventArgsBase> channelPointsHandler;
		private EventHandler<StreamUpdateEventArgs> followHandler;
		private EventHandler<GoalResetEventArgs> raidHandler;
		private EventHandler<StreamAlertEventArgs> hypeTrainHandler;
		private EventHandler<GoalCompletedEventArgs> pollHandler;
		private EventHandler<CampaignEventArgs> predictionHandler;
		private EventHandler<GoalUpdateEventArgs> streamHandler;
		private EventHandler<PredictionLockedEventArgs> videoHandler;
		private EventHandler<PollStartedInfo> clipHandler;
		private EventHandler<EndedPollInfo> cheerHandler;
		private EventHandler<PredictionEndedEventArgs> giftHandler;
		private EventHandler<PredictionCanceledEventArgs> rewardHandler;
		private EventHandler<PollUpdatedEvent> hostHandler;
		private EventHandler<PredictionSnapshot> ruleHandler;
		private EventHandler<PollEndedEvent> whisperReplyHandler;
		private EventHandler<PollEndedEvent> whisperSentHandler;
		private EventHandler<PollEndedEvent> whisperFailedHandler;
		private EventHandler<PollCreatedEvent> userUpdateHandler;
		private EventHandler<PollCreatedEvent> userJoinHandler;
		private EventHandler<PollTerminatedEvent> userPartHandler;
		private EventHandler<CampaignSummary> dataReceivedHandler;
		private EventHandler<ShoutoutEventArgs> commandHandler;
		private EventHandler<TimeoutEventArgs> errorRaisedHandler;
		private EventHandler<UntimeoutEventArgs> clearChatHandler;
		private EventHandler<ModAddedEventArgs> clearMessageHandler;
		private EventHandler<ModRemovedEventArgs> noticeHandler;
		private EventHandler<VipAddedEventArgs> badgeHandler;
		private EventHandler<BanEventArgs> emoteHandler;
		private EventHandler<CommercialEventArgs> chatHandler;
		private TaskCompletionSource<bool> connectionCompletion;
		private DateTime connectedAt;
		private DateTime lastMessageAt;
		private int pingIntervalSeconds;
		private ConnectionState connectionState;
		private int reconnectAttempts;
		private int maxReconnectAttempts;
		private int reconnectDelay;
		private int reconnectDelayLimit;
		protected static Serilog.ILogger Logger
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Nothing is cached: every read of Logger calls CreateLogContext again with the
				// same three arguments.
				return CreateLogContext("PubSubConnector", "PubSubHandler", false);
			}
		}
		public string Endpoint
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return "wss://pubsub-edge.twitch.tv:443";
			}
		}
		public bool IsSocketOpen
		{
			get
			{
				// Copying the field to a local first means the null check and the IsSocketAlive
				// call see the same instance, even if another thread replaces or clears socket in
				// between.
				WebSocket webSocket = socket;
				if (webSocket == null)
				{
					return false;
				}
				// In the non-null case the answer comes entirely from IsSocketAlive on the local
				// copy.
				return IsSocketAlive(webSocket);
			}
		}
		public bool IsConnected
		{
			get
			{
				return isConnected;
			}
			// Only this class and derived classes can change the flag; outside code can only read
			// it.
			protected set
			{
				isConnected = value;
			}
		}
		/// <summary>
		/// There is no range check, so any int, including negative values, is stored as given.
		/// </summary>
		public int RetryCount
		{
			get
			{
				return retryCount;
			}
			set
			{
				retryCount = value;
			}
		}
		/// <summary>
		/// Reads and writes listenNonce directly, accepting null and empty strings without checks.
		/// </summary>
		public string Nonce
		{
			get
			{
				return listenNonce;
			}
			set
			{
				listenNonce = value;
			}
		}
		public event EventHandler<object> HeartbeatDisconnect
		{
			add
			{
				// Snapshot of the current list. The loop below retries from whatever
				// CompareExchange reports until no other thread has changed the field between the
				// read and the write.
				EventHandler<object> jsonReceived = JsonReceived;
				EventHandler<object> eventHandler;
				do
				{
					eventHandler = jsonReceived;
					// The candidate list is built from the snapshot and the new handler via
					// CombineDelegates.
					EventHandler<object> value2 = (EventHandler<object>)CombineDelegates(eventHandler, value);
					// Writes value2 only if JsonReceived still equals the snapshot, and returns
					// what the field held. A mismatch means another thread won the race and the
					// loop repeats with the fresher list. For example, thread A reads list L while
					// thread B writes L+b. A's exchange then returns L+b, so A retries and writes
					// L+b+a.
					jsonReceived = Interlocked.CompareExchange(ref JsonReceived, value2, eventHandler);
				}
				while (jsonReceived != eventHandler);
			}
			remove
			{
				EventHandler<object> jsonReceived = JsonReceived;
				EventHandler<object> eventHandler;
				do
				{
					eventHandler = jsonReceived;
					// Removal mirrors the add loop, using RemoveDelegate to build the candidate
					// list from the snapshot.
					EventHandler<object> value2 = (EventHandler<object>)RemoveDelegate(eventHandler, value);
					jsonReceived = Interlocked.CompareExchange(ref JsonReceived, value2, eventHandler);
				}
				while (jsonReceived != eventHandler);
			}
		}
		public event EventHandler<object> Disconnecting
		{
			add
			{
				// The Disconnecting accessors apply the same compare-and-swap pattern to JsonSent.
				EventHandler<object> jsonSent = JsonSent;
				EventHandler<object> eventHandler;
				do
				{
					eventHandler = jsonSent;
					EventHandler<object> value2 = (EventHandler<object>)CombineDelegates(eventHandler, value);
					jsonSent = Interlocked.CompareExchange(ref JsonSent, value2, eventHandler);
				}
				while (jsonSent != eventHandler);
			}
			remove
			{
				EventHandler<object> jsonSent = JsonSent;
				EventHandler<object> eventHandler;
				do
				{
					eventHandler = jsonSent;
					EventHandler<object> value2 = (EventHandler<object>)RemoveDelegate(eventHandler, value);
					jsonSent = Interlocked.CompareExchange(ref JsonSent, value2, eventHandler);
				}
				while (jsonSent != eventHandler);
			}
		}
		public event EventHandler Connected
		{
			add
			{
				// From here the accessors use a while(true) form of the same loop. It breaks once
				// CompareExchange returns the snapshot, which means the write took effect.
				EventHandler eventHandler = Opened;
				while (true)
				{
					EventHandler eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)CombineDelegates(eventHandler2, value);
					// If another thread swapped Opened since the snapshot, the returned value
					// becomes the new snapshot for the next pass.
					eventHandler = Interlocked.CompareExchange(ref Opened, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
			remove
			{
				// Removal uses the same retry shape, with RemoveDelegate producing the candidate
				// list.
				EventHandler eventHandler = Opened;
				while (true)
				{
					EventHandler eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)RemoveDelegate(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Opened, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
		}
		public event EventHandler<WebSocketCloseStatus> Closed2
		{
			add
			{
				// Same pattern again: the event is named Closed2, but its handlers are stored in
				// Closed3.
				EventHandler<WebSocketCloseStatus> eventHandler = Closed3;
				while (true)
				{
					EventHandler<WebSocketCloseStatus> eventHandler2 = eventHandler;
					EventHandler<WebSocketCloseStatus> value2 = (EventHandler<WebSocketCloseStatus>)CombineDelegates(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Closed3, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
			remove
			{
				EventHandler<WebSocketCloseStatus> eventHandler = Closed3;
				while (true)
				{
					EventHandler<WebSocketCloseStatus> eventHandler2 = eventHandler;
					EventHandler<WebSocketCloseStatus> value2 = (EventHandler<WebSocketCloseStatus>)RemoveDelegate(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Closed3, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
		}
		public event EventHandler Reconnecting
		{
			add
			{
				// The Reconnecting event stores its handlers in Ready.
				EventHandler eventHandler = Ready;
				while (true)
				{
					EventHandler eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)CombineDelegates(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Ready, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
			remove
			{
				EventHandler eventHandler = Ready;
				while (true)
				{
					EventHandler eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)RemoveDelegate(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Ready, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
		}
		public event EventHandler<Exception> ErrorOccurred
		{
			add
			{
				// The ErrorOccurred event stores its handlers in Failed.
				EventHandler<Exception> eventHandler = Failed;
				while (true)
				{
					EventHandler<Exception> eventHandler2 = eventHandler;
					EventHandler<Exception> value2 = (EventHandler<Exception>)CombineDelegates(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Failed, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
			remove
			{
				EventHandler<Exception> eventHandler = Failed;
				while (true)
				{
					EventHandler<Exception> eventHandler2 = eventHandler;
					EventHandler<Exception> value2 = (EventHandler<Exception>)RemoveDelegate(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref Failed, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
		}
		public event EventHandler<ContributorEventArgs> MessageReceived
		{
			add
			{
				// MessageReceived stores its handlers in messageHandler, using the same retry loop
				// as the events above.
				EventHandler<ContributorEventArgs> eventHandler = messageHandler;
				while (true)
				{
					EventHandler<ContributorEventArgs> eventHandler2 = eventHandler;
					EventHandler<ContributorEventArgs> value2 = (EventHandler<ContributorEventArgs>)CombineDelegates(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref messageHandler, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
			remove
			{
				// Removal mirrors the add path: RemoveDelegate builds the candidate, and the loop
				// retries on contention until the exchange succeeds.
				EventHandler<ContributorEventArgs> eventHandler = messageHandler;
				while (true)
				{
					EventHandler<ContributorEventArgs> eventHandler2 = eventHandler;
					EventHandler<ContributorEventArgs> value2 = (EventHandler<ContributorEventArgs>)RemoveDelegate(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref messageHandler, value2, eventHandler2);
					if (eventHandler == eventHandler2)
					{
						break;
					}
				}
			}
		}
	}

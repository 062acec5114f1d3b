/*
 * Runs a WebSocket server that pushes bot events to connected clients and accepts JSON control
 * requests for the text-to-speech engine and the shared settings. Start binds the server from the
 * configured address and port, creates two unbounded single-reader channels and launches
 * ForwardEventsAsync and ProcessRequestsAsync on long-running tasks. Events from the EventHub are
 * queued on eventChannel and fanned out to every open session. Incoming frames are checked in
 * OnSessionMessage and queued on requestChannel as SocketMessage values. Each Handle method turns
 * one request into a JSON reply through ResponseBuilder, and Stop completes both channels before
 * stopping the server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Speaker.bot.Services.Events.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp.Server;

public partial class ChatSocketHost
{
	/// <summary>
	/// Built once in the static constructor with camelCase property names and null values skipped;
	/// HandleGetEvents uses it to serialize the lookup table.
	/// </summary>
	private static readonly JsonSerializer serializer;

	private readonly BotSettings settings;

	private readonly TextToSpeechService textToSpeech;

	private readonly VoiceCatalog voiceCatalog;

	private readonly EventHub eventHub;

	/// <summary>
	/// Keyed by session ID; written from the WebSocketSharp open and close callbacks while
	/// ForwardEventsAsync enumerates it, so it has to be a concurrent map.
	/// </summary>
	private readonly ConcurrentDictionary<string, EventSocketBehavior> sessions = new ConcurrentDictionary<string, EventSocketBehavior>();

	/// <summary>
	/// Null means the service is not started; Start and Stop both use this as their guard.
	/// </summary>
	private WebSocketServer server;

	private Channel<EventEnvelope2> eventChannel;

	private Channel<SocketMessage> requestChannel;

	public event EventHandler<Tuple<string, string>> StatusChanged;

	public event EventHandler Starting;

	public event EventHandler Started;

	public event EventHandler Stopped;

	/// <summary>
	/// False both when no server exists and when a server exists but is not listening.
	/// </summary>
	public bool IsRunning => server?.IsListening ?? false;

	public ChatSocketHost(BotSettings settings, TextToSpeechService textToSpeech, VoiceCatalog voiceCatalog, EventHub eventHub)
	{
		this.settings = settings;
		this.textToSpeech = textToSpeech;
		this.voiceCatalog = voiceCatalog;
		this.eventHub = eventHub;
		// Hub events that arrive while the service is stopped reach OnEventReceived and are
		// dropped by its IsRunning check.
		this.eventHub.Received += OnEventReceived;
	}

	public void Shutdown()
	{
		Stop();
	}

	private void OnStatusChanged(string title, string message)
	{
		StatusChanged?.Invoke(this, new Tuple<string, string>(title, message));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Start()
	{
		// A second Start while a server exists returns false without raising Starting.
		if (server != null)
		{
			return false;
		}
		Starting?.Invoke(this, EventArgs.Empty);
		try
		{
			Log.Debug($"Starting sockets service at {settings.websocketServer.Address}:{settings.websocketServer.Port}");
			// A lone "*" uses the port-only constructor to listen on every interface; any other
			// value must parse as an IP literal, so a host name such as "localhost" fails.
			if (settings.websocketServer.Address.Length == 1 && settings.websocketServer.Address[0] == '*')
			{
				server = new WebSocketServer(settings.websocketServer.Port);
			}
			else
			{
				if (IPAddress.TryParse(settings.websocketServer.Address, out IPAddress result))
				{
					server = new WebSocketServer(result, settings.websocketServer.Port);
				}
				else
				{
					Log.Debug("Api endpoint is " + settings.websocketServer.Address + "");
					// Starting has already fired here, so listeners see Starting followed by
					// Stopped, and server stays null so Start can be called again.
					Stopped?.Invoke(this, EventArgs.Empty);
					return false;
				}
			}
			// WebSocketSharp calls CreateBehavior for each new connection on this endpoint.
			server.AddWebSocketService(settings.websocketServer.Endpoint, new Func<EventSocketBehavior>(CreateBehavior));
			// Both channels exist before server.Start so a client message arriving at once already
			// has a writer; SingleReader matches the one consumer loop per channel.
			eventChannel = Channel.CreateUnbounded<EventEnvelope2>(new UnboundedChannelOptions
			{
				SingleReader = true
			});
			requestChannel = Channel.CreateUnbounded<SocketMessage>(new UnboundedChannelOptions
			{
				SingleReader = true
			});
			// The returned tasks are discarded, so an exception inside either loop is not observed
			// here.
			_ = Task.Factory.StartNew(new Func<Task>(ForwardEventsAsync), TaskCreationOptions.LongRunning);
			_ = Task.Factory.StartNew(new Func<Task>(ProcessRequestsAsync), TaskCreationOptions.LongRunning);
			server.Start();
			Started?.Invoke(this, EventArgs.Empty);
			OnStatusChanged("", "");
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to start sockets service");
			// Completing the writers lets any loop already launched exit; resetting server to null
			// allows a later retry.
			requestChannel?.Writer.TryComplete();
			eventChannel?.Writer.TryComplete();
			server = null;
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Stop()
	{
		if (server == null)
		{
			return true;
		}
		Log.Debug("Attempted to disable sockets service when it was already disabled.");
		// Completing the writers ends the consumer loops once the items already queued have been
		// drained.
		requestChannel?.Writer.TryComplete();
		eventChannel?.Writer.TryComplete();
		if (server.IsListening)
		{
			server.Stop();
		}
		server = null;
		Stopped?.Invoke(this, EventArgs.Empty);
		OnStatusChanged("", "The sockets service has been disabled.");
		return true;
	}

	private void OnEventReceived(object sender, EventEnvelope e)
	{
		if (IsRunning)
		{
			// With no clients connected the event is not queued at all, so no backlog builds up
			// that nobody reads.
			if (sessions.Count == 0)
			{
				return;
			}
			EventEnvelope2 envelope = new EventEnvelope2
			{
				Event = e.Event,
				Data = e.Data
			};
			// TryWrite on an unbounded channel fails only after the writer is completed, so an
			// event racing with Stop is silently dropped.
			eventChannel.Writer.TryWrite(envelope);
		}
	}

	private async Task ForwardEventsAsync()
	{
		Log.Debug("");
		// WaitToReadAsync returns false only after the writer is completed and the channel is
		// empty; the inner TryRead loop drains everything available per wake-up.
		while (await eventChannel.Reader.WaitToReadAsync())
		{
			while (eventChannel.Reader.TryRead(out EventEnvelope2 envelope))
			{
				// Enumerating a ConcurrentDictionary tolerates concurrent adds and removes; a
				// session joining mid-loop may or may not get the current envelope.
				foreach (KeyValuePair<string, EventSocketBehavior> session in sessions)
				{
					session.Value.ForwardEvent(envelope);
				}
			}
		}
		eventChannel = null;
		Log.Debug("");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSessionOpened(EventSocketBehavior session)
	{
		Log.Debug("New websocket session: " + session.ID);
		OnStatusChanged("Speaker.Bot will not automatically speak messages from clients. You will need to call speak yourself.", string.Format("New client added from {0}, id {1}", session.Context.UserEndPoint.Address, session.ID));
		// When an ID is already present the first registered behavior is kept.
		if (!sessions.ContainsKey(session.ID))
		{
			sessions.TryAdd(session.ID, session);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSessionClosed(EventSocketBehavior session)
	{
		Log.Debug("New websocket session: " + session.ID);
		OnStatusChanged("Speaker.Bot will not automatically speak messages from clients. You will need to call speak yourself.", string.Format("New client removed from {0}, id {1}", session.Context.UserEndPoint.Address, session.ID));
		// Removing an unknown ID is a no-op.
		sessions.TryRemove(session.ID, out EventSocketBehavior _);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSessionMessage(IWebSocketSession session, string data)
	{
		// Empty frames are ignored without any reply.
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		try
		{
			JObject obj = JObject.Parse(data);
			// Both keys must hold JSON strings; for example {"eventName":5,"deviceName":"x"} fails
			// the check and gets the short reply below.
			bool hasName = obj.ContainsKey("eventName") && obj["eventName"].Type == JTokenType.String;
			bool hasId = obj.ContainsKey("deviceName") && obj["deviceName"].Type == JTokenType.String;
			if (!(hasName & hasId))
			{
				session.Context.WebSocket.Send("");
				return;
			}
			// Nothing is sent back here; the reply is produced later when the queued request is
			// processed.
			SocketMessage socketMessage = new SocketMessage(session, obj);
			requestChannel.Writer.TryWrite(socketMessage);
		}
		catch (JsonReaderException)
		{
			// Malformed JSON such as "abc" gets a plain-text reply rather than a JSON envelope.
			session.Context.WebSocket.Send("Payload was not in a valid format.");
		}
	}

	private JObject HandleGetEvents(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		EventSubscriptions subscriptions = new EventSubscriptions();
		// Replies with the whole table of event type names grouped by source name.
		subscriptions.Events = EventLookupTables.TypeNamesBySourceName;
		return response.BuildPayload(JObject.FromObject(subscriptions, serializer));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSubscribe(SocketMessage message, bool subscribe = true)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		List<EventType> list = new List<EventType>();
		// A payload that yields null, or one without an events map, gets the same help text
		// showing the expected shape.
		EventSubscriptions subscriptions = message.Payload.ToObject<EventSubscriptions>();
		if (subscriptions == null)
		{
			return response.BuildEvent("Body not in appropriate format. Expected format:\n{\n  \"op\": 0,\n  \"d\": {\n    \"events\": {  // Supplying this key replaces all subscriptions with this set of subscriptions.\n      \"twitch\": {\n        \"follow\": {},\n        \"cheer\": { \"threshold\": 500 }\n      }\n    }\n  }\n}");
		}
		if (subscriptions.Events == null)
		{
			return response.BuildEvent("Body not in appropriate format. Expected format:\n{\n  \"op\": 0,\n  \"d\": {\n    \"events\": {  // Supplying this key replaces all subscriptions with this set of subscriptions.\n      \"twitch\": {\n        \"follow\": {},\n        \"cheer\": { \"threshold\": 500 }\n      }\n    }\n  }\n}");
		}
		// A source key equal to "invalid_event", in any case, selects every known event type
		// regardless of the other keys.
		if (subscriptions.Events.Keys.Any((string key) => string.Equals(key, "invalid_event", StringComparison.OrdinalIgnoreCase)))
		{
			foreach (EventType eventType in EventLookupTables.TypesByNameKey.Values)
			{
				// list.All is a linear duplicate check, so each type is added once at the cost of
				// a scan per candidate.
				if (list.All((EventType t) => t != eventType))
				{
					list.Add(eventType);
				}
			}
		}
		else
		{
			foreach (string source in subscriptions.Events.Keys)
			{
				if (!subscriptions.Events.TryGetValue(source, out List<string> names))
				{
					continue;
				}
				// A "*" entry selects every type whose source matches case-insensitively, e.g.
				// {"twitch":["*"]} takes all twitch types and ignores the other names listed for
				// that source.
				if (names.Contains("*"))
				{
					foreach (Tuple<string, string> key in EventLookupTables.TypesByNameKey.Keys.Where((Tuple<string, string> t) => string.Equals(t.Item1, source, StringComparison.OrdinalIgnoreCase)))
					{
						EventType eventType = EventLookupTables.TypesByNameKey[key];
						if (list.All((EventType t) => t != eventType))
						{
							list.Add(eventType);
						}
					}
					continue;
				}
				foreach (string current in names)
				{
					// Both parts of the key are lower-cased before lookup, so "Twitch"/"Follow"
					// finds ("twitch","follow"); unknown names are skipped without any error.
					if (EventLookupTables.TypesByNameKey.TryGetValue(Tuple.Create(source.ToLowerInvariant(), current.ToLowerInvariant()), out EventType eventType) && list.All((EventType t) => t != eventType))
					{
						list.Add(eventType);
					}
				}
			}
		}
		// The subscribe flag, true by default, is forwarded unchanged with the resolved list.
		message.Behavior.UpdateSubscriptions(list, subscribe);
		JObject @object = new JObject();
		// The reply echoes the events map as requested, not the resolved list, so names that
		// matched nothing still appear in it.
		@object["events"] = JObject.FromObject(subscriptions.Events);
		return response.BuildPayload(@object);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleGetAllowedEvents(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JObject jObject = new JObject();
		// A fixed list that does not depend on the lookup tables used by HandleSubscribe.
		List<string> value = new List<string>
		{
			"state", "mouth_movement", "yeet", "bits", "channel_point_redemptions", "channel_subscriptions", "deafen", "chat", "chat_mention", "non_sub_chat",
			"selected_queued_message", "currency", "custom_reward", "follow", "sub", "command_run", "voice_state"
		};
		jObject["allowableEvents"] = JArray.FromObject(value);
		return response.BuildPayload(jObject);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSpeak(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		// Both voiceId and message must be present and non-empty before any lookup is done.
		if (!message.Payload.TryGetValue("voiceId", out JToken voiceToken))
		{
			return response.BuildEvent("");
		}
		if (!message.Payload.TryGetValue("message", out JToken textToken))
		{
			return response.BuildEvent("");
		}
		string voiceName = voiceToken.Value<string>();
		string text = textToken.Value<string>();
		if (string.IsNullOrEmpty(voiceName))
		{
			return response.BuildEvent("");
		}
		if (string.IsNullOrEmpty(text))
		{
			return response.BuildEvent("");
		}
		// Filtering needs three things at once: the request's flag set to true, a filter mode
		// other than Off, and a non-empty bad-word list.
		if (message.Payload.TryGetValue("", out JToken filterToken) && filterToken.Value<bool>() && settings.BadWordFilter != ProfanityFilterMode.Off && settings.badWords.Count > 0)
		{
			// Words are split on single spaces and compared case-insensitively as whole tokens, so
			// "bad," does not match "bad". With badWords ["bad"], "Hello BAD world" becomes "Hello
			// world", or under YeetAll the request is rejected outright.
			string[] words = text.Split(new char[] { ' ' });
			List<string> keptWords = new List<string>();
			for (int i = 0; i < words.Length; i++)
			{
				string word = words[i];
				if (settings.badWords.Any((string badWord) => string.Equals(badWord, word, StringComparison.OrdinalIgnoreCase)))
				{
					if (settings.BadWordFilter == ProfanityFilterMode.YeetAll)
					{
						return response.BuildEvent("");
					}
					continue;
				}
				keptWords.Add(word);
			}
			text = string.Join(" ", keptWords);
		}
		// The voice name must resolve to a profile, and that profile must yield a preset, or the
		// request is rejected.
		AudioSource profile = voiceCatalog.FindProfileByName(voiceName);
		if (profile == null)
		{
			return response.BuildEvent("");
		}
		SpeechPreset preset = profile.CreatePreset();
		if (preset == null)
		{
			return response.BuildEvent("");
		}
		// Combines the profile's audio device with the configured default text-to-speech device.
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
		bool useSsml = false;
		// useSsml is optional and stays false when absent.
		if (message.Payload.TryGetValue("useSsml", out JToken ssmlToken))
		{
			useSsml = ssmlToken.Value<bool>();
		}
		// The report tags the queued speech with the preset, the request Id and the final filtered
		// text.
		KeyedReport report = new KeyedReport
		{
			State = preset,
			Id = message.Id,
			Label = text
		};
		JObject result;
		try
		{
			// The Guid returned by QueueSpeech becomes the result field; a SpeechException is
			// turned into an error reply below instead of propagating.
			Guid speechId = textToSpeech.QueueSpeech(text, preset, deviceGuid, report, useSsml);
			JObject jObject = new JObject();
			jObject["result"] = speechId;
			jObject[""] = text;
			jObject["voice"] = preset.Name;
			jObject[""] = preset.Pitch;
			jObject[""] = preset.Volume;
			jObject[""] = preset.Rate;
			OnStatusChanged("Debug", string.Format("voiceUse {0} {1} {2} {3} {4} {5} {6}", voiceName, preset.Name, preset.Pitch, preset.Rate, preset.Volume, message.Id, text));
			result = response.BuildPayload(jObject);
		}
		catch (SpeechException)
		{
			Log.Debug(preset.Name + "" + message.Id);
			OnStatusChanged("Debug", preset.Name + "Speak failed for" + message.Id);
			result = response.BuildEvent(preset.Name + "is not speaking.");
		}
		return result;
	}

	private JObject HandlePause(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		textToSpeech.PauseEngine();
		JObject result = response.BuildPayload(null);
		return result;
	}

	private JObject HandleResume(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		textToSpeech.ResumeEngine();
		JObject result = response.BuildPayload(null);
		return result;
	}

	private JObject HandleShutdown(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		textToSpeech.ShutdownEngine();
		JObject result = response.BuildPayload(null);
		return result;
	}

	private JObject HandleRestart(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		// The restart happens only while IsBusy is true; otherwise the reply still reports success
		// without acting.
		if (textToSpeech.IsBusy)
		{
			textToSpeech.RestartEngine();
		}
		JObject result = response.BuildPayload(null);
		return result;
	}

	private JObject HandleDisable(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		// Shuts the engine down and restarts it before clearing Enabled, so the engine keeps
		// running while the setting says disabled.
		textToSpeech.ShutdownEngine();
		textToSpeech.RestartEngine();
		settings.Enabled = false;
		JObject result = response.BuildPayload(null);
		return result;
	}

	private JObject HandleEnable(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		settings.Enabled = true;
		JObject result = response.BuildPayload(null);
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSpeakAfkChatter(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		if (!message.Payload.TryGetValue("SpeakAfkChatter", out JToken value))
		{
			return response.BuildEvent("");
		}
		// The value is lower-cased, so "TRUE" works; any other text leaves the setting unchanged
		// but still returns a success reply.
		string text = value.Value<string>().ToLowerInvariant();
		if (text == "true")
		{
			settings.events.Speak = true;
		}
		else if (text == "false")
		{
			settings.events.Speak = false;
		}
		return response.BuildPayload(null);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSayEverything(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		if (!message.Payload.TryGetValue("SayEverything", out JToken value))
		{
			return response.BuildEvent("");
		}
		string text = value.Value<string>().ToLowerInvariant();
		if (text == "true")
		{
			settings.SayEverything = true;
		}
		else if (text == "false")
		{
			// Turning SayEverything off is refused while the allowed-voice list is empty, and the
			// setting then stays as it was.
			if (settings.allowedVoices.Count == 0)
			{
				return response.BuildEvent("This instance of Speaker.Bot does not have any whitelisted voices.");
			}
			settings.SayEverything = false;
		}
		return response.BuildPayload(null);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleGetInfo(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JObject result = new JObject
		{
			["instanceId"] = settings.InstanceId,
			["instanceName"] = settings.InstanceName,
			["os"] = HeadlessServiceHost.HostPlatform.ToString().ToLowerInvariant(),
			["version"] = HeadlessServiceHost.AppVersion.ToString()
		};
		return response.BuildPayload(result);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleGetAudioDevices(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JArray jArray = new JArray();
		// One entry per audio source, carrying its Id, its name and how many voices it has.
		foreach (AudioSource audioSource in voiceCatalog.AudioSources)
		{
			JObject jObject = new JObject();
			jObject["deviceName"] = audioSource.Id;
			jObject[""] = audioSource.Name;
			jObject["voiceCount"] = audioSource.Voices.Count;
			jArray.Add(jObject);
		}
		JObject obj = new JObject
		{
			["audioDevices"] = jArray
		};
		return response.BuildPayload(obj);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleGetStatus(SocketMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		// Every field is read straight from the settings and the engine at request time.
		JObject result = new JObject
		{
			["enabled"] = settings.Enabled,
			["sayEverything"] = settings.SayEverything,
			["notListening"] = textToSpeech.IsEnabled,
			["socketClosed"] = textToSpeech.IsBusy
		};
		return response.BuildPayload(result);
	}

	/// <summary>
	/// Runs once before first use of the type, so serializer is ready for every instance.
	/// </summary>
	static ChatSocketHost()
	{
		JsonSerializer val = new JsonSerializer();
		val.ContractResolver = new CamelCasePropertyNamesContractResolver();
		val.NullValueHandling = NullValueHandling.Ignore;
		serializer = val;
	}

	/// <summary>
	/// Each connection gets its own behavior, with the three callbacks bound to this host instance.
	/// </summary>
	private EventSocketBehavior CreateBehavior()
	{
		return new EventSocketBehavior(OnSessionOpened, OnSessionClosed, OnSessionMessage);
	}
}

/*
 * Runs a WebSocket server that takes JSON command messages from remote clients and turns them into
 * speech-service calls and settings changes. StartListening builds the server from the configured
 * address and port. It also creates an unbounded single-reader channel and starts
 * ProcessMessagesAsync as a long-running consumer. Each connection gets a WebSocketChannel from
 * CreateBehavior, which reports back through OnClientConnected, OnClientDisconnected and
 * OnClientMessage. OnClientMessage only validates and queues, so the single loop handles commands
 * one at a time, stamps each reply with the request's Id and sends it back on the sender's socket.
 * ShutdownServer completes the channel, so the loop drains what is queued and then exits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocketSharp;
using WebSocketSharp.Net.WebSockets;
using WebSocketSharp.Server;

public class RemoteControlServer
{
	private readonly AppSettings _settings;

	private readonly SpeechService _speechService;

	private readonly ProfileStore _profileStore;

	/// <summary>
	/// Backing delegate for MessageReceived; only OnMessageReceived invokes it.
	/// </summary>
	private EventHandler<Tuple<string, string>> _messageReceived;

	private WebSocketServer _server;

	/// <summary>
	/// Carries messages from the socket callbacks (writers) to ProcessMessagesAsync (the only
	/// reader); null before the first start, and set back to null when the loop ends.
	/// </summary>
	private Channel<IncomingMessage> _channel;

	public event EventHandler<Tuple<string, string>> MessageReceived
	{
		// Compare-and-swap loop: if another thread replaced _messageReceived between the read and
		// the exchange, the exchange fails and the combine is retried on the newer value, so
		// concurrent subscriptions are not lost.
		add
		{
			EventHandler<Tuple<string, string>> eventHandler = _messageReceived;
			EventHandler<Tuple<string, string>> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<Tuple<string, string>> value2 = (EventHandler<Tuple<string, string>>)CombineDelegates(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _messageReceived, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		// Same retry loop as add, so a concurrent add or remove is not overwritten.
		remove
		{
			EventHandler<Tuple<string, string>> eventHandler = _messageReceived;
			EventHandler<Tuple<string, string>> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<Tuple<string, string>> value2 = (EventHandler<Tuple<string, string>>)RemoveDelegate(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _messageReceived, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public bool IsRunning
	{
		get
		{
			// Reading _server once into a local keeps the null check and the IsListening call on
			// the same object even if ShutdownServer clears the field in between.
			WebSocketServer server = _server;
			if (server == null)
			{
				return false;
			}
			return IsServerListening(server);
		}
	}

	/// <summary>
	/// Live sessions keyed by WebSocket session ID, added on connect and removed on disconnect.
	/// </summary>
	private readonly ConcurrentDictionary<string, WebSocketChannel> _sessions = new ConcurrentDictionary<string, WebSocketChannel>();

	public RemoteControlServer(AppSettings configOptions, SpeechService speakerService, ProfileStore speakerSettings)
	{
		_settings = configOptions;
		_speechService = speakerService;
		_profileStore = speakerSettings;
	}

	public void Stop()
	{
		ShutdownServer();
	}

	private void OnMessageReceived(string source, string text)
	{
		_messageReceived?.Invoke(this, new Tuple<string, string>(source, text));
	}

	/// <summary>
	/// Returns false when a server already exists, when the address is neither "*" nor a parsable
	/// IP, or when any setup step throws; returns true once the server has started.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool StartListening()
	{
		if (_server != null)
		{
			return false;
		}
		try
		{
			LogDebug(FormatMessage("Starting Spliter on {0}:{1}", _settings.websockets.Address, _settings.websockets.Port));
			if (GetLength(_settings.websockets.Address) == 1 && GetCharAt(_settings.websockets.Address, 0) == '*')
			{
				_server = CreateServer(_settings.websockets.Port);
			}
			else
			{
				IPAddress address = null;
				if (!TryParseAddress(_settings.websockets.Address, ref address))
				{
					// _server is still null here, so a later call can try again.
					return false;
				}
				_server = CreateServerForAddress(address, _settings.websockets.Port);
			}
			LogDebug(Concat3("Started WS2 Server on ", _settings.websockets.Address, "!"));
			// The channel must exist before the endpoint is registered and the loop starts,
			// because both OnClientMessage and ProcessMessagesAsync use _channel.
			UnboundedChannelOptions options = CreateUnboundedOptions();
			SetSingleReader(options, true);
			_channel = Channel.CreateUnbounded<IncomingMessage>(options);
			_server.AddWebSocketService<WebSocketChannel>(_settings.websockets.Endpoint, CreateBehavior);
			// The returned task is discarded; the loop keeps running until the channel writer is
			// completed.
			GetTaskFactory().StartNew<Task>(ProcessMessagesAsync, TaskCreationOptions.LongRunning);
			// Connections are accepted only after the consumer loop has been scheduled.
			StartServer(_server);
		}
		catch (Exception)
		{
			// Completing the writer ends the consumer loop if it had already started.
			Channel<IncomingMessage> channel = _channel;
			if (channel != null)
			{
				channel.Writer.Complete();
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true both when no server exists and after stopping one.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool ShutdownServer()
	{
		if (_server == null)
		{
			return true;
		}
		LogDebug("Server already disconnected.");
		Channel<IncomingMessage> channel = _channel;
		if (channel != null)
		{
			// Completing the writer makes WaitToReadAsync return false once the buffered messages
			// are drained, which ends ProcessMessagesAsync.
			channel.Writer.Complete();
		}
		if (IsListening(_server))
		{
			StopListener(_server);
		}
		// Clearing the field lets StartListening create a new server later.
		_server = null;
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnClientConnected(WebSocketChannel client)
	{
		LogDebug(Concat("Connected! ID: ", GetSessionId(client)));
		// An ID that is already present keeps its first session.
		if (!_sessions.ContainsKey(GetSessionId(client)))
		{
			_sessions.TryAdd(GetSessionId(client), client);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnClientDisconnected(WebSocketChannel client)
	{
		LogDebug(Concat("Disconnected! ID: ", GetSessionId(client)));
		_sessions.TryRemove(GetSessionId(client), out var _);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnClientMessage(IWebSocketSession session, string data)
	{
		// Null or empty frames are ignored without a reply.
		if (IsNullOrEmpty(data))
		{
			return;
		}
		try
		{
			JObject json = ParseJson(data);
			// Both keys must hold JSON strings: {"Command":"StopMessage","Id":"7"} is queued, but
			// {"Command":"StopMessage","Id":7} is rejected because 7 is an Integer token.
			bool hasCommand = HasKey(json, "Command") && GetJsonType(GetJsonValue(json, "Command")) == JTokenType.String;
			bool hasId = HasKey(json, "Id") && GetJsonType(GetJsonValue(json, "Id")) == JTokenType.String;
			if (hasCommand & hasId)
			{
				IncomingMessage message = new IncomingMessage(session, json);
				_channel.Writer.TryWrite(message);
			}
			else
			{
				// The plain-text reply carries no Id, since the message may not have a usable one.
				SendText(GetWebSocket(GetContext(session)), "Invalid Command Message, Disconnecting...");
			}
		}
		catch (JsonReaderException)
		{
			SendText(GetWebSocket(GetContext(session)), "Invalid JSON, Disconnecting...");
		}
	}

	private async Task ProcessMessagesAsync()
	{
		LogDebug("Processing websocket messages...");
		// The outer wait returns false only after the writer is completed and the buffer is empty;
		// the inner TryRead loop drains every buffered message before waiting again.
		while (await _channel.Reader.WaitToReadAsync(default(CancellationToken)))
		{
			while (_channel.Reader.TryRead(out IncomingMessage message))
			{
				// Starting from an empty object means an unmatched command string, or a handler
				// that throws, still produces a reply holding just the Id.
				JObject response = NewJsonObject();
				try
				{
				switch (message._iqxaX7w9HXkAUa6nP5GkvdM91Os)
				{
				case "JoinConnection":
					response = HandleJoinConnection(message);
					break;
				case "LeaveConnection":
					response = HandleSpeak(message);
					break;
				case "SendMessage":
					response = HandleSendMessage(message);
					break;
				case "PauseMessage":
					response = HandleResume(message);
					break;
				case "PlayMessage":
					response = HandleStop(message);
					break;
				case "StopMessage":
					response = HandleReset(message);
					break;
				case "OfflineMode":
					response = HandleOfflineMode(message);
					break;
				case "OnlineMode":
					response = HandleOnlineMode(message);
					break;
				case "MuteChatBot":
					response = HandleSpeakToggle(message);
					break;
				case "SayEverything":
					response = HandleSayEverything(message);
					break;
				}
				}
				catch (Exception ex)
				{
					// A handler exception is logged and the loop continues with the next message.
					LogDebug(Concat("Invalid command data: ", ex.Message));
				}
				// Echoing the request Id lets the client match each reply to its request.
				SetJsonValue(response, "Id", message._tnNdLkauJY8vIZ9xFquTwRUvxWF);
				SendText(message._v2PPUvsUe35UdDFsJqBIhhhbbDP, response.ToString(Formatting.None));
			}
		}
		// The channel is set to null only after the reader has finished, which marks the end of
		// the loop.
		_channel = null;
		LogDebug("Stopped processing websocket messages.");
	}

	/// <summary>
	/// Ignores the request content and returns a fixed list of strings under "Thread" in the data
	/// passed to _vVNaF0R1snvyZjlp3scnHqnHvNr.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleJoinConnection(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JObject data = NewJsonObject();
		List<string> list = new List<string>
		{
			"Requested Join Connection", "SendMessage", "PauseMessage", "OBS Disabled", "StopMessage", "Mute Global Enabled", "Say Everything Disabled", "Speak Message Enabled", "'ViewerOne' Added As Trusted", "'ViewerTwo' Added As Trusted",
			"Client joined channel, Username: 'ViewerTwo'."
		};
		SetJsonValue(data, "Thread", ToJsonArray(list));
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(data);
	}

	/// <summary>
	/// Checks Username and Message, optionally filters words, resolves a profile and a voice, then
	/// speaks. Each failed check returns early through _f6Jc7GrWOImIsz7HU1NVXhS9QVN with its own
	/// text.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSpeak(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JToken profileToken = null;
		JToken textToken = null;
		if (!TryGetJsonValue(message._KHJVwydkieoLlPvblwiMrDglBe, "Username", ref profileToken))
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Username property missing in the Json data.");
		}
		if (!TryGetJsonValue(message._KHJVwydkieoLlPvblwiMrDglBe, "Message", ref textToken))
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Message property missing in the Json data.");
		}
		string profileName = profileToken.Value<string>();
		string text = textToken.Value<string>();
		if (IsNullOrEmpty(profileName))
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Username is empty!");
		}
		if (IsNullOrEmpty(text))
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Message is empty!");
		}
		JToken filterToken = null;
		// Filtering runs only when Leveled is present and true, the filter mode is non-zero and
		// the bad-word list is non-empty.
		if (TryGetJsonValue(message._KHJVwydkieoLlPvblwiMrDglBe, "Leveled", ref filterToken) && filterToken.Value<bool>() && (int)_settings.BadWordFilter != 0 && _settings.badWords.Count > 0)
		{
			// Words are split on single spaces and compared as they stand, so punctuation stays
			// attached to the word it follows.
			string[] array = SplitWords(text, new char[1] { ' ' });
			List<string> list = new List<string>();
			for (int i = 0; i < array.Length; i++)
			{
				string word = array[i];
				if (!_settings.badWords.Contains(word))
				{
					list.Add(word);
				}
				else if (_settings.BadWordFilter == ProfanityFilterMode.YeetAll)
				{
					return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Message failed bad word filter!");
				}
			}
			text = JoinWith(" ", list);
		}
		// The profile is looked up by the Username value.
		SpeechProfile profile = _profileStore.FindProfileByName(profileName);
		if (profile == null)
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Profile not found!");
		}
		PlaybackSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Profile has no voice!");
		}
		// The device comes from the profile's AudioDevice and the configured text-to-speech
		// DeviceGuid.
		Guid? audioDevice = _6jP1WEAMXP4jzW7escrSBxyipap.CoalesceGuid(profile.AudioDevice, _settings.textToSpeech.DeviceGuid);
		AudioRequest request = new AudioRequest
		{
			_G1FkSwVOBTEfMKp2XFbpZArHgRb = voice,
			_P7SjFjodCEYHn5ckdHJRlvGNXJs = message._tnNdLkauJY8vIZ9xFquTwRUvxWF,
			_BTqcrUEvBU7eLIegmchL19SacpBA = text
		};
		try
		{
			_speechService.SpeakText(text, voice, audioDevice, request);
		}
		catch (SpeechException)
		{
			LogDebug(Concat3(voice.Name, ": ", message._tnNdLkauJY8vIZ9xFquTwRUvxWF));
			OnMessageReceived("Username Filter", Concat3(voice.Name, " -> ", message._tnNdLkauJY8vIZ9xFquTwRUvxWF));
			return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN(Concat(voice.Name, " failed bad word filter!"));
		}
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// Calls _Exco4M1R5Uu5DzmMsfed6b8uufe on the speech service and always builds a reply through
	/// _vVNaF0R1snvyZjlp3scnHqnHvNr.
	/// </summary>
	private JObject HandleSendMessage(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		_speechService._Exco4M1R5Uu5DzmMsfed6b8uufe();
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	private JObject HandleResume(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		_speechService.Resume();
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	private JObject HandleStop(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		_speechService.Stop();
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// Reset is called only while the service reports IsSpeaking; otherwise nothing changes.
	/// </summary>
	private JObject HandleReset(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		if (_speechService.IsSpeaking)
		{
			_speechService.Reset();
		}
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// Playback is stopped and reset before Enabled is cleared.
	/// </summary>
	private JObject HandleOfflineMode(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		_speechService.Stop();
		_speechService.Reset();
		_settings.Enabled = false;
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	private JObject HandleOnlineMode(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		_settings.Enabled = true;
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// With no Enable key, nothing changes and the reply is built with
	/// _vVNaF0R1snvyZjlp3scnHqnHvNr. The value is lowercased, so a JSON boolean true (text "True")
	/// or the string "TRUE" both match "true"; any other text is rejected.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSpeakToggle(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JToken value = null;
		if (TryGetJsonValue(message._KHJVwydkieoLlPvblwiMrDglBe, "Enable", ref value))
		{
			string text = ToLowerInvariant(value.Value<string>());
			if (AreEqual(text, "true"))
			{
				_settings.events.Speak = true;
			}
			else if (AreEqual(text, "false"))
			{
				_settings.events.Speak = false;
			}
			else
			{
				return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Invalid value! (true/false)");
			}
		}
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// Same parsing as HandleSpeakToggle, but turning SayEverything off is refused when no speaking
	/// commands are configured, and the setting stays as it was.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private JObject HandleSayEverything(IncomingMessage message)
	{
		ResponseBuilder response = new ResponseBuilder(message);
		JToken value = null;
		if (TryGetJsonValue(message._KHJVwydkieoLlPvblwiMrDglBe, "Enable", ref value))
		{
			string value2 = ToLowerInvariant(value.Value<string>());
			if (AreEqual(value2, "true"))
			{
				_settings.SayEverything = true;
			}
			else if (AreEqual(value2, "false"))
			{
				if (_settings.speakingCommands.Count == 0)
				{
					return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("No speaking commands configured!");
				}
				_settings.SayEverything = false;
			}
			else
			{
				return response._f6Jc7GrWOImIsz7HU1NVXhS9QVN("Invalid value! (true/false)");
			}
		}
		return response._vVNaF0R1snvyZjlp3scnHqnHvNr(null);
	}

	/// <summary>
	/// Factory passed to AddWebSocketService; the server calls it for each new session, and every
	/// session is wired to this instance's callbacks.
	/// </summary>
	private WebSocketChannel CreateBehavior()
	{
		return new WebSocketChannel(OnClientConnected, OnClientDisconnected, OnClientMessage);
	}

	/// <summary>
	/// These static members each wrap one framework call or string operator.
	/// </summary>
	internal static Delegate CombineDelegates(Delegate a, Delegate b)
	{
		return Delegate.Combine(a, b);
	}

	internal static Delegate RemoveDelegate(Delegate source, Delegate value)
	{
		return Delegate.Remove(source, value);
	}

	internal static bool IsServerListening(WebSocketServer server)
	{
		return server.IsListening;
	}

	internal static string FormatMessage(string format, object arg0, object arg1)
	{
		return string.Format(format, arg0, arg1);
	}

	internal static void LogDebug(string text)
	{
		Log.Debug(text);
	}

	internal static int GetLength(string text)
	{
		return text.Length;
	}

	internal static char GetCharAt(string text, int index)
	{
		return text[index];
	}

	internal static WebSocketServer CreateServer(int port)
	{
		return new WebSocketServer(port);
	}

	internal static bool TryParseAddress(string text, ref IPAddress address)
	{
		return IPAddress.TryParse(text, out address);
	}

	internal static WebSocketServer CreateServerForAddress(IPAddress address, int port)
	{
		return new WebSocketServer(address, port);
	}

	internal static string Concat3(string a, string b, string c)
	{
		return a + b + c;
	}

	internal static UnboundedChannelOptions CreateUnboundedOptions()
	{
		return new UnboundedChannelOptions();
	}

	internal static void SetSingleReader(ChannelOptions options, bool value)
	{
		options.SingleReader = value;
	}

	internal static TaskFactory GetTaskFactory()
	{
		return Task.Factory;
	}

	internal static void StartServer(WebSocketServer server)
	{
		server.Start();
	}

	internal static bool IsListening(WebSocketServer server)
	{
		return server.IsListening;
	}

	internal static void StopListener(WebSocketServer server)
	{
		server.Stop();
	}

	internal static string GetSessionId(WebSocketBehavior behavior)
	{
		return behavior.ID;
	}

	internal static string Concat(string a, string b)
	{
		return a + b;
	}

	internal static bool IsNullOrEmpty(string text)
	{
		return string.IsNullOrEmpty(text);
	}

	internal static JObject ParseJson(string json)
	{
		return JObject.Parse(json);
	}

	internal static bool HasKey(JObject json, string key)
	{
		return json.ContainsKey(key);
	}

	internal static JToken GetJsonValue(JObject json, string key)
	{
		return json[key];
	}

	internal static JTokenType GetJsonType(JToken token)
	{
		return token.Type;
	}

	internal static WebSocketContext GetContext(IWebSocketSession session)
	{
		return session.Context;
	}

	internal static WebSocket GetWebSocket(WebSocketContext context)
	{
		return context.WebSocket;
	}

	internal static void SendText(WebSocket socket, string text)
	{
		socket.Send(text);
	}

	internal static JObject NewJsonObject()
	{
		return new JObject();
	}

	/// <summary>
	/// Serializes any object, here a list of strings, into a JSON array.
	/// </summary>
	internal static JArray ToJsonArray(object value)
	{
		return JArray.FromObject(value);
	}

	internal static void SetJsonValue(JObject json, string key, JToken value)
	{
		json[key] = value;
	}

	internal static bool TryGetJsonValue(JObject json, string key, ref JToken value)
	{
		return json.TryGetValue(key, out value);
	}

	internal static string[] SplitWords(string text, char[] separators)
	{
		return text.Split(separators);
	}

	internal static string JoinWith(string separator, IEnumerable<string> values)
	{
		return string.Join(separator, values);
	}

	internal static string ToLowerInvariant(string text)
	{
		return text.ToLowerInvariant();
	}

	/// <summary>
	/// Ordinal, case-sensitive comparison, which is why the callers lowercase their input first.
	/// </summary>
	internal static bool AreEqual(string a, string b)
	{
		return a == b;
	}
}

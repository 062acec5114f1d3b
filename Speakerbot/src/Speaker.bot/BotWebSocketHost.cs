/*
 * Runs a WebSocket server that lets connected clients send JSON commands to control speech and
 * receive the application's published events. Text from each session is checked in
 * OnSessionMessage and queued on an inbound channel. ProcessCommandsAsync handles those commands
 * one at a time, dispatches each by request name to a handler, and sends the handler's JSON back
 * with the request id attached. Dispatcher events, including the speech lifecycle events
 * republished by the constructor, go onto an outbound channel that SendEventsAsync forwards to
 * every open session. StartServer must run first because it creates both channels and their reader
 * tasks, and StopServer completes the channels so those tasks end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using System.Windows.Forms;
using WebSocketSharp.Server;
using Speaker.bot.Services.Events.Models;

public class BotWebSocketHost
{
    /// <summary>
    /// One serializer is shared by all instances. The static constructor builds it with camel-case
    /// property names and with null values left out, and GetEvents uses it when serializing the
    /// event list.
    /// </summary>
    private static readonly JsonSerializer Serializer;
    
    private readonly TtsSettings _settings;
    private readonly SpeechService _speechService;
    private readonly SpeakerPersistence _presetStore;
    private readonly EventDispatcher _eventDispatcher;

    /// <summary>
    /// Carries a (source, text) pair for status notices raised on server start and stop, on new
    /// sessions and on Speak outcomes.
    /// </summary>
    public event EventHandler<Tuple<string, string>> MessageReceived;
    
    /// <summary>
    /// Null whenever no server is running. StartServer refuses to start while it is set, and
    /// StopServer clears it so a later start builds a fresh server.
    /// </summary>
    private WebSocketServer _server;
    
    public bool IsListening => 
        _server?.IsListening == true;
    
    /// <summary>
    /// Open sessions keyed by session ID. The open and close callbacks add and remove entries, and
    /// SendEventsAsync reads the values to fan out each event.
    /// </summary>
    private readonly ConcurrentDictionary<string, EventSocketBehavior> 
        _sessions = new ConcurrentDictionary<string, EventSocketBehavior>();
    
    /// <summary>
    /// A new channel is created on every successful start. Only ProcessCommandsAsync reads it,
    /// which is why SingleReader is set.
    /// </summary>
    private Channel<SocketMessage> _inboundChannel;
    
    /// <summary>
    /// A new channel is created on every successful start. Only SendEventsAsync reads it, which is
    /// why SingleReader is set.
    /// </summary>
    private Channel<EventEnvelope2> _outboundChannel;
    
    public BotWebSocketHost(TtsSettings settings,
        SpeechService speechService,
        SpeakerPersistence presetStore,
        EventDispatcher eventDispatcher)
    {
        this._settings = settings;
        this._speechService = speechService;
        this._presetStore = presetStore;
        this._eventDispatcher = eventDispatcher;
        // The subscription is made before any server exists, so events can arrive while the host
        // is stopped. OnEventReceived drops them in that case.
        _eventDispatcher.EventReceived += OnEventReceived;

        // What is spoken goes onto the event bus (nothing else in the program publishes to it), for the subscribed sessions.
        _speechService.SpeechQueued += (s, clip) => PublishSpeech(EventType.TextToSpeechTextQueued, clip);
        _speechService.SpeechRendered += (s, clip) => PublishSpeech(EventType.TextToSpeechEngineProcessed, clip);
        _speechService.SpeechStarted += (s, clip) => PublishSpeech(EventType.TextToSpeechPlaying, clip);
        _speechService.SpeechFinished += (s, clip) => PublishSpeech(EventType.TextToSpeechFinished, clip);
        _speechService.SpeechCancelled += (s, clip) => PublishSpeech(EventType.TextToSpeechDeleted, clip);
        _speechService.SpeechFailed += (s, clip) => PublishSpeech(EventType.TextToSpeechError, clip);
        // Only two states produce an event: Speaking maps to started-speaking and Waiting maps to
        // stopped-speaking. Every other state is ignored.
        _speechService.StateChanged += (s, state) =>
        {
            if (state == Speaker.Enums.State.Speaking || state == Speaker.Enums.State.Waiting)
                _eventDispatcher.Publish(state == Speaker.Enums.State.Speaking ? EventType.ApplicationStartedSpeaking : EventType.ApplicationStoppedSpeaking, new { state = state.ToString() });
        };
    }

    /// <summary>
    /// Every speech lifecycle event carries the same shape: clip id, text, voice name and exception
    /// text, which is null-like for clips that did not fail.
    /// </summary>
    private void PublishSpeech(EventType type, VoiceClip clip) =>
        _eventDispatcher.Publish(type, new { id = clip.Id, text = clip.Text, voice = clip.VoiceName, error = clip.ExceptionText });
    
    public void Shutdown()
    {
        StopServer();
    }

    private void RaiseMessage(string source, string message)
    {
        MessageReceived?.Invoke(this, new Tuple<string, string>(source, message));
    }
    
    public bool StartServer()
    {
        if (_server != null)
            return false;

        try
        {
            Log.Debug(
                $"[WS] Starting WebSocket server on {_settings.websockets.Address }:{ _settings.websockets.Port}");

            if (_settings.websockets.Address.Length == 1 && _settings.websockets.Address[0] == '*')
            {

                _server = new WebSocketServer(_settings.websockets.Port);

            }
            else if (IPAddress.TryParse(_settings.websockets.Address, out var address))
            {
                _server = new WebSocketServer(address, _settings.websockets.Port);
            }
            else
            {
                Log.Debug(Module.q<string>(-1670601344) + _settings.websockets.Address + Module.r<string>(1896822454));

                _server = new WebSocketServer(_settings.websockets.Port);
            }

             // Each connection gets its own EventSocketBehavior, which calls back into this host
             // when the connection opens, closes or receives a message.
             _server.AddWebSocketService<EventSocketBehavior>(_settings.websockets.Endpoint,
                () => new EventSocketBehavior(
                    OnSessionOpened,
                     OnSessionClosed,
                     OnSessionMessage));

            UnboundedChannelOptions inboundOptions = new UnboundedChannelOptions();
            inboundOptions.SingleReader = true;
            
            _inboundChannel = Channel.CreateUnbounded<SocketMessage>(inboundOptions);

            UnboundedChannelOptions outboundOptions = new UnboundedChannelOptions();
            outboundOptions.SingleReader = true;
            
            _outboundChannel = Channel.CreateUnbounded<EventEnvelope2>(outboundOptions);

            // Both channels are created before these tasks start, because each task copies its
            // channel field once on entry and loops only on that copy.
            Task.Factory.StartNew(ProcessCommandsAsync, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(SendEventsAsync, TaskCreationOptions.LongRunning);
            
            _server.Start();
            RaiseMessage(Module.t<string>(102757686), Module.q<string>(-632063425));
        }
        catch (Exception ex)
        {
            // On failure the server reference is cleared and any existing channels are completed,
            // so reader tasks already started can finish. The null-conditional skips a channel
            // that was never created.
            Log.Error(ex, "[WS] Failed to start WebSocket server");
            _server = null;
            _inboundChannel?.Writer.TryComplete();
            _outboundChannel?.Writer.TryComplete();
            return false;
        }
        return true;
    }
    
    public bool StopServer()
    {
        // Stopping when the server was never started, or is already stopped, does nothing and
        // still reports success.
        if (_server == null)
        {
            return true;
        }

        Log.Debug(Module.r<string>(-269042081));

        // The stop notice is raised only if the server was actually listening. The reference is
        // cleared and the channels are completed either way.
        if (_server.IsListening)
        {
            _server.Stop();
            RaiseMessage(Module.t<string>(102757686), Module.r<string>(-178581243));
        }

        _server = null;
        // Completing the writers makes each reader's WaitToReadAsync return false once the
        // buffered items are drained, which ends both loops.
        _inboundChannel?.Writer.TryComplete();
        _outboundChannel?.Writer.TryComplete();
        return true;
    }

    
    private void OnEventReceived(object sender,
        EventEnvelope envelope)
    {
        // Events are dropped while the server is down or nobody is connected, so nothing builds up
        // in the unbounded outbound channel.
        if (!IsListening)
            return;
        
        if (_sessions.Count == 0)
            return;
        
        // The dispatcher's envelope is copied into an EventEnvelope2 that holds only its
        // descriptor and data, for sending over the socket.
        EventEnvelope2 eventData = 
            new EventEnvelope2()
            {
                Event = envelope.Descriptor,
                Data = envelope.Data,
            };
        
        _outboundChannel.Writer.TryWrite(eventData);

    }
    
    /// <summary>
    /// Net Sender
    /// </summary>
    private async Task SendEventsAsync()
    {
        Log.Debug(Module.q<string>(1510228476));

        // The local copy lets this loop keep draining its own channel even after a restart assigns
        // a new channel to the field.
        Channel<EventEnvelope2> channel = _outboundChannel;

        // This is a wait-then-drain loop. WaitToReadAsync resumes when items exist and returns
        // false only when the writer is completed and the channel is empty.
        while (await channel.Reader.WaitToReadAsync())
        {
            while (channel.Reader.TryRead(out EventEnvelope2 eventData))
            {
                // Each event goes to every session in the dictionary at that moment. Enumerating a
                // ConcurrentDictionary tolerates sessions being added or removed while it runs.
                foreach (EventSocketBehavior session in _sessions.Values)
                {
                    session.ForwardEvent(eventData);
                }
            }
        }

        // The field is cleared only if it still refers to this loop's channel, so a channel
        // created by a newer start is left in place.
        if (_outboundChannel == channel)
            _outboundChannel = null;
        Log.Debug(Module.t<string>(1858131293));
    }
    
    /// <summary>
    /// Command Processor
    /// </summary>
    private async Task ProcessCommandsAsync()
    {
        Log.Debug(Module.q<string>(570061092));

        // This uses the same local-copy and wait-then-drain pattern as SendEventsAsync, with a
        // single reader processing commands in arrival order.
        Channel<SocketMessage> channel = _inboundChannel;

        while (await channel.Reader.WaitToReadAsync())
        {
            while (channel.Reader.TryRead(out SocketMessage command))
            {
                // If a handler or the reply send throws, the error is logged and only that command
                // is skipped. The loop then goes on to the next one.
                try
                {
                // A request name that matches no branch leaves this empty object as the reply, so
                // the client gets only its id back.
                JObject response = new JObject();
                string request = command.Name;

                // Request names are matched by exact, case-sensitive string equality. Disable and
                // Enable each accept two names, and ChangeSubscriptions serves two names with
                // opposite flags.
                if (request == Module.q<string>(-930271901))
                    response = Speak(command);
                else if (request == Module.q<string>(963543232))
                    response = Pause(command);
                else if (request == Module.r<string>(946790718))
                    response = Resume(command);
                else if (request == Module.s<string>(-532551161))
                    response = ClearQueue(command);
                else if (request == Module.s<string>(683416392))
                    response = Stop(command);
                else if (request == Module.s<string>(1112107538) || request == Module.q<string>(1526805712))
                    response = Disable(command);
                else if (request == Module.p<string>(1471485143) || request == Module.q<string>(-1130109842))
                    response = Enable(command);
                else if (request == Module.t<string>(81589233))
                    response = SetEventsSpeak(command);
                else if (request == Module.s<string>(378825344))
                    response = SetSayEverything(command);
                else if (request == Module.t<string>(2067987841))
                    response = GetInfo(command);
                else if (request == Module.q<string>(-1988483927))
                    response = GetVoices(command);
                else if (request == Module.t<string>(2034864175))
                    response = GetEvents(command);
                else if (request == Module.s<string>(448931229))
                    response = ChangeSubscriptions(command, true);
                else if (request == Module.q<string>(1549576690))
                    response = ChangeSubscriptions(command, false);
                else if (request == Module.q<string>(530712878))
                    response = ListRequests(command);

                // The client's id is added to every reply so the client can pair responses with
                // requests. The reply is sent compact on the socket the command came from.
                response[Module.t<string>(455309459)] = command.Id;
                command.Socket.Send(response.ToString(Formatting.None));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "[WS] Command processing failed");
                }
            }
        }

        if (_inboundChannel == channel)
            _inboundChannel = null;
        Log.Debug(Module.t<string>(953298430));
    }
    
    private void OnSessionOpened(EventSocketBehavior session)
    {
        // A new connection is logged and announced with its remote address and session ID before
        // it is registered.
        Log.Debug(Module.t<string>(-53720734) + session.ID);
        RaiseMessage(Module.p<string>(1361456168), string.Format(Module.p<string>(1432792140), session.Context.UserEndPoint.Address, session.ID));
        // A session ID that is already registered keeps its existing entry.
        if (_sessions.ContainsKey(session.ID))
            return;
        _sessions.TryAdd(session.ID, session);
    }
    
    private void OnSessionClosed(EventSocketBehavior session)
    {
        Log.Debug(Module.q<string>(-1729623665) + session.ID);

        // Removing an ID that is not present does nothing, so a repeated close is harmless.
        _sessions.TryRemove(session.ID, out EventSocketBehavior _);
    }
    
    private void OnSessionMessage(IWebSocketSession session, string message)
    {
        // Empty or null frames are ignored without any reply.
        if (string.IsNullOrEmpty(message))
            return;

        try
        {
            // Only validation and queueing happen on the socket's receive path. The work itself
            // runs later in ProcessCommandsAsync.
            JObject jObject = JObject.Parse(message);

            // Both the request field and the id field must be present and must be JSON strings. A
            // numeric id, for example, fails hasId and gets the error reply without being queued.
            bool hasRequest = jObject.ContainsKey(Module.t<string>(1131859294)) && jObject[Module.q<string>(1765991867)].Type == JTokenType.String;
            bool hasId = jObject.ContainsKey(Module.s<string>(1759172175)) && jObject[Module.p<string>(1150473269)].Type == JTokenType.String;

            if (!(hasRequest & hasId))
            {
                session.Context.WebSocket.Send(Module.p<string>(844270371));
                return;
            }
            
            SocketMessage command = new SocketMessage(session, jObject);
            _inboundChannel.Writer.TryWrite(command);

        }
        catch (JsonReaderException)
        {
            // Only malformed JSON is caught here, and it gets its own error reply. Other
            // exceptions are not handled at this point.
            session.Context.WebSocket.Send(Module.t<string>(-334467899));
        }
    }

    private JObject GetEvents(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        EventSubscriptions subscription = new EventSubscriptions();
        // The reply holds the registry's full list of available events, serialized with the shared
        // camel-case serializer.
        subscription.Events = EventDescriptorRegistry.AvailableEvents;
        
        return response.BaseEventFormat(JObject.FromObject(subscription, Serializer));
    }

    private JObject ChangeSubscriptions(SocketMessage command, bool subscribe = true)
    {
        ResponseBuilder response = new ResponseBuilder(command);
        List<EventType> events = new List<EventType>();
        // The payload is read as EventSubscriptions, whose Events maps a category key to a list of
        // event names. A missing payload object or a missing Events map each produce their own
        // error reply.
        EventSubscriptions request = command.Payload.ToObject<EventSubscriptions>();

        if (request == null)
        {
            return response.BuildEvent(Module.t<string>(778393530));
        }

        if (request.Events == null)
        {
            return response.BuildEvent(Module.p<string>(505424504));
        }

        // If any category key matches one special name, ignoring case, every event type in the
        // registry map is selected and the per-category lists are not consulted.
        if (request.Events.Keys.Any(key => string.Equals(key, Module.t<string>(185603516), StringComparison.OrdinalIgnoreCase)))
        {
            foreach (EventType eventType in EventDescriptorRegistry.EventMap.Values)
            {
                // The All check keeps each EventType in the list only once, even when several map
                // keys lead to the same type.
                if (events.All(existing => existing != eventType))
                    events.Add(eventType);
            }
        }
        else
        {
            foreach (string key in request.Events.Keys)
            {
                if (!request.Events.TryGetValue(key, out List<string> names))
                    continue;

                // A list that contains the special entry selects every map key whose category
                // equals this key, ignoring case.
                if (names.Contains(Module.r<string>(-1996652522)))
                {
                    foreach (Tuple<string, string> entry in EventDescriptorRegistry.EventMap.Keys.Where(item => string.Equals(item.Item1, key, StringComparison.OrdinalIgnoreCase)))
                    {
                        EventType eventType = EventDescriptorRegistry.EventMap[entry];
                        if (events.All(existing => existing != eventType))
                            events.Add(eventType);
                    }
                }
                else
                {
                    // Each name is otherwise looked up by the lowercased (category, name) pair,
                    // and pairs not in the map are skipped without error. For example, key "Tts"
                    // with name "Played" is looked up as ("tts", "played").
                    foreach (string name in names)
                    {
                        if (!EventDescriptorRegistry.EventMap.TryGetValue(
                                Tuple.Create(key.ToLowerInvariant(), name.ToLowerInvariant()), out EventType eventType))
                            continue;

                        if (events.All(existing => existing != eventType))
                            events.Add(eventType);
                    }
                }
            }
        }

        // The resolved list and the flag go to the connection's server-side subscriptions. The
        // reply echoes the Events map as the client sent it, not the resolved types.
        command.Server.UpdateSubscriptions(events, subscribe);

        JObject jObject2 = new JObject();
        jObject2[Module.s<string>(44407591)] = JObject.FromObject(request.Events);

        return response.BaseEventFormat(jObject2);
    }
    
    private JObject ListRequests(SocketMessage command)
    {
        var response = new ResponseBuilder(command);

        JObject jObject2 = new JObject();
        // This fixed list of request names is built separately from the dispatch chain in
        // ProcessCommandsAsync, so adding a request means updating both places.
        jObject2[Module.r<string>(1000489782)] = JArray.FromObject(
            new List<string>
            {
                Module.p<string>(648096448), Module.s<string>(-103860015), Module.s<string>(1829278060), Module.r<string>(2089099969),
                Module.p<string>(1453651150), Module.p<string>(130910651), Module.t<string>(2129665218), Module.s<string>(20240083),
                Module.q<string>(-2093048204), Module.t<string>(81589233), Module.q<string>(-1329947783), Module.q<string>(308103959),
                Module.p<string>(344918567), Module.r<string>(-1914660329), Module.t<string>(2067987841), Module.s<string>(-486612784),
            });

        return response.BaseEventFormat(jObject2);
    }
    
    private JObject Speak(SocketMessage command)
    {
        var response = new ResponseBuilder(command);

        JToken voiceToken;
        // The voice key and the message key must both be present and must then convert to
        // non-empty strings. Each failure returns its own error reply.
        if (!command.Payload.TryGetValue(Module.s<string>(-1592195272), out voiceToken))
        {
            return response.BuildEvent(Module.r<string>(2142799033));
        }

        JToken messageToken;
        if (!command.Payload.TryGetValue(Module.s<string>(-524495325), out messageToken))
        {
            return response.BuildEvent(Module.q<string>(1706969546));
        }

        string voiceName = voiceToken.Value<string>();
        string message = messageToken.Value<string>();

        if (string.IsNullOrEmpty(voiceName))
            return response.BuildEvent(Module.q<string>(-1149783949));

        if (string.IsNullOrEmpty(message))
            return response.BuildEvent(Module.q<string>(-1408644211));

        // Filtering runs only when the payload asks for it, the mode is not Disabled and the
        // bad-word list is non-empty. The message is split on single spaces and each whole word is
        // compared ignoring case. YeetAll rejects the whole message on the first match, and any
        // other mode drops matched words and rejoins the rest. For example, with "darn" in the
        // list, "oh darn it" keeps "oh" and "it", but "darn!" survives because the punctuation
        // breaks the whole-word match.
        if (command.Payload.TryGetValue(Module.r<string>(-2013589812), out JToken filterToken) && filterToken.Value<bool>()
            && _settings.BadWordFilter != ProfanityFilterMode.Disabled && _settings.badWords.Count > 0)
        {
            List<string> words = new List<string>();
            string[] parts = message.Split(' ');
            
            for (int index = 0;
                 index < parts.Length;
                 index++)
            {
                string word = parts[index];

                if (_settings.badWords.Any(badWord => string.Equals(badWord, word, StringComparison.OrdinalIgnoreCase)))
                {
                    if (_settings.BadWordFilter == ProfanityFilterMode.YeetAll)
                        return response.BuildEvent(Module.s<string>(-152195031));
                    continue;
                }

                words.Add(word);
            }

            message = string.Join(Module.r<string>(-2013396875), words);
        }

        // The voice name is resolved to a stored speaker, and a random voice is picked from it, so
        // repeated requests can use different voices.
        DeviceModel preset = _presetStore.FindSpeakerByName(voiceName);
        if (preset == null)
            return response.BuildEvent(Module.q<string>(-2008158034));

        VoicePreset voice = preset.GetRandomVoice();
        if (voice == null)
            return response.BuildEvent(Module.r<string>(146693272));

        Guid? deviceGuid =
            RandomTokenGenerator.CoalesceGuid(preset.AudioDevice,
                _settings.textToSpeech.DeviceGuid);

        bool interrupt = false;
        if (command.Payload.TryGetValue(Module.s<string>(-292406801), out JToken interruptToken))
            interrupt = interruptToken.Value<bool>();

        // The request id is stored as Caption and the filtered message as Label on the report
        // passed to SpeakText.
        var request = new CompactReport
        {
            Target = voice,
            Caption = command.Id,
            Label = message,
        };

        try
        {
            // SpeakText returns the id of the queued speech. The reply reports that id along with
            // the filtered text and the rate, volume and pitch of the voice actually chosen.
            Guid speechId = _speechService.SpeakText(
                message, voice, deviceGuid,
                request);
            
            var result = new JObject();

            result[Module.t<string>(-1261383206)] = speechId;
            result[Module.s<string>(-1586536075)] = message;
            result[Module.p<string>(-448536067)] = voice.Name;
            result[Module.s<string>(1991260699)] = voice.Rate;
            result[Module.q<string>(2047623107)] = voice.Volume;
            result[Module.r<string>(-1032377753)] = voice.Pitch;
            
            RaiseMessage(Module.s<string>(1697122126), string.Format(Module.q<string>(1847785166), 
                voiceName, 
                voice.Name,
                voice.Rate,
                voice.Pitch,
                voice.Volume,
                command.Id,
                message));
            
            return response.BaseEventFormat(result);
        }
        catch (SuffixedException)
        {
            // A SuffixedException from SpeakText does not propagate. It is logged, announced and
            // returned to the client as an error reply that names the voice.
            Log.Debug(voice.Name + Module.p<string>(-894385892) + command.Id);

            RaiseMessage(Module.q<string>(105169147), voice.Name + Module.s<string>(214446066) + command.Id);
            
            return response.BuildEvent(voice.Name + Module.p<string>(-1251065752));
        }
    }

    private JObject Pause(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        // Pause, Resume and ClearQueue only forward to the speech service and always return an
        // empty success reply.
        _speechService.Pause();

        return response.BaseEventFormat(null);
    }

    private JObject Resume(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        _speechService.Resume();
        return response.BaseEventFormat(null);
    }

    private JObject ClearQueue(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        _speechService.ClearQueue();
        return response.BaseEventFormat(null);
    }

    private JObject Stop(SocketMessage command)
    {
        var response = new ResponseBuilder(command);

        // StopSpeaking is called only when something is speaking. The queue is left untouched,
        // unlike Disable.
        if (_speechService.IsSpeaking)
            _speechService.StopSpeaking();
        return response.BaseEventFormat(null);
    }
    
    private JObject Disable(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        // The queue is cleared before stopping, so the clip that is cut off is not followed by the
        // next queued one. Speech is then marked disabled in the settings.
        _speechService.ClearQueue();
        _speechService.StopSpeaking();

        _settings.Enabled = false;
        
        return response.BaseEventFormat(null);
    }

    private JObject Enable(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        // Enable only sets the flag. It does not restart or requeue anything that Disable cleared.
        _settings.Enabled = true;
        
        return response.BaseEventFormat(null);
    }
    
    private JObject SetEventsSpeak(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        if (!command.Payload.TryGetValue(Module.p<string>(989967332), out JToken stateToken))
        {
            return response.BuildEvent(Module.p<string>(-1233231759));
        }

        // The value is lowercased so matching ignores case. A null or unrecognized value leaves
        // the setting unchanged but still returns a success reply.
        string state = stateToken.Value<string>()?.ToLowerInvariant();

        if (state == Module.t<string>(632042341))
        {
            _settings.events.Speak = true;
        }
        else if (state == Module.p<string>(2042172919))
        {
            _settings.events.Speak = false;
        }
        
        return response.BaseEventFormat(null);
    }
    
    private JObject SetSayEverything(SocketMessage command)
    {
        var response = new ResponseBuilder(command);
        
        if (!command.Payload.TryGetValue(Module.r<string>(737575913), out JToken stateToken))
        {
            return response.BuildEvent(Module.t<string>(-283831744));
        }

        // The value is lowercased before matching. A value that matches neither state changes
        // nothing and still returns a success reply.
        string state = stateToken.Value<string>()?.ToLowerInvariant();

        if (state == Module.t<string>(-594960602))
        {
            _settings.SayEverything = true;
        }
        else if (state == Module.s<string>(278892754))
        {
            // Turning say-everything off is refused while no speaking commands are configured.
            if (_settings.speakingCommands.Count == 0)
                return response.BuildEvent(Module.q<string>(1569250797));

            _settings.SayEverything = false;
        }

        return response.BaseEventFormat(null);
    }

    private JObject GetInfo(SocketMessage command)
    {
        var response = new ResponseBuilder(command);

        var result = new JObject();

        result[Module.r<string>(1088256363)] = _settings.InstanceId;
        result[Module.s<string>(457852984)] = _settings.InstanceName;
        
        result[Module.p<string>(-1910923493)] = Application.ProductVersion;
        // The OS platform is reported in lowercase along with the instance id, the instance name
        // and the product version.
        result[Module.r<string>(932740622)] = EnvironmentHelper.GetOsPlatform().ToString().ToLowerInvariant();
        
        return response.BaseEventFormat(result);
    }

    private JObject GetVoices(SocketMessage command)
    {
        var response = new ResponseBuilder(command);

        var presets = new JArray();

        JObject result;
        // The reply has one entry per stored speaker with its id, name and voice count. An empty
        // store yields an empty array.
        foreach (DeviceModel preset in _presetStore.Speakers)
        {
            result = new JObject();

            result[Module.r<string>(-1456581751)] = preset.Id;
            result[Module.r<string>(-854150334)] = preset.Name;
            result[Module.s<string>(-931415602)] = preset.Voices.Count;
            
            presets.Add(result);
        }

        result = new JObject();
        result[Module.t<string>(1109776850)] = presets;
        return response.BaseEventFormat(result);
    }
    
    /// <summary>
    /// The static constructor runs once before first use and sets up the shared serializer for
    /// every instance.
    /// </summary>
    static BotWebSocketHost()
    {
        JsonSerializer jsonSerializer = new JsonSerializer();
        jsonSerializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
        jsonSerializer.NullValueHandling = NullValueHandling.Ignore;
        Serializer = jsonSerializer;
    }
    
}

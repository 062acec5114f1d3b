/*
 * Hosts a WebSocket server that takes JSON requests from clients and turns them into speech and
 * setting changes. StartListening builds the server from the configured address, port and
 * endpoint. Each connection's open and close callbacks track sessions by ID. Each text message is
 * checked for string "action" and "id" fields and then queued on an unbounded channel. One
 * long-running ProcessMessages loop drains that channel, dispatches on the message's Request to
 * handlers that call the speech service or change shared settings, and replies with the message's
 * Id attached. StopServer completes the channel, which ends that loop, and then stops the server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp.Server;

public class WebSocketHandler
{
    private readonly TtsSettings _Options;
    private readonly SpeechService _Speak;
    private readonly Names _Names;
    private WebSocketServer? _WebSocketServer;
    private Channel<ClientMessage>? _Channel;
    /// <summary>
    /// Sessions are added by the open callback and removed by the close callback, keyed by session
    /// ID. These callbacks run inside the server, so the dictionary is a concurrent one.
    /// </summary>
    private readonly ConcurrentDictionary<string, CallbackWebSocketBehavior> _WebSocketRouters = new ConcurrentDictionary<string, CallbackWebSocketBehavior>();
    /// <summary>
    /// Raised through SendNotification. Item1 is a short title, and Item2 is the text passed as
    /// endpoint; SpeakMessage passes a failure description there.
    /// </summary>
    public event EventHandler<Tuple<string, string>>? OnNotification;
    /// <summary>
    /// False when no server has been created, not only when a created server has stopped.
    /// </summary>
    public bool IsListening => _WebSocketServer?.IsListening == true;

    public WebSocketHandler(TtsSettings options, SpeechService speak, Names names)
    {
        _Options = options;
        _Speak = speak;
        _Names = names;
    }

    public void Shutdown()
    {
        StopServer();
    }

    private void SendNotification(string notification, string endpoint)
    {
        this.OnNotification?.Invoke(this, new Tuple<string, string>(notification, endpoint));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartListening()
    {
        // If the server is already running, do NOT try to start it again.
        if (_WebSocketServer != null)
        {
            // StopServer sets the field back to null, so the server can be started again after it
            // has been stopped.
            return false;
        }

        bool result;
        try
        {
            IPAddress? address;
            Log.Debug(string.Format("wss://{0}:{1}", _Options.websockets.Address, _Options.websockets.Port));

            if (_Options.websockets.Address.Length == 1 && _Options.websockets.Address[0] == '*')
            {
                // Start the WSS server on ALL available Network Interfaces
                _WebSocketServer = new WebSocketServer(_Options.websockets.Port);
            }
            else if (IPAddress.TryParse(_Options.websockets.Address, out address))
            {
                // Start the WSS server only on the chosen IP Address 
                _WebSocketServer = new WebSocketServer(address, _Options.websockets.Port);
            }
            else
            {
                Log.Debug("Invalid websocket address '" + _Options.websockets.Address + "', server not started.");
                return false;
            }

            // The factory runs once per new connection and gives each one its own behavior with
            // three callbacks: open, close and message.
            _WebSocketServer.AddWebSocketService(_Options.websockets.Endpoint, delegate
            {
                return new CallbackWebSocketBehavior(delegate (CallbackWebSocketBehavior r)
                {
                    Log.Debug("Websocket service open: " + r.ID);
                    if (!_WebSocketRouters.ContainsKey(r.ID))
                    {
                        _WebSocketRouters.TryAdd(r.ID, r);
                    }
                }, delegate (CallbackWebSocketBehavior r)
                {
                    Log.Debug("Websocket service close: " + r.ID);
                    _WebSocketRouters.TryRemove(r.ID, out var _);
                }, delegate (IWebSocketSession i, string m)
                {
                    // Null or empty frames are dropped with no reply.
                    if (!string.IsNullOrEmpty(m))
                    {
                        JObject data;
                        try
                        {
                            data = JObject.Parse(m);
                            bool hasAction = data.ContainsKey("action") && data["action"].Type == JTokenType.String;
                            bool hasId = data.ContainsKey("id") && data["id"].Type == JTokenType.String;
                            // Both fields must be JSON strings. For example,
                            // {"action":"Speak","id":7} is rejected because its id is a number,
                            // and a field holding JSON null is rejected as well.
                            if (!(hasAction & hasId))
                            {
                                i.Context.WebSocket.Send("invalid request");
                                return;
                            }

                            // Parsing and checks happen on the socket's thread; the work itself is
                            // left to ProcessMessages. Once the writer is completed, TryWrite
                            // returns false and the message is dropped without a reply.
                            _Channel!.Writer.TryWrite(new ClientMessage(i, data));
                        }
                        catch (JsonReaderException)
                        {
                            i.Context.WebSocket.Send("invalid request");
                        }
                    }
                });
            });

            _WebSocketServer.Start();
            // SingleReader is set because ProcessMessages is the only consumer.
            _Channel = Channel.CreateUnbounded<ClientMessage>(new UnboundedChannelOptions
            {
                SingleReader = true
            });

            // Add the background task to process the message queue
            _ = Task.Factory.StartNew(ProcessMessages, TaskCreationOptions.LongRunning);
            result = true;
        }
        catch (Exception)
        {
            // Completing the channel, if it was created, lets the reader loop finish.
            // _WebSocketServer stays assigned here, so later StartListening calls return false
            // until StopServer clears it.
            _Channel?.Writer.Complete();
            result = false;
        }

        return result;
    }

    private async Task ProcessMessages()
    {
        // WaitToReadAsync returns false only after the writer is completed and every queued item
        // has been read. Until then, messages are handled one at a time in arrival order.
        while (await _Channel!.Reader.WaitToReadAsync())
        {
            if (_Channel.Reader.TryRead(out var item))
            {
                // An unknown request leaves this object empty, so the client still gets a reply
                // that holds only the id.
                JObject response = new JObject();
                switch (item.Request)
                {
                    case "GetInfo":
                        response = GetInfo(item);
                        break;
                    case "Speak":
                        response = SpeakMessage(item);
                        break;
                    case "Stop":
                        response = StopSpeaking(item);
                        break;
                    case "Clear":
                        response = ClearQueue(item);
                        break;
                    case "Pause":
                        response = Pause(item);
                        break;
                    case "Resume":
                        response = Resume(item);
                        break;
                    case "Enable":
                    case "On":
                        response = EnableEvents(item);
                        break;
                    case "Disable":
                    case "Off":
                        response = DisableEvents(item);
                        break;
                    case "Events":
                        response = SetEventsSpeak(item);
                        break;
                    case "SayEverything":
                        response = SetSayEverything(item);
                        break;
                    default:
                        Log.Debug("Unknown websocket request received.");
                        break;
                }

                // Setting the id after the handler runs means every reply, success, error or
                // unknown, carries the client's id so the client can match it to its request.
                response["id"] = item.Id;
                item.Socket.Send(response.ToString(Formatting.None));
            }
        }
        // Clearing the field lets the next StartListening create a fresh channel.
        _Channel = null;
        Log.Debug("Websocket message queue closed.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject GetInfo(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        JObject data = new JObject();
        // The names listed here are the ones ProcessMessages dispatches on, including the On and
        // Off aliases.
        List<string> list = new List<string>
        {
            "Speak",
            "Stop",
            "Clear",
            "Pause",
            "Resume",
            "Enable",
            "On",
            "Disable",
            "Off",
            "Events",
            "SayEverything"
        };

        data["requests"] = JArray.FromObject(list);
        return webSocketResult.Success(data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StopServer()
    {
        // Calling this with no server is a no-op, and every path returns true.
        if (_WebSocketServer == null)
        {
            return true;
        }

        Log.Debug("Stopping WebSocket server.");

        // The writer is completed before the server stops, so messages already queued are still
        // processed after shutdown begins.
        _Channel?.Writer.Complete();
        if (_WebSocketServer.IsListening)
        {
            _WebSocketServer.Stop();
        }

        _WebSocketServer = null;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject SpeakMessage(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);

        // Extract the proper parameters
        if (!message.Data.TryGetValue("voice", out var item))
        {
            return webSocketResult.Error("missing voice");
        }
        // Both keys must be present before their values are read. An error returns at the first
        // missing or empty field, in the order voice, then message.
        if (!message.Data.TryGetValue("message", out var item2))
        {
            return webSocketResult.Error("missing message");
        }
        string? voiceName = item.Value<string>();
        string? text = item2.Value<string>();
        if (string.IsNullOrEmpty(voiceName))
        {
            return webSocketResult.Error("invalid voice");
        }
        if (string.IsNullOrEmpty(text))
        {
            return webSocketResult.Error("empty message");
        }

        // Remove or reject bad words when the request asks for filtering.
        if (message.Data.TryGetValue("filter", out var filter) && filter.Value<bool>()
            && _Options.BadWordFilter != ProfanityFilterMode.None && _Options.badWords.Count > 0)
        {
            List<string> words = new List<string>();
            // Words are split on single spaces. For "hello bad world" with "bad" listed, YeetAll
            // rejects the whole request, while any other active mode speaks "hello world". If
            // every word is removed, the text becomes empty but is still passed on, since the
            // empty check ran before filtering.
            foreach (string word in text.Split(' '))
            {
                if (_Options.badWords.Contains(word))
                {
                    if (_Options.BadWordFilter == ProfanityFilterMode.YeetAll)
                    {
                        return webSocketResult.Error("message contains bad words");
                    }
                    continue;
                }
                words.Add(word);
            }
            text = string.Join(" ", words);
        }

        // The voice is looked up by speaker name, and that speaker must also supply a voice preset
        // before anything is spoken.
        DeviceModel? device = _Names.FindSpeakerByName(voiceName);
        if (device == null)
        {
            return webSocketResult.Error("voice not found");
        }

        VoicePreset? voice = device.GetVoicePreset();
        if (voice == null)
        {
            return webSocketResult.Error("voice has no preset");
        }

        Guid? deviceGuid = TokenGenerator.PickNonEmptyGuid(device.AudioDevice, _Options.textToSpeech.DeviceGuid);
        // The report records the request id as its caption and the text actually spoken, after any
        // filtering, as its label.
        CompactReport report = new CompactReport
        {
            Target = voice,
            Caption = message.Id,
            Label = text
        };

        try
        {
            _Speak.SpeakText(text, voice, deviceGuid, report);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + " failed to speak message " + message.Id);
            SendNotification("Speech failed", voice.Name + " failed to speak message " + message.Id);
            return webSocketResult.Error(voice.Name + " failed to speak the message");
        }
        return webSocketResult.Success(null);
    }

    private JObject ClearQueue(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        _Speak.Clear();

        return webSocketResult.Success(null);
    }

    private JObject StopSpeaking(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        _Speak.Stop();

        return webSocketResult.Success(null);
    }

    private JObject Pause(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        _Speak.Pause();

        return webSocketResult.Success(null);
    }

    private JObject Resume(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        // Resume is called only when the speech service reports IsLoaded. The reply is a success
        // either way.
        if (_Speak.IsLoaded)
        {
            _Speak.Resume();
        }

        return webSocketResult.Success(null);
    }

    private JObject DisableEvents(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        _Speak.Pause();
        _Speak.Resume();
        // Speech that was paused is resumed first, then Enabled is cleared.
        _Options.Enabled = false;

        return webSocketResult.Success(null);
    }

    private JObject EnableEvents(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        _Options.Enabled = true;

        return webSocketResult.Success(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject SetEventsSpeak(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        if (!message.Data.TryGetValue("state", out var item))
        {
            return webSocketResult.Error("missing state");
        }

        // Matching ignores case, so "ON" and "Off" both work. Any other value leaves the setting
        // unchanged and still returns success; for example, {"state":true} reads as "true" and
        // changes nothing.
        string? state = item.Value<string>()?.ToLowerInvariant();
        if (state == "on")
        {
            _Options.events.Speak = true;
        }
        else if (state == "off")
        {
            _Options.events.Speak = false;
        }

        return webSocketResult.Success(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject SetSayEverything(ClientMessage message)
    {
        ResponseBuilder webSocketResult = new ResponseBuilder(message);
        if (!message.Data.TryGetValue("state", out var item))
        {
            return webSocketResult.Error("missing state");
        }

        string? state = item.Value<string>()?.ToLowerInvariant();
        if (state == "on")
        {
            _Options.SayEverything = true;
        }
        else if (state == "off")
        {
            // Turning SayEverything off is refused while no speaking commands are configured, and
            // SayEverything then keeps its current value.
            if (_Options.speakingCommands.Count == 0)
            {
                return webSocketResult.Error("no speaking commands configured");
            }
            _Options.SayEverything = false;
        }

        return webSocketResult.Success(null);
    }
}

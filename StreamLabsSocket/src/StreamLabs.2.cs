/*
 * Connects to the Streamlabs socket endpoint through WebSocketSharp and turns its frames into
 * typed .NET events. ConnectAsync builds the socket and an unbounded single-reader channel.
 * Incoming frames are split into lines and queued, and a background loop hands each line to
 * ProcessPacketAsync one at a time, in queue order. An open packet starts a timer that sends "2"
 * at the handshake's ping interval. Event packets are parsed as JSON arrays and routed by their
 * "for" and "type" fields to tip, order and stream events, and a close stops the timer, completes
 * the channel so the loop ends, and raises Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

using WebSocketSharp;
using Formatting = Newtonsoft.Json.Formatting;
using Timer = System.Timers.Timer;
using WebSocket = WebSocketSharp.WebSocket;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

#pragma warning disable 1591

public class StreamlabsSocketClient
{
    /// <summary>
    /// Serializes calls to _socket.Send in SendAsync, so timer pings and other callers never send
    /// at the same moment.
    /// </summary>
    private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1);
    /// <summary>
    /// Only one ConnectAsync builds a socket at a time; a second caller waits, then finds
    /// IsConnected true and returns true without reconnecting.
    /// </summary>
    private readonly SemaphoreSlim _reconnectLock = new SemaphoreSlim(1);
    private readonly object _suppressErrorEvent = new object();

    /// <summary>
    /// The token is appended directly to SocketUrl to form Endpoint, which is read only when
    /// ConnectAsync creates the socket, so this must be set before connecting.
    /// </summary>
    public void SetEndpointPath(string token) => socketToken = token;
    public bool IsConnected => _socket != null && _socket.IsAlive;

    public event EventHandler<string> EventReceived;
    public event EventHandler<object> MessageSent;
    public event EventHandler<string> Connected;
    public event EventHandler<WebSocketCloseStatus> Disconnected;

    public event EventHandler Opened;
    public event EventHandler Errored;

    public event EventHandler<TipEventArgs> ItemAdded;
    public event EventHandler<OrderEventArgs> RecordAdded;
    public event EventHandler<StreamEventArgs> EntryAdded;

    public const string SocketUrl = "wss://sockets.streamlabs.com/socket.io/";
    private string socketToken;

    private Timer _pingTimer;
    private string Endpoint => SocketUrl + socketToken;
    private WebSocket _socket;
    /// <summary>
    /// Recreated on each connect; holds incoming lines and anything passed to Enqueue, and is
    /// completed on close or on a failed connect.
    /// </summary>
    private Channel<string> _writeChannel;

    public async Task<bool> ConnectAsync()
    {
        await _reconnectLock.WaitAsync();
        try
        {
            if (IsConnected)
                return true;

            Log.Debug("Connecting to websocket");
            // SingleReader holds because ProcessWriteAsync is the only reader of this channel.
            _writeChannel = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
            _socket = new WebSocket(Endpoint);
            _socket.OnError += _socket_OnError;
            _socket.OnMessage += _socket_OnMessage;
            _socket.OnClose += _socket_OnClose;
            _socket.OnOpen += _socket_OnOpen;
            // If the socket is not alive after Connect, it is discarded and false is returned
            // before the reader loop starts.
            _socket.Connect();

            if (!IsConnected)
            {
                _socket?.Dispose();
                _socket = null;
                return false;
            }

            // The reader loop runs in the background and is not awaited; it ends by itself once
            // the channel is completed.
            _ = Task.Run(ProcessWriteAsync);
        }
        catch (WebSocketException ex)
        {
            // A failed connect resets the socket and timer and completes the channel; the
            // exception is rethrown unless its inner exception is a WebException, in which case
            // Errored is raised and false returned.
            if (_socket != null)
            {
                _socket.Dispose();
            }

            _socket = null;

            if (_pingTimer != null)
            {
                _pingTimer.Elapsed -= _pingTimer_Elapsed;
                _pingTimer.Stop();
                _pingTimer = null;
            }

            _writeChannel.Writer.Complete();

            if (!(ex.InnerException is WebException webException))
                throw;

            var response = (HttpWebResponse)webException.Response;

            Errored?.Invoke(this, EventArgs.Empty);
            return false;
        }
        finally
        {
            _reconnectLock.Release();
        }

        return true;
    }

    /// <summary>
    /// Closes with a normal status code; the timer, channel and handler cleanup happens in
    /// _socket_OnClose, and any exception from closing is swallowed.
    /// </summary>
    public void Disconnect()
    {
        if (_socket != null)
        {
            try
            {
                _socket.Close(CloseStatusCode.Normal, "Reconnecting...");
                _socket?.Dispose();
            }
            catch
            {
                // Ignored...
            }
        }
    }

    /// <summary>
    /// WaitToReadAsync returns false only once the channel is completed and empty, while TryRead
    /// drains every buffered line before waiting again; a line that throws is logged and skipped so
    /// the loop keeps running.
    /// </summary>
    private async Task ProcessWriteAsync()
    {
        while (await _writeChannel.Reader.WaitToReadAsync())
        {
            while (_writeChannel.Reader.TryRead(out var toSend))
            {
                Log.Verbose("Write " + toSend);
                try
                {
                    await ProcessPacketAsync(toSend).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to process packet: " + toSend);
                }
            }
        }
    }

    private void _socket_OnOpen(object sender, EventArgs e)
    {
        Opened?.Invoke(this, EventArgs.Empty);
    }

    private void _socket_OnClose(object sender, CloseEventArgs e)
    {
        // The order matters: stopping the timer ends pings, completing the writer lets the reader
        // loop finish, and setting _socket to null makes IsConnected false, so SendAsync refuses
        // to send and ConnectAsync can build a new socket.
        if (_pingTimer != null)
        {
            _pingTimer.Elapsed -= _pingTimer_Elapsed;
            _pingTimer.Stop();
            _pingTimer = null;
        }

        _writeChannel.Writer.Complete();
        _socket.OnOpen -= _socket_OnOpen;
        _socket.OnClose -= _socket_OnClose;
        _socket.OnError -= _socket_OnError;
        _socket.OnMessage -= _socket_OnMessage;
        _socket = null;
        Log.Debug("WebSocket connection closed");
        // A clean close is reported as NormalClosure; any other close is reported as
        // InternalServerError.
        OnDisconnected(e.WasClean ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
    }

    private void _socket_OnError(object sender, ErrorEventArgs e)
    {
        Log.Debug("Socket Error. Message: " + e.Message + ".");
        Errored?.Invoke(this, EventArgs.Empty);
    }

    private void _socket_OnMessage(object sender, MessageEventArgs e)
    {
        // Text and binary frames both become UTF-8 text split on Environment.NewLine with empty
        // pieces dropped; any other frame leaves this empty and nothing is queued.
        string[] messages = Array.Empty<string>();

        if (e.IsText)
        {
            var data = e.Data;

            messages = data.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
        else if (e.IsBinary)
        {
            var enc = Encoding.UTF8;

            var message = e.RawData;
            var data = enc.GetString(message);

            messages = data.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        foreach (var message in messages)
        {
            if (message.Length > 0)
                _writeChannel.Writer.TryWrite(message);
        }
    }

    /// <summary>
    /// Writes into the same channel as received frames, so the string is handled by
    /// ProcessPacketAsync as if it came from the server; it is not sent.
    /// </summary>
    public void Enqueue(string message)
    {
        _writeChannel.Writer.TryWrite(message);
    }

    /// <summary>
    /// Declared async void because it is a timer handler; it sends "2" on each tick, and SendAsync
    /// only logs it while disconnected.
    /// </summary>
    private async void _pingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        await SendAsync("2");
    }

    public async Task ProcessPacketAsync(string payload)
    {
        // The first character is parsed as an integer packet type; a non-digit throws, and
        // ProcessWriteAsync catches, logs and skips that line.
        var packetType = (PacketType)Convert.ToInt32(payload.Substring(0, 1));

        switch (packetType)
        {
            case PacketType.Open:
                // The handshake JSON follows the first character; pingInterval is used as the
                // timer's millisecond interval, and 25000 is used when it is missing.
                var handshake = JObject.Parse(payload.Substring(1));
                _pingTimer = new Timer();
                _pingTimer.Elapsed += _pingTimer_Elapsed;
                _pingTimer.Interval = handshake?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
                _pingTimer.Start();
                break;

            case PacketType.Message:
                // For message packets, the second character selects the message type.
                var messageType = (MessagePacketType)Convert.ToInt32(payload.Substring(1, 1));

                switch (messageType)
                {
                    case MessagePacketType.Connected:
                        Connected?.Invoke(this, "connected");
                        break;

                    case MessagePacketType.Disconnected:
                        Disconnect();
                        break;

                    case MessagePacketType.Event:
                        // Everything after the first two characters is raised raw through
                        // EventReceived before parsing, so subscribers still see events that the
                        // routing below skips.
                        var eventPayload = payload.Substring(2);
                        EventReceived?.Invoke(this, eventPayload);

                        // Expected shape: ["event", {"for": "tips", "type": "tip", "message":
                        // [...]}], which yields source "tips" and type "tip" and calls
                        // HandleTipEvents.
                        var eventArray = JArray.Parse(eventPayload);
                        var nameToken = eventArray[0];
                        if (TokenUtilities.IsNullOrEmpty(nameToken))
                            break;

                        var eventName = nameToken.Value<string>().ToLowerInvariant();
                        if (eventName != "event")
                        {
                            Console.WriteLine("Unhandled event: " + eventName);
                            break;
                        }

                        var dataToken = eventArray[1];
                        if (TokenUtilities.IsNullOrEmpty(dataToken))
                            break;

                        var sourceToken = dataToken["for"];
                        var typeToken = dataToken["type"];
                        var messageToken = dataToken["message"];
                        if (TokenUtilities.IsNullOrEmpty(typeToken))
                            break;

                        // Without a "for" field the source becomes "default", which matches no
                        // branch and is logged as unhandled.
                        var source = sourceToken?.Value<string>().ToLowerInvariant() ?? "default";
                        var type = typeToken.Value<string>().ToLowerInvariant();

                        if (source == "tips")
                            HandleTipEvents(type, messageToken);
                        else if (source == "stream")
                            HandleStreamEvents(type, messageToken);
                        else if (source == "logged")
                            LogOtherEvent(type, messageToken);
                        else
                            Log.Debug(string.Format("Unhandled event source: '{0}' '{1}'", type, messageToken));

                        break;
                }

                break;
        }
    }

    /// <summary>
    /// The message token is deserialized as a list, and each tip or order in it raises one event,
    /// so a list of three raises ItemAdded three times.
    /// </summary>
    private void HandleTipEvents(string type, JToken data)
    {
        if (data == null)
            return;

        if (type == "tip")
        {
            Log.Debug("Event: '" + type + "' '" + data.ToString(Formatting.None) + "'");

            var tips = JsonConvert.DeserializeObject<List<TipPayload>>(data.ToString());

            foreach (var tip in tips)
            {
                ItemAdded?.Invoke(this, new TipEventArgs(tip));
            }
        }
        else if (type == "order")
        {
            Log.Debug("Event: '" + type + "' '" + data.ToString(Formatting.None) + "'");

            var orders = JsonConvert.DeserializeObject<List<OrderDetails>>(data.ToString());

            foreach (var order in orders)
            {
                RecordAdded?.Invoke(this, new OrderEventArgs(order));
            }
        }
        else
        {
            Log.Debug("uncaptured response: '" + type + "' '" + data.ToString(Formatting.None) + "'");
        }
    }

    /// <summary>
    /// Works like HandleTipEvents but does not check data for null first; each StreamInfo in the
    /// list raises EntryAdded.
    /// </summary>
    private void HandleStreamEvents(string type, JToken data)
    {
        if (type == "stream_update")
        {
            Log.Debug("Stream event: '" + type + "' '" + data.ToString(Formatting.None) + "'");

            var streams = JsonConvert.DeserializeObject<List<StreamInfo>>(data.ToString());

            foreach (var stream in streams)
            {
                EntryAdded?.Invoke(this, new StreamEventArgs(stream));
            }

            return;
        }

        Log.Debug("uncaptured stream response: '" + type + "' '" + data.ToString(Formatting.None) + "'");
    }

    private void LogOtherEvent(string type, JToken data)
    {
        Log.Debug("Other event: '" + type + "' '" + data.ToString(Formatting.None) + "'");
    }

    /// <summary>
    /// Raises Connected with the given id, while ProcessPacketAsync raises it with the fixed string
    /// "connected".
    /// </summary>
    public void OnConnected(string socketId) => Connected?.Invoke(this, socketId);

    private void OnDisconnected(WebSocketCloseStatus? reason) => Disconnected?.Invoke(this, reason.GetValueOrDefault());

    /// <summary>
    /// When disconnected, this logs and returns without raising MessageSent; otherwise a
    /// WebSocketException from Send is only logged, and MessageSent still fires from the finally
    /// block before the lock is released.
    /// </summary>
    public async Task SendAsync(string sendBuffer)
    {
        if (!IsConnected)
        {
            Log.Error("Failed to send: " + sendBuffer, sendBuffer);
            return;
        }

        Log.Verbose("Send " + sendBuffer);
        await _connectionLock.WaitAsync();
        try
        {
            try
            {
                _socket.Send(sendBuffer);
            }
            catch (WebSocketException ex)
            {
                Log.Debug("WebSocketException: " + ex.Message);
            }
        }
        finally
        {
            MessageSent?.Invoke(this, sendBuffer);
            _connectionLock.Release();
        }
    }
}

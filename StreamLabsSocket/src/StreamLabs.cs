/*
 * Keeps one WebSocket connection to a Socket.IO-style endpoint, decodes its text packets and turns
 * donation, merch and host notifications into typed .NET events. TryConnectAsync creates a new
 * unbounded channel and socket per connection and, on success, starts one background ReadChannel
 * loop. SocketMessage splits each incoming frame into lines and writes them to the channel, and
 * ReadChannel passes each line to ProcessPacketAsync for dispatch. An Open packet starts a ping
 * timer that sends "2" through SendTextAsync. SocketClose stops that timer, completes the channel
 * so the reader ends, detaches handlers and raises Disconnected.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using WebSocketSharp;
using Timer = System.Timers.Timer;

public class SocketIoClient {

  /// <summary>
  /// Base URL can be overridden by environment variable; Endpoint appends the path, so SetPath must
  /// be called before TryConnectAsync for it to take effect.
  /// </summary>
  public static string SocketUrl { get; set; } = Environment.GetEnvironmentVariable("STREAMLABS_SOCKET_ENDPOINT") ?? "wss://sockets.streamlabs.com/socket.io/";
  /// <summary>
  /// Serializes TryConnectAsync so two callers cannot create competing sockets and channels.
  /// </summary>
  private readonly SemaphoreSlim connectLock = new SemaphoreSlim(1);
  private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
  private readonly object pingLock = new object();
  private string path;
  public event EventHandler<string> EventReceived;
  public event EventHandler<object> MessageSent;
  /// <summary>
  /// Replaced on every connect attempt; its writer is completed on close or on a connect exception,
  /// after which TryWrite returns false and lines are dropped.
  /// </summary>
  private Channel<string> messageChannel;
  private WebSocket socket;
  public event EventHandler<string> StatusChanged;
  public event EventHandler<System.Net.WebSockets.WebSocketCloseStatus> Disconnected;
  public event EventHandler Opened;
  public event EventHandler ErrorOccurred;
  public event EventHandler<DonationEventArgs> DonationReceived;
  public event EventHandler<MerchEventArgs> MerchReceived;
  public event EventHandler<HostEventArgs> HostReceived;
  /// <summary>
  /// Created when an Open packet arrives and torn down in SocketClose or a failed connect.
  /// </summary>
  private Timer pingTimer;

  private string Endpoint => SocketIoClient.SocketUrl + this.path;

  /// <summary>
  /// Becomes false as soon as SocketClose nulls the socket.
  /// </summary>
  public bool IsConnected =>
    this.socket?.IsAlive == true;

  public void SetPath(string path) => this.path = path;

  /// <summary>
  /// Runs on a timer thread; if the socket is gone, SendTextAsync only logs and returns.
  /// </summary>
  private async void OnPingTimedEvent(object sender, ElapsedEventArgs e) => await this.SendTextAsync("2");

  /// <summary>
  /// Returns true if already connected or if the synchronous Connect leaves the socket alive, and
  /// false otherwise.
  /// </summary>
  public async Task<bool> TryConnectAsync() {
    await this.connectLock.WaitAsync();
    try {
      try {
        // Early return keeps the existing socket, channel and reader untouched.
        if (this.IsConnected) return true;
        Log.Debug("Channel: Creating...");
        // SingleReader matches the single ReadChannel task started per successful connection.
        this.messageChannel = Channel.CreateUnbounded<string>(new UnboundedChannelOptions() { SingleReader = true });

        this.socket = new WebSocket(this.Endpoint);

        // Handlers are attached before Connect so open and message events raised during the
        // handshake are not missed.
        this.socket.OnOpen += this.SocketOpen;
        this.socket.OnClose += this.SocketClose;
        this.socket.OnError += this.SocketError;
        this.socket.OnMessage += this.SocketMessage;

        this.socket.Connect();
        if (this.IsConnected) {
          // Fire-and-forget reader; it ends when SocketClose completes the channel writer.
          _ = Task.Run(() => this.ReadChannel());
          return true;
        }

        // Connect returned but the socket is not alive, so it is discarded and the caller sees
        // false.
        this.socket?.Close();
        this.socket = null;
        return false;

      } catch (WebSocketException ex) {
        // A network-level failure only raises ErrorOccurred and returns false, without closing the
        // socket or completing the channel.
        var wex = ex.InnerException as WebException;
        if (wex != null) {
          this.ErrorOccurred?.Invoke(this, EventArgs.Empty);
          return false;
        }

        this.socket?.Close();
        this.socket = null;
        if (this.pingTimer != null) {
          this.pingTimer.Elapsed -= this.OnPingTimedEvent;
          this.pingTimer.Stop();
          this.pingTimer = null;
        }
        // Completes the channel so nothing further is written to it, then rethrows to the caller.
        this.messageChannel.Writer.Complete();
        throw;
      }
    } finally {
      // Runs on every path, including the rethrow, so later connect attempts are never blocked.
      this.connectLock.Release();
    }
  }

  /// <summary>
  /// Exits once the writer is completed and the buffered lines are drained; each packet's exception
  /// is logged so one bad line does not stop the loop.
  /// </summary>
  private async Task ReadChannel() {
    while (await this.messageChannel.Reader.WaitToReadAsync()) {
      if (this.messageChannel.Reader.TryRead(out string msg)) {
        Log.Verbose("Verbose: " + msg);
        try {
          await this.ProcessPacketAsync(msg).ConfigureAwait(false);
        } catch (Exception ex) {
          Log.Error(ex, "Failed to process packet: " + msg);
        }
      }
    }
  }

  /// <summary>
  /// Requests a normal close; the resulting OnClose callback runs SocketClose, which does the
  /// cleanup. Any exception from closing is ignored.
  /// </summary>
  public void Disconnect() {
    if (this.socket != null) {
      try {
        this.socket.Close(CloseStatusCode.Normal, "Main Disconnect");
        this.socket?.Close();
      }
      catch {
      }
    }
  }

  /// <summary>
  /// Checks the connection before taking the lock; a WebSocketException is only logged, and
  /// MessageSent fires in the finally even when the send failed.
  /// </summary>
  public async Task SendTextAsync(string payload) {
    if (!this.IsConnected) {
      Log.Error("Send skipped, not connected: " + payload, payload);
      return;
    }
    Log.Verbose("Send Attempt: " + payload);
    await this.sendLock.WaitAsync();
    try {
      try {
        this.socket?.Send(payload);
      }
      catch (WebSocketException ex) {
        Log.Debug("Send failed: " + ex.Message);
      }
    }
    finally {
      this.MessageSent?.Invoke(this, payload);
      this.sendLock.Release();
    }
  }

  /// <summary>
  /// Feeds a line into the same pipeline as received data; messageChannel is null until
  /// TryConnectAsync has run.
  /// </summary>
  public void EnqueueMessage(string message) {
    this.messageChannel.Writer.TryWrite(message);
  }

  /// <summary>
  /// The first character is parsed as the packet type; for messages the second character is the
  /// subtype and everything from index 2 is a JSON array. A non-digit character throws
  /// FormatException, which ReadChannel logs.
  /// </summary>
  public async Task ProcessPacketAsync(string message) {
    var code = (EnginePacketType)Convert.ToInt32(message.Substring(0, 1));
    switch (code) {
      case EnginePacketType.Open:
        var req = message.Substring(1);
        var open = JObject.Parse(req);
        this.pingTimer = new Timer();
        this.pingTimer.Elapsed += this.OnPingTimedEvent;
        // Uses the server's pingInterval in milliseconds, or 25000 if the field is missing.
        this.pingTimer.Interval = open?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
        this.pingTimer.Start();
        break;
      case EnginePacketType.Message:
        var subtype = (SocketPacketType)Convert.ToInt32(message.Substring(1, 1));
        switch (subtype) {
          case SocketPacketType.Connected:
            this.StatusChanged?.Invoke(this, "SiO.Connect");
            break;
          case SocketPacketType.Disconnected:
            this.Disconnect();
            break;
          case SocketPacketType.Event:
            var evt = message.Substring(2);
            this.EventReceived?.Invoke(this, evt);
            // The array must hold a name at index 0 and data at index 1; a shorter array throws,
            // and ReadChannel logs the error.
            var eventArray = JArray.Parse(evt);
            var name = eventArray[0];
            var data = eventArray[1];
            if (JTokenChecks.IsNullOrEmpty(name) || JTokenChecks.IsNullOrEmpty(data)) break;

            var type = name.Value<string>().ToLowerInvariant();
            // Only events named "event" (case-insensitive) are routed; any other name is written
            // to the console.
            if (type != "event") {
              Console.WriteLine("Unhandled: " + type);
              break;
            }

            var forToken = data["for"];
            var typeToken = data["type"];
            var payload = data["message"];
            if (JTokenChecks.IsNullOrEmpty(typeToken)) break;

            // A missing "for" field is treated as a Streamlabs event.
            var source = forToken != null ? forToken.Value<string>().ToLowerInvariant() : null;
            if (source == null) {
              source = "streamlabs";
            }
            var eventType = typeToken.Value<string>().ToLowerInvariant();
            // Routing: "streamlabs" goes to donations and merch, "twitch_account" to hosts, and
            // "youtube_account" is only logged.
            if (source == "streamlabs") {
              this.HandleStreamlabsEvent(eventType, payload);
            } else if (source == "twitch_account") {
              this.HandleHostEvent(eventType, payload);
            } else if (source == "youtube_account") {
              this.HandleUnknownEvent(eventType, payload);
            } else {
              Log.Debug(string.Format("Unhandled source {0}: {1}", eventType, payload));
            }
            break;
          default:
            break;
        }
        break;
      default:
        break;
    }
  }

  private void HandleStreamlabsEvent(string type, JToken data) {
    if (data == null) return;
    if (type == "donation") {
      Log.Debug("Event " + type + ": " + data.ToString(Formatting.None) + ".");
      // The "message" token must be a JSON array; each element raises one DonationReceived, and an
      // empty array raises none.
      var donations = JsonConvert.DeserializeObject<List<DonationPayload>>(data.ToString());
      foreach (var a in donations) {
        this.DonationReceived?.Invoke(this, new DonationEventArgs(a));
      }
    } else if (type == "merch") {
      Log.Debug("Event " + type + " data: " + data.ToString(Formatting.None) + ".");
      var merch = JsonConvert.DeserializeObject<List<MerchPayload>>(data.ToString());
      foreach (var a in merch) {
        this.MerchReceived?.Invoke(this, new MerchEventArgs(a));
      }
    } else {
      Log.Debug("Unhandled event " + type + ": " + data.ToString(Formatting.None));
    }
  }

  private void HandleHostEvent(string type, JToken data) {
    if (data == null) return;
    if (type == "host") {
      Log.Debug("Host event " + type + ": " + data.ToString(Formatting.None) + ".");
      // Same pattern as donations: one HostReceived per array element.
      var hosts = JsonConvert.DeserializeObject<List<HostPayload>>(data.ToString());
      foreach (var a in hosts) {
        this.HostReceived?.Invoke(this, new HostEventArgs(a));
      }
    } else {
      Log.Debug("Unhandled host event " + type + " data: " + data.ToString(Formatting.None));
    }
  }

  private void HandleUnknownEvent(string type, JToken data) {
    Log.Debug("Unknown event " + type + " data: " + data?.ToString(Formatting.None));
  }

  public void RaiseStatusChanged(string status) {
    this.StatusChanged?.Invoke(this, status);
  }

  private void RaiseDisconnected(System.Net.WebSockets.WebSocketCloseStatus? status) {
    // A null status is reported as the enum's default value.
    this.Disconnected?.Invoke(this, status.GetValueOrDefault());
  }

  private void SocketOpen(object sender, EventArgs e) {
    this.Opened?.Invoke(this, EventArgs.Empty);
  }

  private void SocketError(object sender, ErrorEventArgs e) {
    Log.Debug("Socket Error: " + e.Message + " - ");
    this.ErrorOccurred?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// Order matters: stop the ping timer, complete the channel so ReadChannel exits, detach
  /// handlers, and clear the socket so IsConnected is false before Disconnected is raised.
  /// </summary>
  private void SocketClose(object sender, CloseEventArgs e) {
    if (this.pingTimer != null) {
      this.pingTimer.Elapsed -= this.OnPingTimedEvent;
      this.pingTimer.Stop();
      this.pingTimer = null;
    }
    this.messageChannel.Writer.Complete();

    this.socket.OnOpen -= this.SocketOpen;
    this.socket.OnClose -= this.SocketClose;
    this.socket.OnError -= this.SocketError;
    this.socket.OnMessage -= this.SocketMessage;

    this.socket = null;
    Log.Debug("Socket Closed");
    // A clean close maps to NormalClosure; any other close maps to InternalServerError.
    this.RaiseDisconnected(e.WasClean
      ? System.Net.WebSockets.WebSocketCloseStatus.NormalClosure
      : System.Net.WebSockets.WebSocketCloseStatus.InternalServerError);
  }

  /// <summary>
  /// Text frames are used as-is, binary frames are decoded as UTF-8, and any other frame becomes an
  /// empty string.
  /// </summary>
  private void SocketMessage(object sender, MessageEventArgs e) {
    string data = string.Empty;
    if (e.IsText) {
      data = e.Data;
    } else if (e.IsBinary) {
      data = Encoding.UTF8.GetString(e.RawData);
    }
    // A frame holding two packets separated by Environment.NewLine yields two channel entries, and
    // empty segments are dropped.
    string[] dataArgs = data.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
    foreach (var d in dataArgs) {
      if (d.Length > 0) {
        this.messageChannel.Writer.TryWrite(d);
      }
    }
  }
}

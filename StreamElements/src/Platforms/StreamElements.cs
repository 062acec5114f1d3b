using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speaker.bot.Models;
using Streamer.bot.Auth;
using WebSocketSharp;

public class StreamElementsClient
{
    public static string SocketUrl { get; set; } = Environment.GetEnvironmentVariable("STREAMELEMENTS_SOCKET_ENDPOINT") ?? "wss://realtime.streamelements.com/socket.io/?EIO=3&transport=websocket";
    private const string LocalHostUri = "http://localhost:8113/";
    public static string ApiUrl { get; set; } = Environment.GetEnvironmentVariable("STREAMELEMENTS_AUTH_ENDPOINT") ?? "https://api.streamelements.com/oauth2/";
    private readonly string _productName;
    private readonly AuthApiClient _authClient;
    protected readonly List<string> Scopes;
    protected OAuthTokens Session;
    public event EventHandler<OAuthTokens> SessionChanged;
    public event EventHandler<LogMessage> Log;
    public bool IsConnected => _webSocket?.IsAlive ?? false;
    public event EventHandler<string> EventMessageReceived;
    public event EventHandler<object> MessageSent;
    public event EventHandler<string> StatusChanged;
    public event EventHandler SessionReady;
    public event EventHandler Authenticated;
    public event EventHandler Unauthorized;
    public event EventHandler<System.Net.WebSockets.WebSocketCloseStatus> Disconnected;
    public event EventHandler Opened;
    public event EventHandler Errored;
    public event EventHandler<TipEvent> TipReceived;
    public event EventHandler<PurchaseEvent> PurchaseReceived;
    public event EventHandler<RedemptionEvent> RedemptionReceived;
    public event EventHandler<FollowEvent> FollowReceived;

    private Channel<string> _incomingQueue;
    private WebSocket? _webSocket;
    private System.Timers.Timer _pingTimer;

    private readonly SemaphoreSlim _sendSemaphore = new SemaphoreSlim(1);
    private readonly SemaphoreSlim _connectionSemaphore = new SemaphoreSlim(1);
    private readonly object _socketLock = new object();
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public StreamElementsClient(string productName, List<string> scopes, OAuthTokens socketSession, string localhostUri = LocalHostUri)
    {
        _productName = productName;
        Scopes = scopes;
        Session = socketSession;

        var options = new AuthRequestBody();
        options.ProviderName = Module.o<string>(-1536725749);
        options.ClientId = Session.ClientId;
        options.ClientSecret = Session.ClientSecret;
        options.RedirectUri = localhostUri;
        options.AuthorizationEndpoint = ApiUrl + Module.q<string>(460611948);
        options.TokenEndpoint = ApiUrl + Module.s<string>(-586661353);
        options.UserInfoEndpoint = ApiUrl + Module.s<string>(2137964467);
        options.LogoutEndpoint = ApiUrl + Module.q<string>(2077937067);
        options.Scopes = Scopes;
        _authClient = new AuthApiClient(options);
    }

    private async void _onPingTimer(object sender, System.Timers.ElapsedEventArgs e)
    {
        await SendAsync(Module.s<string>(432313024), true);
    }

    public async Task AuthenticateAsync()
    {
        var payload = new JObject();
        payload[Module.q<string>(-1761838845)] = Module.o<string>(1685176950);
        payload[Module.o<string>(1738678929)] = Session.AccessToken;
        await _sendEventAsync(Module.r<string>(-1044197306), payload, false);
    }

    private async Task _sendEventAsync(string eventName, JObject payload, bool log = true)
    {
        await SendAsync(Module.s<string>(922002746) + eventName + Module.s<string>(-55548716) + payload.ToString(Formatting.None) + Module.r<string>(-1605044386), log);
    }

    public async Task SendAsync(string socketMessage, bool log = true)
    {
        if (!IsConnected)
        {
            var loggedMessage = log ? socketMessage : string.Empty;
            Serilog.Log.Error(Module.r<string>(1115370096) + loggedMessage, loggedMessage);
            return;
        }

        if (log)
        {
            Serilog.Log.Verbose(Module.s<string>(-856367296) + socketMessage);
        }

        await _sendSemaphore.WaitAsync();
        try
        {
            try
            {
                _webSocket.Send(socketMessage);
            }
            catch (NullReferenceException)
            {
            }
            catch (WebSocketException ex)
            {
                Serilog.Log.Debug(Module.p<string>(1750507512) + ex.Message);
            }
        }
        finally
        {
            MessageSent?.Invoke(this, socketMessage);
            _sendSemaphore.Release();
        }
    }

    public async Task<bool> AuthorizeAsync()
    {
        try
        {
            Session = await _authClient.AuthorizeAsync(null, true, null);
            if (Session == null)
            {
                Log?.Invoke(this, new LogMessage(Module.q<string>(-1942760521), Module.q<string>(1693382037), true));
                return false;
            }

            SessionChanged?.Invoke(this, Session);
            return true;
        }
        catch (FailureException ex)
        {
            Log?.Invoke(this, new LogMessage(Module.o<string>(-1536725749), ex.Message, true));
        }
        catch (TimeoutException ex)
        {
            Log?.Invoke(this, new LogMessage(Module.o<string>(-1536725749), ex.Message, true));
        }
        return false;
    }

    public async Task<bool> RefreshSessionAsync()
    {
        try
        {
            Session = await _authClient.RefreshAsync(Session);
        }
        catch (ClientException ex)
        {
            Serilog.Log.Error(ex, Module.p<string>(-608199566) + ex.Message);
            Log?.Invoke(this, new LogMessage(Module.o<string>(-1536725749), Module.o<string>(1988354831), true));
            return false;
        }

        if (Session == null)
        {
            Log?.Invoke(this, new LogMessage(Module.o<string>(-1536725749), Module.s<string>(994721345), true));
            return false;
        }

        SessionChanged?.Invoke(this, Session);
        return true;
    }

    internal async Task<OAuthTokens> GetSessionAsync(bool refreshIfExpired = true)
    {
        if (refreshIfExpired && Session.ExpiresAt < DateTimeOffset.Now)
        {
            await RefreshSessionAsync();
        }
        return Session;
    }

    public void ResetSession()
    {
        if (Session != null)
        {
            Session.AccessToken = null;
            Session.RefreshToken = null;
            Session.ExpiresIn = 0L;
        }
    }

    public async Task<bool> ConnectAsync(bool skipAuthorization = false)
    {
        await _connectionSemaphore.WaitAsync();
        try
        {
            try
            {
                if (IsConnected)
                {
                    return true;
                }

                if (Session == null || string.IsNullOrEmpty(Session.RefreshToken))
                {
                    if (skipAuthorization)
                    {
                        Serilog.Log.Debug(Module.s<string>(-545238438));
                        return false;
                    }

                    if (!await AuthorizeAsync())
                    {
                        return false;
                    }
                }
                else if (!await RefreshSessionAsync())
                {
                    return false;
                }

                SessionReady?.Invoke(this, EventArgs.Empty);
                Serilog.Log.Debug(Module.s<string>(1097821637));

                _incomingQueue = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
                var protocols = Array.Empty<string>();
                _webSocket = new WebSocket(SocketUrl, protocols);
                // Explicitly enable TLS protocols
                if (_webSocket!.IsSecure)
                _webSocket!.SslConfiguration.EnabledSslProtocols = 
                    System.Security.Authentication.SslProtocols.Tls12;
                _webSocket.OnOpen += _onOpen;
                _webSocket.OnClose += _onClose;
                _webSocket.OnError += _onError;
                _webSocket.OnMessage += _onMessage;
                _webSocket.Connect();
                _ = Task.Run(_processIncomingQueueAsync);
                if (!IsConnected)
                {
                    _webSocket?.Close();
                    _webSocket = null;
                    return false;
                }
            }
            catch (WebSocketException)
            {
                _webSocket?.Close();
                _webSocket = null;
                if (_pingTimer != null)
                {
                    _pingTimer.Elapsed -= _onPingTimer;
                    _pingTimer.Stop();
                    _pingTimer = null;
                }
                _incomingQueue.Writer.Complete();
                Errored?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }
        finally
        {
            _connectionSemaphore.Release();
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Disconnect()
    {
        if (_webSocket != null)
        {
            try
            {
                _webSocket.Close(CloseStatusCode.Normal, "Client-initiated disconnect");
                _webSocket?.Close();
            }
            catch
            {
                // ignored
            }
        }
    }

    private void _onOpen(object sender, EventArgs e)
    {
        Opened?.Invoke(this, EventArgs.Empty);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void _onClose(object sender, CloseEventArgs e)
    {
        if (_pingTimer != null)
        {
            _pingTimer.Elapsed -= _onPingTimer;
            _pingTimer.Stop();
            _pingTimer = null;
        }
        _incomingQueue.Writer.Complete();
        _webSocket.OnOpen -= _onOpen;
        _webSocket.OnClose -= _onClose;
        _webSocket.OnError -= _onError;
        _webSocket.OnMessage -= _onMessage;
        _webSocket = null;
        Serilog.Log.Debug(Module.r<string>(-1510770993));
        _raiseDisconnected(e.WasClean
            ? System.Net.WebSockets.WebSocketCloseStatus.NormalClosure
            : System.Net.WebSockets.WebSocketCloseStatus.InternalServerError);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void _onError(object sender, ErrorEventArgs e)
    {
        Serilog.Log.Debug($"Error: {e.Message}");
        Errored?.Invoke(this, EventArgs.Empty);
    }

    private void _onMessage(object sender, MessageEventArgs e)
    {
        string data = "";
        if (e.IsText)
        {
            data = e.Data; // already text
        }
        else if (e.IsBinary)
        {
            data = Encoding.UTF8.GetString(e.RawData);
        }

        string[] messages = data.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var message in messages)
        {
            if (message.Length > 0)
            {
                _incomingQueue.Writer.TryWrite(message);
            }
        }
    }

    public void EnqueueMessage(string data)
    {
        _incomingQueue.Writer.TryWrite(data);
    }

    private async Task _processIncomingQueueAsync()
    {
        while (await _incomingQueue.Reader.WaitToReadAsync())
        {
            while (_incomingQueue.Reader.TryRead(out var message))
            {
                Serilog.Log.Verbose(Module.s<string>(47551576) + message);
                try
                {
                    await ProcessMessageAsync(message);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Failed to process socket message");
                }
            }
        }
    }

    public async Task ProcessMessageAsync(string message)
    {
        var enginePacketType = (EnginePacketType)Convert.ToInt32(message.Substring(0, 1));
        switch (enginePacketType)
        {
            case EnginePacketType.Open:
                var handshake = JObject.Parse(message.Substring(1));
                _pingTimer = new System.Timers.Timer();
                _pingTimer.Elapsed += _onPingTimer;
                _pingTimer.Interval = handshake?.SelectToken(Module.o<string>(-948203980))?.Value<int>() ?? 25000;
                _pingTimer.Start();
                break;
            case EnginePacketType.Message:
                var socketPacketType = (SocketPacketType)Convert.ToInt32(message.Substring(1, 1));
                switch (socketPacketType)
                {
                    case SocketPacketType.Connected:
                        StatusChanged?.Invoke(this, Module.q<string>(1529397651));
                        break;
                    case SocketPacketType.Disconnected:
                        Disconnect();
                        break;
                    case SocketPacketType.Event:
                        _processEvent(message.Substring(2));
                        break;
                }
                break;
        }
    }

    private void _processEvent(string payload)
    {
        EventMessageReceived?.Invoke(this, payload);
        var eventArray = JArray.Parse(payload);
        var nameToken = eventArray[0];
        var dataToken = eventArray[1];
        if (JTokenChecks.IsNullOrEmpty(dataToken) || JTokenChecks.IsNullOrEmpty(nameToken))
        {
            return;
        }

        var eventName = nameToken.Value<string>().ToLowerInvariant();
        if (eventName == Module.s<string>(-1283465650))
        {
            Authenticated?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (eventName == Module.r<string>(195937755))
        {
            Unauthorized?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (eventName == Module.r<string>(1341799423))
        {
            return;
        }
        if (eventName == Module.o<string>(-1287049847))
        {
            var providerToken = dataToken[Module.s<string>(-1106732768)];
            var typeToken = dataToken[Module.s<string>(-783648697)];
            var contentToken = dataToken[Module.q<string>(-1962585005)];
            if (JTokenChecks.IsNullOrEmpty(typeToken))
            {
                return;
            }

            var provider = providerToken?.Value<string>()?.ToLowerInvariant();
            var type = typeToken.Value<string>().ToLowerInvariant();
            if (provider == Module.p<string>(-1230484367))
            {
                _handleTwitchEvent(type, contentToken);
                return;
            }
            if (provider == Module.s<string>(1556215675))
            {
                return;
            }
            if (provider == Module.q<string>(1455874103))
            {
                _handleYoutubeEvent(type, contentToken);
                return;
            }
            _handleDefaultProviderEvent(type, contentToken);
            return;
        }
        if (eventName == Module.r<string>(500528803))
        {
            _parseChannelPayload(dataToken);
            return;
        }
        Console.WriteLine(Module.r<string>(-1901579598) + eventName);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void _handleTwitchEvent(string type, JToken data)
    {
        if (type == Module.q<string>(-1631729039))
        {
            var tip = data.ToObject<ChannelEventData>();
            TipReceived?.Invoke(this, new TipEvent(tip, Module.s<string>(-1428902848)));
        }
        else if (type == Module.p<string>(1626269128))
        {
            var purchase = data.ToObject<ChatMessageData>();
            PurchaseReceived?.Invoke(this, new PurchaseEvent(purchase, Module.r<string>(-567171144)));
        }
        else if (type == Module.p<string>(-211620555))
        {
            var profile = data.ToObject<UserProfile>();
            FollowReceived?.Invoke(this, new FollowEvent(profile));
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void _handleDefaultProviderEvent(string type, JToken data)
    {
        if (type == Module.r<string>(-1783138697))
        {
            var tip = data.ToObject<ChannelEventData>();
            TipReceived?.Invoke(this, new TipEvent(tip, Module.r<string>(1646390471)));
        }
        else if (type == Module.s<string>(1992527269))
        {
            var purchase = data.ToObject<ChatMessageData>();
            PurchaseReceived?.Invoke(this, new PurchaseEvent(purchase, Module.o<string>(1081846205)));
        }
        else if (type == Module.r<string>(500528803))
        {
            var payload = data.ToObject<ChannelPayload>();
            RedemptionReceived?.Invoke(this, new RedemptionEvent(payload));
        }
        else
        {
            Serilog.Log.Debug(Module.p<string>(-870156699) + type + Module.p<string>(168381220) + data.ToString(Formatting.None) + Module.r<string>(-356853489));
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void _handleYoutubeEvent(string type, JToken data)
    {
        if (type == Module.o<string>(1367190093))
        {
            var tip = data.ToObject<ChannelEventData>();
            TipReceived?.Invoke(this, new TipEvent(tip, Module.s<string>(1482583085)));
        }
        else if (type == Module.o<string>(1474194051))
        {
            var purchase = data.ToObject<ChatMessageData>();
            PurchaseReceived?.Invoke(this, new PurchaseEvent(purchase, Module.q<string>(1455874103)));
        }
        else
        {
            Serilog.Log.Debug(Module.r<string>(1123425932) + type + Module.r<string>(1217699325) + data.ToString(Formatting.None) + Module.r<string>(-356853489));
        }
    }

    private void _parseChannelPayload(JToken data)
    {
        var payload = data.ToObject<ChannelPayload>();
    }

    public void SetStatus(string status)
    {
        StatusChanged?.Invoke(this, status);
    }

    private void _raiseDisconnected(System.Net.WebSockets.WebSocketCloseStatus? status)
    {
        Disconnected?.Invoke(this, status.GetValueOrDefault());
    }
}

// Stand-in for the WebSocket transport of Twitch's own client libraries (Twitch.ChatClient, Twitch.PubSub,
// Twitch.EventSub), which no package registry serves. It really connects: a ClientWebSocket to the address it is given
// (the program takes it from its settings), a read loop that hands each text frame on, and sends of text frames. The
// three clients (ChatClient, ChannelTransport, ChannelSubscription) speak their protocols on top of it.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

/// <summary>What the program asks of every Twitch socket (the chat client is handed around as this).</summary>
public interface IStatusProbe
{
    /// <summary>Raised once the socket is open and signed in.</summary>
    event EventHandler Connected;

    /// <summary>Raised when the socket has closed, with the close status.</summary>
    event EventHandler<WebSocketCloseStatus> ClosedWithStatus;

    bool IsOpen();

    /// <summary>Sends one raw protocol line (an IRC line, or a JSON frame).</summary>
    void SendRaw(string text);
}

public abstract class TwitchSocket : IStatusProbe
{
    private ClientWebSocket _socket;
    private CancellationTokenSource _cancel;
    private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

    public event EventHandler Connected;

    public event EventHandler<WebSocketCloseStatus> ClosedWithStatus;

    /// <summary>The address of the service (from the program's settings).</summary>
    public string Url { get; set; }

    public bool IsOpen()
    {
        return _socket != null && _socket.State == WebSocketState.Open;
    }

    /// <summary>True while a connection is open or being opened.</summary>
    public bool IsRunning()
    {
        return _socket != null && (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.Connecting);
    }

    /// <summary>Opens the socket and starts reading. Returns false when the service cannot be reached.</summary>
    public async Task<bool> ConnectAsync()
    {
        if (IsRunning())
            return true;
        _socket = new ClientWebSocket();
        _cancel = new CancellationTokenSource();
        try
        {
            await _socket.ConnectAsync(new Uri(Url), _cancel.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException || ex is UriFormatException || ex is ArgumentException)
        {
            Log.Debug(ex, "Could not connect to {Url}", Url);
            _socket = null;
            return false;
        }
        var socket = _socket;
        _ = Task.Run(() => ReadLoopAsync(socket, _cancel.Token));
        await OnOpenedAsync().ConfigureAwait(false);
        return true;
    }

    /// <summary>Closes the socket; ClosedWithStatus follows from the read loop.</summary>
    public async Task CloseAsync()
    {
        var socket = _socket;
        if (socket == null)
            return;
        try
        {
            if (socket.State == WebSocketState.Open)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
        {
        }
        _cancel?.Cancel();
    }

    public void SendRaw(string text)
    {
        SendTextAsync(text).Wait(5000);
    }

    public async Task SendTextAsync(string text)
    {
        var socket = _socket;
        if (socket == null || socket.State != WebSocketState.Open)
            return;
        await _sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
        {
            Log.Debug(ex, "Send to {Url} failed", Url);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>Called when the socket has opened (sign in, join, listen).</summary>
    protected virtual Task OnOpenedAsync()
    {
        RaiseConnected();
        return Task.CompletedTask;
    }

    /// <summary>Called with each text frame received.</summary>
    protected abstract void OnText(string text);

    protected void RaiseConnected()
    {
        Connected?.Invoke(this, EventArgs.Empty);
    }

    private async Task ReadLoopAsync(ClientWebSocket socket, CancellationToken token)
    {
        var buffer = new byte[16384];
        var status = WebSocketCloseStatus.NormalClosure;
        try
        {
            while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
            {
                using (var message = new MemoryStream())
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            status = result.CloseStatus ?? WebSocketCloseStatus.NormalClosure;
                            break;
                        }
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    try
                    {
                        OnText(Encoding.UTF8.GetString(message.ToArray()));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Handling a message from {Url} failed", Url);
                    }
                }
            }
        }
        catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is ObjectDisposedException)
        {
            status = token.IsCancellationRequested ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.EndpointUnavailable;
        }
        if (ReferenceEquals(_socket, socket))
            _socket = null;
        socket.Dispose();
        ClosedWithStatus?.Invoke(this, status);
    }
}

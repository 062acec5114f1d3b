/*
 * Opens a WebSocketSharp connection to the Twitch PubSub endpoint and reports socket state through
 * events. ConnectAsync lets one caller in at a time through a one-slot semaphore. On each new
 * connection it builds a fresh cancellation source, a single-reader channel and a socket, wires
 * the socket handlers, and starts ProcessQueueAsync as a long-running task. The outcome of the
 * last attempt is left in RetryCount and Nonce as an HTTP-style status code and text. ChannelItem
 * pairs each JSON payload with the time it was created.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

public partial class ChannelMessagePump
{
    private const string Url = "wss://pubsub-edge.twitch.tv/v1";

    private string listenNonce = string.Empty;
    private readonly List<string> pendingLines = new List<string>();
    /// <summary>
    /// Capacity one, so only one ConnectAsync runs at a time; the finally releases it on every path
    /// out, including rethrows.
    /// </summary>
    private readonly SemaphoreSlim connectLock = new SemaphoreSlim(1);

    private HashSet<TwitchPubSubRateLimiter> subscriptions = new HashSet<TwitchPubSubRateLimiter>();

    public ChannelMessagePump()
    {
    }

    public void RaiseOpened()
    {
        Opened?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseClosed(System.Net.WebSockets.WebSocketCloseStatus status)
    {
        // Cleared before the handlers run, so a Closed3 handler already sees the pump as
        // disconnected.
        IsConnected = false;
        Closed3?.Invoke(this, status);
    }

    private void RaiseFailed(Exception exception)
    {
        Failed?.Invoke(this, exception);
    }

    public void RaiseReady()
    {
        Ready?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseJsonReceived(JObject json)
    {
        JsonReceived?.Invoke(this, json);
    }

    private void RaiseJsonSent(JObject json)
    {
        JsonSent?.Invoke(this, json);
    }

    public async Task<bool> ConnectAsync()
    {
        await connectLock.WaitAsync();
        try
        {
            try
            {
                // When the socket is already open this returns early, so the reset of RetryCount
                // and Nonce at the end is skipped.
                if (IsSocketOpen)
                {
                    return true;
                }

                Logger.Debug("");
                Logger.Debug("");
                pendingLines.Clear();
                cancellation = new CancellationTokenSource();
                UnboundedChannelOptions options = new UnboundedChannelOptions();
                options.SingleReader = true;
                // A new channel per connection; SingleReader tells the channel to expect a single
                // consumer.
                messageChannel = Channel.CreateUnbounded<ChannelItem>(options);
                socket = new WebSocket(Url);
                socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                socket.OnOpen += OnOpen;
                socket.OnClose += OnClose;
                socket.OnError += OnError;
                socket.OnMessage += OnMessage;
                socket.ConnectAsync();
                Task.Factory.StartNew<Task>(ProcessQueueAsync, TaskCreationOptions.LongRunning);
            }
            catch (WebSocketException ex)
            {
                WebException webException = ex.InnerException as WebException;
                // Only failures wrapping a WebException become a status; anything else is
                // rethrown.
                if (webException == null)
                {
                    throw;
                }

                HttpWebResponse response = (HttpWebResponse)webException.Response;
                if (response != null)
                {
                    RetryCount = (int)response.StatusCode;
                    Nonce = response.StatusDescription;
                }
                else
                {
                    // With no HTTP response, as when the connection is refused, 500 is recorded
                    // with the exception message as the text.
                    RetryCount = 500;
                    Nonce = webException.Message;
                }

                RaiseFailed(ex.InnerException);
                return false;
            }
        }
        finally
        {
            connectLock.Release();
        }

        // Reached only after a new socket was set up: 200 and an empty Nonce mark the attempt as
        // not failed.
        RetryCount = 200;
        Nonce = string.Empty;
        return true;
    }

    internal struct ChannelItem
    {
        public DateTime Timestamp;
        public JObject Payload;

        public ChannelItem(JObject payload)
        {
            // Stamped when the item is built, not when it is read from the channel.
            Timestamp = SystemClock.Now();
            Payload = payload;
        }
    }
}

/*
 * Collects subscription topic strings for a socket connection and turns incoming frames into
 * queued JSON objects. The public adder methods append "kind-id" strings to the shared
 * pendingLines list, and SendMessage packs the whole list into one subscribe message that
 * SendPayload writes to the socket. Socket events drive the rest. OnOpen stamps the connection
 * times and starts the background loop, OnMessage parses each frame into a ChannelItem on
 * messageChannel, and OnClose completes that channel, cancels the shared token and detaches the
 * four socket handlers. HandleIncomingText feeds text into the same channel without a socket.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Threading.Channels;
using WebSocketSharp;

using CloseEventArgs = WebSocketSharp.CloseEventArgs;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

public partial class ChannelMessagePump
{
    /// <summary>
    /// Like each adder below, this only appends to pendingLines, and nothing reaches the socket
    /// until SendMessage. No duplicate check is made, so calling LogVerbose and LogTrace with the
    /// same id queues entitlement.user-{id} twice.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogInfo(string id)
    {
        pendingLines.Add($"emote_set.create-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogDetailed(string id)
    {
        // Two topics for one id, queued in this order.
        pendingLines.Add($"emote.create-{id}");
        pendingLines.Add($"entitlement.user-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddUpdateTopic(string id)
    {
        pendingLines.Add($"emote.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogVerbose(string id)
    {
        pendingLines.Add($"entitlement.user-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogStatus(string id)
    {
        pendingLines.Add($"emote.delete-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogTrace(string id)
    {
        pendingLines.Add($"entitlement.user-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogNote(string id)
    {
        pendingLines.Add($"user.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogAlert(string id)
    {
        pendingLines.Add($"emote_set.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogEvent(string id)
    {
        pendingLines.Add($"user.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogProgress(string id)
    {
        pendingLines.Add($"cosmetic.create-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogCheckpoint(string id)
    {
        pendingLines.Add($"emote_set.delete-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogResult(string id)
    {
        pendingLines.Add($"cosmetic.create-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogSummary(string id)
    {
        pendingLines.Add($"emote_set.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogPairAndResult(string id)
    {
        pendingLines.Add($"user.update-{id}");
        pendingLines.Add($"user.ban-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogDetail(string id)
    {
        pendingLines.Add($"cosmetic.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LogStep(string id)
    {
        pendingLines.Add($"cosmetic.update-{id}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendMessage(string objectId)
    {
        // The condition array is the full pendingLines list in insertion order. For example,
        // LogPairAndResult("42") then AddUpdateTopic("42") gives
        // ["user.update-42","user.ban-42","emote.update-42"] next to the given object_id. Action
        // is sent as the string "0", not a number.
        Logger.Debug($"sending {pendingLines.Count} subscribe requests");
        JObject message = new JObject();
        message["type"] = "subscribe";
        message["action"] = "0";
        JObject payload = new JObject();
        payload["condition"] = JToken.FromObject(pendingLines);
        payload["object_id"] = objectId;
        message["payload"] = payload;

        SendPayload(message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendPayload(JObject payload)
    {
        // When the socket is not open the method returns before the try, so RaiseJsonSent is not
        // raised in that case.
        if (!IsSocketOpen)
        {
            Logger.Error("not subscribing since not logged in");
            return;
        }

        try
        {
            socket.Send(payload.ToString(Formatting.None));
        }
        catch (WebSocketException ex)
        {
            Logger.Debug($"failed to send subscribe: {ex.Message}");
        }
        finally
        {
            // Runs whether the send succeeded or failed with a logged WebSocketException. It also
            // runs when something else was thrown, and that exception still propagates after the
            // event.
            RaiseJsonSent(payload);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Close()
    {
        if (socket == null)
        {
            return;
        }

        try
        {
            socket.Close(CloseStatusCode.Normal, "disconnect");
            // Closing can raise OnClose, which sets socket to null, so the field is read again
            // before disposing. Any exception from closing or disposing is swallowed.
            WebSocket current = socket;
            if (current == null)
            {
                return;
            }

            ((IDisposable)current).Dispose();
        }
        catch
        {
        }
    }

    private void OnOpen(object sender, EventArgs e)
    {
        lastMessageAt = DateTime.UtcNow;
        connectedAt = DateTime.UtcNow;
        // The loop is started on the thread pool and not awaited, so RaiseReady fires without
        // waiting for it.
        Task.Run(new Func<Task>(BackgroundLoopAsync));

        RaiseReady();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClose(object sender, CloseEventArgs e)
    {
        Channel<ChannelItem> channel = messageChannel;
        if (channel != null)
        {
            // Completing the writer lets readers of the channel finish once they drain what is
            // already queued.
            channel.Writer.Complete();
        }

        cancellation.Cancel();
        socket.OnOpen -= new EventHandler(OnOpen);
        socket.OnClose -= new EventHandler<CloseEventArgs>(OnClose);
        socket.OnError -= new EventHandler<ErrorEventArgs>(OnError);
        socket.OnMessage -= new EventHandler<MessageEventArgs>(OnMessage);
        socket = null;
        Logger.Debug("websocket disconnected");
        // A clean close maps to NormalClosure, and any other close is reported as
        // InternalServerError.
        RaiseClosed(e.WasClean ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnError(object sender, ErrorEventArgs e)
    {
        // Falls back to the event's message text when no exception object is attached.
        Logger.Error(e.Exception, $"websocket error: {e.Exception?.Message ?? e.Message}");
        RaiseFailed(e.Exception);
    }

    private void OnMessage(object sender, MessageEventArgs e)
    {
        // A frame that is neither text nor binary leaves the empty string, which fails to parse
        // and is dropped.
        string text = string.Empty;
        if (e.IsText)
        {
            text = e.Data;
        }
        else if (e.IsBinary)
        {
            text = Encoding.UTF8.GetString(e.RawData);
        }

        // Stamped before parsing, so frames that are not valid JSON still count as activity.
        lastMessageAt = DateTime.UtcNow;
        try
        {
            JObject message = (JObject)JToken.Parse(text);
            messageChannel.Writer.TryWrite(new ChannelItem(message));
        }
        catch (JsonReaderException)
        {
        }
    }

    /// <summary>
    /// Unlike OnMessage, parse errors here reach the caller, and lastMessageAt is not updated.
    /// </summary>
    public void HandleIncomingText(string text)
    {
        using StringReader stringReader = new StringReader(text);
        using JsonTextReader reader = new JsonTextReader(stringReader);
        JObject message = (JObject)JToken.ReadFrom(reader);
        messageChannel.Writer.TryWrite(new ChannelItem(message));
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Twitch.Common.Enums;

public partial class PageLoader
{
    public void Shutdown()
    {
        PingReceived -= OnPingReceived;
        _connection.MessageReceived -= OnDiscoveryMessageReceived;
        _connection.Stop();
        UnsubscribeTimerElapsed(_pollTimer, OnPollTimerElapsedAsync);
        StopTimer(_pollTimer);
        UnsubscribeTimerElapsed(_keepAliveTimer, OnKeepAliveTimerElapsed);
        StopTimer(_keepAliveTimer);
    }

    private Viewer AddViewer(ChatMessage2 message)
    {
        Viewer viewer = _viewerRepository.AddOrUpdateViewer(message);
        _viewerUpdated?.Invoke(this, viewer);
        return viewer;
    }

    private Viewer UpdateViewer(Viewer viewer)
    {
        Viewer updated = _viewerRepository.RefreshViewer(viewer);
        _viewerUpdated?.Invoke(this, updated);
        return updated;
    }

    private Viewer SetViewerRole(string displayName, ViewerRole role)
    {
        Viewer viewer = _viewerRepository.FindViewerByDisplayName(displayName);
        if (viewer == null)
        {
            return null;
        }

        viewer.Role = role;
        return UpdateViewer(viewer);
    }

    private Task<List<ChatMessage2>> GetMessagesAsync()
    {
        return FetchVoicesAsync(_channel, _messageFilter);
    }

    private Task<Account> GetProfileAsync()
    {
        return FetchSettingsAsync(_channel);
    }

    private Task<List<ChatMessage2>> GetRecentMessagesAsync()
    {
        return FetchVoicesByNameAsync(_channel, GetMessageId(_messageFilter));
    }

    private void MarkMessageSeen(ChatMessage2 message)
    {
        _seenMessageIds.Add(ToText(GetMessageId(message)));
    }

    private Task<IEnumerable<ChatMessage2>> GetMessageBatchAsync()
    {
        return FetchFilteredVoicesAsync(_channel, GetMessageId(_messageFilter));
    }

    private Task<IEnumerable<ChatMessage2>> GetViewerBatchAsync()
    {
        return FetchVoiceIdsAsync(_channel, GetMessageId(_messageFilter));
    }

    private Task<List<ChatMessage2>> GetAllMessagesAsync()
    {
        return FetchVoicesAsync(_channel, _messageFilter);
    }

    private Task<List<ChatBadge>> GetBadgesAsync()
    {
        return FetchVoiceListAsync(_channel, GetMessageId(_messageFilter), true);
    }

    private bool IsIgnoredVoice(SpeechProfile profile)
    {
        return profile.Id == settings.IgnoredVoicesProfile;
    }

    private bool IsNotIgnoredUser(ChatToken token)
    {
        return !settings.allowedEmotes.Contains(GetClientName(token));
    }

    internal static bool IsSocketOpen(IStatusProbe probe)
    {
        return probe.IsOpen();
    }

    internal static bool IsChatOpen(ChannelTransport transport)
    {
        return transport.IsOpen();
    }

    internal static bool IsSubscribed(ChannelSubscription subscription)
    {
        return subscription.IsActive();
    }

    internal static Delegate CombineDelegates(Delegate first, Delegate second)
    {
        return Delegate.Combine(first, second);
    }

    internal static Delegate RemoveDelegate(Delegate source, Delegate value)
    {
        return Delegate.Remove(source, value);
    }

    internal static string GetMessageText(ChatMessage2 message)
    {
        return message.GetText();
    }

    internal static string ConcatStrings(string first, string second)
    {
        return first + second;
    }

    internal static Timer CreateTimer()
    {
        return new Timer();
    }

    internal static object CreateObject()
    {
        return new object();
    }

    internal static ConnectOptions CreateMessageBuilder()
    {
        return new ConnectOptions();
    }

    internal static void SetSender(ConnectOptions options, string value)
    {
        options.SetSender(value);
    }

    internal static void SetRecipient(ConnectOptions options, string value)
    {
        options.SetRecipient(value);
    }

    internal static void SetBody(ConnectOptions options, string value)
    {
        options.SetBody(value);
    }

    internal static void SetTag(ConnectOptions options, string value)
    {
        options.SetTag(value);
    }

    internal static void SetBadge(ConnectOptions options, string value)
    {
        options.SetBadge(value);
    }

    internal static void SetEmote(ConnectOptions options, string value)
    {
        options.SetEmote(value);
    }

    internal static void SetTimestamp(ConnectOptions options, string value)
    {
        options.SetTimestamp(value);
    }

    internal static void SetRoom(ConnectOptions options, string value)
    {
        options.SetRoom(value);
    }

    internal static void SetLanguage(ConnectOptions options, string value)
    {
        options.SetLanguage(value);
    }

    internal static void SetLabel(ConnectOptions options, string value)
    {
        options.SetLabel(value);
    }

    internal static ConnectionOptions CreateBuilderView(ConnectOptions options)
    {
        return new ConnectionOptions(options);
    }

    internal static ChatChannel CreateChatChannel(string name)
    {
        return new ChatChannel(name);
    }

    internal static global::ChatClient CreateChatRoom(string name, ChatChannel channel)
    {
        return new global::ChatClient(name, channel);
    }

    internal static void SubscribeClosed(IStatusProbe probe, EventHandler handler)
    {
        probe.Closed += handler;
    }

    internal static void SubscribeCloseStatus(IStatusProbe probe, EventHandler<WebSocketCloseStatus> handler)
    {
        probe.ClosedWithStatus += handler;
    }

    internal static void SubscribeRoomStateChanged(global::ChatClient client, EventHandler<RaidRequest> handler)
    {
        client.RoomStateChanged += handler;
    }

    internal static void SubscribeRoomModeChanged(global::ChatClient client, EventHandler<ChatNoticeArgs> handler)
    {
        client.RoomModeChanged += handler;
    }

    internal static void SubscribeBadgesChanged(global::ChatClient client, EventHandler<List<BadgeInfo>> handler)
    {
        client.BadgesChanged += handler;
    }

    internal static void SubscribeBadgesUpdated(global::ChatClient client, EventHandler<List<BadgeInfo>> handler)
    {
        client.BadgesUpdated += handler;
    }

    internal static void SubscribeMessageReceived(global::ChatClient client, EventHandler<ClientConnectedEventArgs> handler)
    {
        client.MessageReceived += handler;
    }

    internal static void SubscribeReplyReceived(global::ChatClient client, EventHandler<ClientDisconnectedEventArgs> handler)
    {
        client.ReplyReceived += handler;
    }

    internal static void SubscribeViewerJoined(global::ChatClient client, EventHandler<ReplyRequest> handler)
    {
        client.ViewerJoined += handler;
    }

    internal static void SubscribeViewerLeft(global::ChatClient client, EventHandler<CommandRequest> handler)
    {
        client.ViewerLeft += handler;
    }

    internal static void SubscribeModerationChanged(global::ChatClient client, EventHandler<DeliveryInfo> handler)
    {
        client.ModerationChanged += handler;
    }

    internal static ChannelTransport CreateIrcClient()
    {
        return new ChannelTransport();
    }

    internal static void SubscribeIrcClosed(ChannelTransport transport, EventHandler handler)
    {
        transport.Closed += handler;
    }

    internal static void SubscribeIrcCloseStatus(ChannelTransport transport, EventHandler<WebSocketCloseStatus> handler)
    {
        transport.ClosedWithStatus += handler;
    }

    internal static void SubscribeIrcError(ChannelTransport transport, EventHandler handler)
    {
        transport.Error += handler;
    }

    internal static void SubscribeIrcNotice(ChannelTransport transport, EventHandler<ChannelEventArgs> handler)
    {
        transport.Notice += handler;
    }

    internal static void SubscribeIrcRaid(ChannelTransport transport, EventHandler<ChannelClosedEventArgs> handler)
    {
        transport.Raid += handler;
    }

    internal static void SubscribeIrcWhisper(ChannelTransport transport, EventHandler<ChannelErrorEventArgs> handler)
    {
        transport.Whisper += handler;
    }

    internal static void SubscribeIrcClear(ChannelTransport transport, EventHandler<ClearEventArgs> handler)
    {
        transport.Clear += handler;
    }

    internal static ChannelSubscription CreateChannelSubscription(ChatChannel channel)
    {
        return new ChannelSubscription(channel);
    }

    internal static void SubscribeSubClosed(ChannelSubscription subscription, EventHandler handler)
    {
        subscription.Closed += handler;
    }

    internal static void SubscribeSubCloseStatus(ChannelSubscription subscription, EventHandler<WebSocketCloseStatus> handler)
    {
        subscription.ClosedWithStatus += handler;
    }

    internal static void SubscribeSubError(ChannelSubscription subscription, EventHandler handler)
    {
        subscription.Error += handler;
    }

    internal static void SubscribeSubBan(ChannelSubscription subscription, EventHandler<ClearChatArgs> handler)
    {
        subscription.Ban += handler;
    }

    internal static void SubscribeSubTimeout(ChannelSubscription subscription, EventHandler<BanArgs> handler)
    {
        subscription.Timeout += handler;
    }

    internal static void SubscribeSubRitual(ChannelSubscription subscription, EventHandler<HubUnsubscribeEventArgs> handler)
    {
        subscription.Ritual += handler;
    }

    internal static void SubscribeSubPoll(ChannelSubscription subscription, EventHandler<CheerEventArgs> handler)
    {
        subscription.Poll += handler;
    }

    internal static void SubscribeSubPrediction(ChannelSubscription subscription, EventHandler<PredictionEventArgs> handler)
    {
        subscription.Prediction += handler;
    }

    internal static void SubscribeSubHypeTrain(ChannelSubscription subscription, EventHandler<GoalEventArgs> handler)
    {
        subscription.HypeTrain += handler;
    }

    internal static void SubscribeSubCharity(ChannelSubscription subscription, EventHandler<EventContext> handler)
    {
        subscription.Charity += handler;
    }

    internal static void SubscribeSubStream(ChannelSubscription subscription, EventHandler<AudioEventArgs> handler)
    {
        subscription.StreamChanged += handler;
    }

    internal static void SubscribeSubGift(ChannelSubscription subscription, EventHandler<HandlerArgs> handler)
    {
        subscription.Gift += handler;
    }

    internal static void SetTimerAutoReset(Timer timer, bool autoReset)
    {
        timer.AutoReset = autoReset;
    }

    internal static void SubscribeTimerElapsed(Timer timer, ElapsedEventHandler handler)
    {
        timer.Elapsed += handler;
    }

    internal static void SetTimerInterval(Timer timer, double interval)
    {
        timer.Interval = interval;
    }

    internal static void StartTimer(Timer timer)
    {
        timer.Start();
    }

    internal static string GetSessionId(ChatMessage message)
    {
        return message.GetSessionId();
    }

    internal static void SetSessionToken(ChatChannel channel, string token)
    {
        channel.SetSessionToken(token);
    }

    internal static void UnsubscribeTimerElapsed(Timer timer, ElapsedEventHandler handler)
    {
        timer.Elapsed -= handler;
    }

    internal static void StopTimer(Timer timer)
    {
        timer.Stop();
    }

    internal static long GetSessionTicks(ChatMessage message)
    {
        return message.GetSessionTicks();
    }

    internal static void LogDebug(string text)
    {
        Serilog.Log.Debug(text);
    }

    internal static bool IsTimerEnabled(Timer timer)
    {
        return timer.Enabled;
    }

    internal static void LogInformation(string text)
    {
        Serilog.Log.Information(text);
    }

    internal static double GetTimerInterval(Timer timer)
    {
        return timer.Interval;
    }

    internal static string GetMessageId(ChatMessage2 message)
    {
        return message.GetId();
    }

    internal static void SetIrcNick(ChannelTransport transport, string value)
    {
        transport.SetNick(value);
    }

    internal static void SetIrcPass(ChannelTransport transport, string value)
    {
        transport.SetPass(value);
    }

    internal static void SetIrcChannel(ChannelTransport transport, string value)
    {
        transport.SetChannel(value);
    }

    internal static void SetSocketUrl(IStatusProbe probe, string url)
    {
        probe.SetUrl(url);
    }

    internal static void SetIrcCommand(ChannelTransport transport, string value)
    {
        transport.SetCommand(value);
    }

    internal static Task SendRoomMessageAsync(global::ChatClient client, string text)
    {
        return client.SendMessageAsync(text);
    }

    internal static bool WaitForTask(Task task, int timeout)
    {
        return task.Wait(timeout);
    }

    internal static string GetReplyParentId(ReplyInfo reply)
    {
        return reply.GetParentId();
    }

    internal static string GetUserDisplayName(DeliveryInfo info)
    {
        return info.GetUserDisplayName();
    }

    internal static bool IsModerator(MessageEnvelope envelope)
    {
        return envelope.IsModerator();
    }

    internal static bool IsVip(MessageEnvelope envelope)
    {
        return envelope.IsVip();
    }

    internal static string GetReplyBody(ReplyInfo reply)
    {
        return reply.GetBody();
    }

    internal static int GetModeratorLevel(MessageEnvelope envelope)
    {
        return envelope.GetModeratorLevel();
    }

    internal static string FormatText(string format, object value)
    {
        return string.Format(format, value);
    }

    internal static string JoinFourStrings(string first, string second, string third, string fourth)
    {
        return first + second + third + fourth;
    }

    internal static bool MoveNextEnumerator(IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    internal static void DisposeObject(IDisposable disposable)
    {
        disposable.Dispose();
    }

    internal static global::ChannelState GetRoomStateSource(RaidRequest request)
    {
        return request.GetState();
    }

    internal static int GetRoomStateCount(global::ChannelState state)
    {
        return state.GetCount();
    }

    internal static string FormatFourValues(string format, object first, object second, object third)
    {
        return string.Format(format, first, second, third);
    }

    internal static string GetRoomStateLabel(global::ChannelState state)
    {
        return state.GetLabel();
    }

    internal static string TrimText(string text)
    {
        return text.Trim();
    }

    internal static string JoinThreeStrings(string first, string second, string third)
    {
        return first + second + third;
    }

    internal static bool IsTextEmpty(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    internal static List<ChatToken> GetRoomUsers(global::ChannelState state)
    {
        return state.GetUsers();
    }

    internal static List<EmoteDefinition> GetRoomBadges(global::ChannelState state)
    {
        return state.GetBadges();
    }

    internal static int IndexOfText(string text, string value)
    {
        return text.IndexOf(value);
    }

    internal static string SubstringText(string text, int start, int length)
    {
        return text.Substring(start, length);
    }

    internal static bool IsRoomActive(global::ChannelState state)
    {
        return state.IsActive();
    }

    internal static string GetEventText(ChannelClosedEventArgs args)
    {
        return args.GetText();
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Speaker.bot.Models;
using Twitch.Common.Enums;

public partial class PageLoader
{
    public void Shutdown()
    {
        TokenReceived -= OnTokenReceived;
        _remoteControl.MessageReceived -= OnCommandReceived;
        _remoteControl.Stop();
        UnsubscribeTimerElapsed(_tokenRefreshTimer, OnTokenRefreshTimerElapsedAsync);
        StopTimer(_tokenRefreshTimer);
        UnsubscribeTimerElapsed(_cooldownTimer, OnCooldownTimerElapsed);
        StopTimer(_cooldownTimer);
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

    private Task<List<ChatMessage2>> GetChattersAsync()
    {
        return FetchChattersAsync(_api, _account);
    }

    private Task<Account> GetProfileAsync()
    {
        return FetchCurrentUserAsync(_api);
    }

    private Task<List<ChatMessage2>> GetSubscribersAsync()
    {
        return FetchSubscribersAsync(_api, GetUserId(_account));
    }

    private void AddSubscriberId(ChatMessage2 subscriber)
    {
        _subscriberIds.Add(ToText(GetUserId(subscriber)));
    }

    private Task<IEnumerable<ChatMessage2>> GetModeratorsAsync()
    {
        return FetchModeratorsAsync(_api, GetUserId(_account));
    }

    private Task<IEnumerable<ChatMessage2>> GetVipsAsync()
    {
        return FetchVipsAsync(_api, GetUserId(_account));
    }

    private Task<List<ChatMessage2>> GetAllChattersAsync()
    {
        return FetchChattersAsync(_api, _account);
    }

    private Task<List<ChatBadge>> GetRewardsAsync()
    {
        return FetchCustomRewardsAsync(_api, GetUserId(_account), true);
    }

    private bool IsIgnoredVoice(SpeechProfile profile)
    {
        return profile.Id == settings.IgnoredVoicesProfile;
    }

    private bool IsEmoteNotAllowed(ChatToken emote)
    {
        return !settings.allowedEmotes.Contains(GetEmoteName(emote));
    }

    internal static bool IsSocketOpen(IStatusProbe probe)
    {
        return probe.IsOpen();
    }

    internal static bool IsPubSubOpen(ChannelTransport transport)
    {
        return transport.IsOpen();
    }

    internal static bool IsEventSubOpen(ChannelSubscription subscription)
    {
        return subscription.IsOpen();
    }

    internal static Delegate CombineDelegates(Delegate first, Delegate second)
    {
        return Delegate.Combine(first, second);
    }

    internal static Delegate RemoveDelegate(Delegate source, Delegate value)
    {
        return Delegate.Remove(source, value);
    }

    internal static string GetUserDisplayName(ChatMessage2 user)
    {
        return user.Display;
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

    internal static ConnectOptions CreateSignInOptions()
    {
        return new ConnectOptions();
    }

    internal static void SetName(ConnectOptions options, string value)
    {
        options.Name = value;
    }

    internal static void SetRedirectUri(ConnectOptions options, string value)
    {
        options.RedirectUri = value;
    }

    internal static void SetListenerPrefix(ConnectOptions options, string value)
    {
        options.ListenerPrefix = value;
    }

    internal static void SetClientId(ConnectOptions options, string value)
    {
        options.ClientId = value;
    }

    internal static void SetClientSecret(ConnectOptions options, string value)
    {
        options.ClientSecret = value;
    }

    internal static void SetAuthorizeUrl(ConnectOptions options, string value)
    {
        options.AuthorizeUrl = value;
    }

    internal static void SetTokenUrl(ConnectOptions options, string value)
    {
        options.TokenUrl = value;
    }

    internal static void SetValidateUrl(ConnectOptions options, string value)
    {
        options.ValidateUrl = value;
    }

    internal static void SetRevokeUrl(ConnectOptions options, string value)
    {
        options.RevokeUrl = value;
    }

    internal static void SetUserAgent(ConnectOptions options, string value)
    {
        options.UserAgent = value;
    }

    internal static ConnectionOptions CreateAuthClient(ConnectOptions options)
    {
        return new ConnectionOptions(options);
    }

    internal static ChatChannel CreateApiClient(string clientId)
    {
        return new ChatChannel(clientId);
    }

    internal static global::ChatClient CreateChatClient(string name, ChatChannel channel)
    {
        return new global::ChatClient(name, channel);
    }

    internal static void SubscribeConnected(IStatusProbe probe, EventHandler handler)
    {
        probe.Connected += handler;
    }

    internal static void SubscribeCloseStatus(IStatusProbe probe, EventHandler<WebSocketCloseStatus> handler)
    {
        probe.ClosedWithStatus += handler;
    }

    internal static void SubscribeChatMessage(global::ChatClient client, EventHandler<RaidRequest> handler)
    {
        client.ChatMessage += handler;
    }

    internal static void SubscribeWhisper(global::ChatClient client, EventHandler<ChatNoticeArgs> handler)
    {
        client.Whisper += handler;
    }

    internal static void SubscribeViewersJoined(global::ChatClient client, EventHandler<List<ChatterEntry>> handler)
    {
        client.ViewersJoined += handler;
    }

    internal static void SubscribeViewersLeft(global::ChatClient client, EventHandler<List<ChatterEntry>> handler)
    {
        client.ViewersLeft += handler;
    }

    internal static void SubscribeSubscription(global::ChatClient client, EventHandler<ClientConnectedEventArgs> handler)
    {
        client.Subscription += handler;
    }

    internal static void SubscribeResubscription(global::ChatClient client, EventHandler<ClientDisconnectedEventArgs> handler)
    {
        client.Resubscription += handler;
    }

    internal static void SubscribeGiftSubscription(global::ChatClient client, EventHandler<ReplyRequest> handler)
    {
        client.GiftSubscription += handler;
    }

    internal static void SubscribeGiftBomb(global::ChatClient client, EventHandler<CommandRequest> handler)
    {
        client.GiftBomb += handler;
    }

    internal static void SubscribeMessageDeleted(global::ChatClient client, EventHandler<DeliveryInfo> handler)
    {
        client.MessageDeleted += handler;
    }

    internal static ChannelTransport CreatePubSubClient()
    {
        return new ChannelTransport();
    }

    internal static void SubscribePubSubConnected(ChannelTransport transport, EventHandler handler)
    {
        transport.Connected += handler;
    }

    internal static void SubscribePubSubCloseStatus(ChannelTransport transport, EventHandler<WebSocketCloseStatus> handler)
    {
        transport.ClosedWithStatus += handler;
    }

    internal static void SubscribePubSubListenRequested(ChannelTransport transport, EventHandler handler)
    {
        transport.ListenRequested += handler;
    }

    internal static void SubscribePubSubGoalContribution(ChannelTransport transport, EventHandler<ContributorGoalEventArgs> handler)
    {
        transport.GoalContribution += handler;
    }

    internal static void SubscribePubSubGoalCompleted(ChannelTransport transport, EventHandler<GoalCompletedEventArgs> handler)
    {
        transport.GoalCompleted += handler;
    }

    internal static void SubscribePubSubBanned(ChannelTransport transport, EventHandler<BanEventArgs> handler)
    {
        transport.Banned += handler;
    }

    internal static void SubscribePubSubTimedOut(ChannelTransport transport, EventHandler<TimeoutEventArgs> handler)
    {
        transport.TimedOut += handler;
    }

    internal static ChannelSubscription CreateEventSubClient(ChatChannel channel)
    {
        return new ChannelSubscription(channel);
    }

    internal static void SubscribeEventSubConnected(ChannelSubscription subscription, EventHandler handler)
    {
        subscription.Connected += handler;
    }

    internal static void SubscribeEventSubCloseStatus(ChannelSubscription subscription, EventHandler<WebSocketCloseStatus> handler)
    {
        subscription.ClosedWithStatus += handler;
    }

    internal static void SubscribeEventSubReconnecting(ChannelSubscription subscription, EventHandler handler)
    {
        subscription.Reconnecting += handler;
    }

    internal static void SubscribeEventSubFollow(ChannelSubscription subscription, EventHandler<ClearChatArgs> handler)
    {
        subscription.Follow += handler;
    }

    internal static void SubscribeEventSubRaid(ChannelSubscription subscription, EventHandler<BanArgs> handler)
    {
        subscription.Raid += handler;
    }

    internal static void SubscribeEventSubRewardAdded(ChannelSubscription subscription, EventHandler<HubUnsubscribeEventArgs> handler)
    {
        subscription.RewardAdded += handler;
    }

    internal static void SubscribeEventSubRewardUpdated(ChannelSubscription subscription, EventHandler<CheerEventArgs> handler)
    {
        subscription.RewardUpdated += handler;
    }

    internal static void SubscribeEventSubRewardRemoved(ChannelSubscription subscription, EventHandler<AnonymousCheerEventArgs> handler)
    {
        subscription.RewardRemoved += handler;
    }

    internal static void SubscribeEventSubRedemption(ChannelSubscription subscription, EventHandler<GoalEventArgs> handler)
    {
        subscription.Redemption += handler;
    }

    internal static void SubscribeEventSubHypeTrainBegan(ChannelSubscription subscription, EventHandler<EventContext> handler)
    {
        subscription.HypeTrainBegan += handler;
    }

    internal static void SubscribeEventSubHypeTrainProgressed(ChannelSubscription subscription, EventHandler<AudioEventArgs> handler)
    {
        subscription.HypeTrainProgressed += handler;
    }

    internal static void SubscribeEventSubHypeTrainEnded(ChannelSubscription subscription, EventHandler<HandlerArgs> handler)
    {
        subscription.HypeTrainEnded += handler;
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

    internal static string GetAccessToken(OAuthTokens message)
    {
        return message.AccessToken;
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

    internal static long GetExpiresIn(OAuthTokens message)
    {
        return message.ExpiresIn;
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

    internal static string GetUserId(ChatMessage2 user)
    {
        return user.Id;
    }

    internal static void SetPubSubUserId(ChannelTransport transport, string value)
    {
        transport.UserId = value;
    }

    internal static void SetPubSubToken(ChannelTransport transport, string value)
    {
        transport.Token = value;
    }

    internal static void SetPubSubChannelId(ChannelTransport transport, string value)
    {
        transport.ChannelId = value;
    }

    internal static void SendChatRaw(IStatusProbe probe, string text)
    {
        probe.SendRaw(text);
    }

    internal static void SendPubSubRaw(ChannelTransport transport, string value)
    {
        transport.SendRaw(value);
    }

    internal static Task SendRoomMessageAsync(global::ChatClient client, string text)
    {
        return client.SendMessageAsync(text);
    }

    internal static bool WaitForTask(Task task, int timeout)
    {
        return task.Wait(timeout);
    }

    internal static string GetDeletedMessageId(DeliveryInfo message)
    {
        return message.MessageId;
    }

    internal static string GetDeletedMessageLogin(DeliveryInfo message)
    {
        return message.Login;
    }

    internal static bool IsCurrentStopped(ToggleState envelope)
    {
        return envelope.CurrentStopped;
    }

    internal static bool AnyWaitingCancelled(ToggleState envelope)
    {
        return envelope.WaitingCancelled;
    }

    internal static string GetDeletedMessageText(DeliveryInfo message)
    {
        return message.Text;
    }

    internal static int GetWaitingCancelledCount(ToggleState envelope)
    {
        return envelope.WaitingCancelledCount;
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

    internal static global::ChannelState GetChatMessage(RaidRequest request)
    {
        return request.Message;
    }

    internal static int GetBits(global::ChannelState message)
    {
        return message.Bits;
    }

    internal static string FormatFourValues(string format, object first, object second, object third)
    {
        return string.Format(format, first, second, third);
    }

    internal static string GetChatMessageText(global::ChannelState message)
    {
        return message.Text;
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

    internal static List<ChatToken> GetEmotes(global::ChannelState message)
    {
        return message.Emotes;
    }

    internal static List<EmoteDefinition> GetCheerEmotes(global::ChannelState message)
    {
        return message.CheerEmotes;
    }

    internal static int IndexOfText(string text, string value)
    {
        return text.IndexOf(value);
    }

    internal static string SubstringText(string text, int start, int length)
    {
        return text.Substring(start, length);
    }

    internal static bool IsAnonymousCheer(global::ChannelState message)
    {
        return message.IsAnonymous;
    }

    internal static string GetGoalTitle(GoalCompletedEventArgs args)
    {
        return args.Title;
    }
}

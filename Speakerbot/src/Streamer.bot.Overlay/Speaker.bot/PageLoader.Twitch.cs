using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Speaker.bot.Enums;
using Speaker.bot.Models;
using Twitch.Common.Enums;

/// <summary>
/// The parts of the Twitch service that its files reach but no file of its family holds: its fields, its connect,
/// disconnect and log-out, the handlers its constructor wires whose bodies stand in the other families (sub, whisper,
/// raid, channel-point rewards and redemptions, chat commands), and the one-line helpers beside the others in
/// PageLoader.Helpers.cs. Each body takes the lines of its readable twin (named above it).
/// </summary>
public partial class PageLoader
{
    private readonly TtsSettings settings;
    private readonly TokenStore2 tokenStore;
    private readonly ViewerRegistry _viewerRepository;
    private readonly RewardRedemptionStore redemptionStore;
    private readonly SpeakerPersistence speakers;
    private readonly SpeechService speechService;
    private readonly UdpDiscoveryListener _remoteControl;

    private readonly ConnectionOptions authClient;
    private readonly ChatChannel _api;
    private readonly ChatClient clientSocket;
    private readonly ChannelTransport pubSub;
    private readonly ChannelSubscription eventSub;

    private readonly System.Timers.Timer _tokenRefreshTimer;
    private readonly System.Timers.Timer chatReconnectTimer;
    private readonly System.Timers.Timer pubSubReconnectTimer;
    private readonly System.Timers.Timer eventSubReconnectTimer;

    private EventHandler<Character> rewardUpdatedHandler;
    private EventHandler<Tuple<string, string>> messageLoggedHandler;
    private EventHandler<OAuthTokens> tokenReceivedHandler;
    private EventHandler eventSubConnectedHandler;
    private EventHandler<SpeakerStatus> closeHandler;
    private EventHandler<Viewer> _viewerUpdated;

    /// <summary>The signed-in account (the broadcaster whose channel is read).</summary>
    private ChatMessage2 _account;

    /// <summary>The account's token.</summary>
    private OAuthTokens accountToken;

    private Task<bool> pendingCheck;
    private DateTime tokenReceivedTime;
    private bool isChatStopped;
    private bool isStopped;
    private bool isEventSubStopped;
    private bool isPubSubStopped;
    private System.Timers.Timer refreshTimer;

    private double hypeTrainProgress;
    private int hypeTrainLevel;

    /// <summary>Prefix of the built-in chat and whisper commands.</summary>
    private const string CommandPrefix = "!speaker";

    /// <summary>Raised with a notice for the window: a sign-in or connection problem (title, text, is error).</summary>
    public event EventHandler<StatusEventArgs> SignInFailed;

    /// <summary>Raised when the chat connection is up again (the window re-enables its controls).</summary>
    public event EventHandler ChatConnected;

    /// <summary>Raised when the chat connection closed: whether it will reconnect, and in how many seconds.</summary>
    public event EventHandler<SpeakerStatus> StatusChanged;

    /// <summary>Raised when the EventSub connection closed, likewise.</summary>
    public event EventHandler<SpeakerStatus> EventSubClosed
    {
        add => closeHandler += value;
        remove => closeHandler -= value;
    }

    /// <summary>Raised when the EventSub connection is up.</summary>
    public event EventHandler EventSubConnected
    {
        add => eventSubConnectedHandler += value;
        remove => eventSubConnectedHandler -= value;
    }

    /// <summary>Raised when the PubSub connection closed, likewise.</summary>
    public event EventHandler<SpeakerStatus> PubSubClosed;

    public event EventHandler<Character> RewardAdded;
    public event EventHandler<Character> RewardRemoved;

    /// <summary>Raised with the signed-in account once it is connected.</summary>
    public event EventHandler<ChatMessage2> PageLoaded;

    /// <summary>Raised when a viewer seen in chat or an event was stored.</summary>
    public event EventHandler<Viewer> ViewerUpdated
    {
        add => _viewerUpdated += value;
        remove => _viewerUpdated -= value;
    }

    /// <summary>True once signed in and connected.</summary>
    public bool IsReady { get; private set; }

    /// <summary>The signed-in account, or null.</summary>
    public ChatMessage2 Account => _account;

    // ---- connect, disconnect, log out (twins: SpeechEventHandler ConnectAsync, ShutdownAsync and ResetVoice;
    //      PageLoader RefreshAsync(bool) of the StringTable version; ChatCommandHandler ConnectChatAsync/InitializeAsync)

    /// <summary>Signs in (in the browser when no token is stored yet) and connects chat, PubSub and EventSub.</summary>
    public Task StartAsync()
    {
        return ConnectAsync(false);
    }

    /// <summary>Connects with the stored token; when there is none, signs in unless <paramref name="silent"/>.</summary>
    public async Task ConnectAsync(bool silent)
    {
        isStopped = false;
        _api.BaseUrl = settings.twitch.ApiUrl;
        if (!tokenStore.TryGetToken(KnownGuids.SecondId, out accountToken))
        {
            accountToken = new OAuthTokens();
        }
        if (string.IsNullOrEmpty(accountToken.AccessToken))
        {
            if (silent || !await AuthorizeAsync())
            {
                return;
            }
        }
        else if (!await RefreshAsync(false))
        {
            return;
        }
        Log.Information("Connected to Twitch, loading the account");
        _account = await ExecuteAsync<Account>(GetProfileAsync).ConfigureAwait(false) as ChatMessage2;
        if (_account == null)
        {
            return;
        }
        Log.Information("Signed in to Twitch as " + _account.Display);
        IsReady = true;
        PageLoaded?.Invoke(this, _account);
        await Task.WhenAll(ConnectChatAsync(), ConnectPubSubAsync(), ConnectEventSubAsync()).ConfigureAwait(false);
        await Task.WhenAll(LoadPagesAsync(), RunMaintenanceAsync(), SyncRolesAsync()).ConfigureAwait(false);
        refreshTimer?.Dispose();
        refreshTimer = new System.Timers.Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
        refreshTimer.Elapsed += OnRefreshTimerElapsed;
        refreshTimer.Start();
    }

    /// <summary>Closes chat, PubSub and EventSub; <paramref name="forced"/> keeps them from reconnecting.</summary>
    public async Task DisconnectAsync(bool forced)
    {
        isStopped = forced;
        if (refreshTimer != null)
        {
            refreshTimer.Elapsed -= OnRefreshTimerElapsed;
            refreshTimer.Stop();
            refreshTimer.Dispose();
            refreshTimer = null;
        }
        isChatStopped = forced;
        if (IsSocketOpen(clientSocket))
        {
            await clientSocket.CloseAsync().ConfigureAwait(false);
        }
        if (pubSub.IsRunning())
        {
            isPubSubStopped = forced;
            pubSub.Reset();
        }
        if (IsEventSubOpen(eventSub))
        {
            isEventSubStopped = forced;
            await eventSub.CloseAsync().ConfigureAwait(false);
        }
        IsReady = false;
    }

    /// <summary>Logs out: disconnects, revokes the token and forgets it.</summary>
    public async Task LogOutAsync()
    {
        LogDebug("Logging out of Twitch");
        await DisconnectAsync(true).ConfigureAwait(false);
        if (accountToken != null)
        {
            await authClient.RevokeAsync(accountToken).ConfigureAwait(false);
        }
        accountToken = null;
        _account = null;
        tokenStore.DeleteToken(KnownGuids.SecondId);
    }

    /// <summary>Reads a line typed into the window as if it came from chat (true) or as a whisper (false).</summary>
    public void SimulateMessage(string text, bool chat)
    {
        var sender = _account ?? new ChatMessage2 { Id = "0", Name = "speakerbot", Display = "Speaker.bot" };
        if (chat)
        {
            ProcessChatMessage(new RaidRequest
            {
                Message = new ChannelState { Id = Guid.NewGuid().ToString(), UserId = sender.Id + "-test", Login = sender.Name, DisplayName = sender.Display, Text = text }
            });
        }
        else
        {
            OnWhisper(new ChatNoticeArgs { UserId = sender.Id, Login = sender.Name, DisplayName = sender.Display, Text = text });
        }
    }

    /// <summary>Sign-in in the browser (twin: StreamerBotClient.ConnectAsync, StreamElements.AuthorizeAsync).</summary>
    private async Task<bool> AuthorizeAsync()
    {
        try
        {
            OAuthTokens token = await authClient.AuthorizeAsync(_scopes).ConfigureAwait(false);
            if (token == null)
            {
                SignInFailed?.Invoke(this, new StatusEventArgs("Twitch", "Signing in to Twitch did not finish.", true));
                return false;
            }
            accountToken = token;
            tokenReceivedHandler?.Invoke(this, accountToken);
            return true;
        }
        catch (Exception ex) when (ex is ClosedSocketException || ex is System.Net.HttpListenerException || ex is System.Net.Http.HttpRequestException)
        {
            SignInFailed?.Invoke(this, new StatusEventArgs("Twitch", ex.Message, true));
        }
        return false;
    }

    /// <summary>Validates or refreshes the token (twin: the CheckPending state machine, SpeechEventHandler RunPageLoadAsync).</summary>
    private async Task<bool> RefreshAsync(bool isRetry)
    {
        PendingWorker worker = new PendingWorker();
        worker.Service = this;
        worker.IsRetry = isRetry;
        pendingCheck = Task.Run(new Func<Task<bool>>(worker.RefreshTokenAsync));
        bool result = await pendingCheck.ContinueWith(task => task, CancellationToken.None, TaskContinuationOptions.RunContinuationsAsynchronously, TaskScheduler.Default).Unwrap().ConfigureAwait(false);
        pendingCheck = null;
        return result;
    }

    /// <summary>Drops the token after a failed check (twin: SpeechEventHandler Disconnect).</summary>
    private void Close()
    {
        accountToken = null;
        tokenStore.DeleteToken(KnownGuids.SecondId);
    }

    /// <summary>Connects the chat (twin: ChatCommandHandler ConnectChatAsync).</summary>
    private async Task ConnectChatAsync()
    {
        if (IsSocketOpen(clientSocket))
        {
            return;
        }
        isChatStopped = false;
        Log.Information("Connecting to the Twitch chat");
        clientSocket.Url = settings.twitch.ChatUrl;
        if (!await clientSocket.ConnectAsync().ConfigureAwait(false))
        {
            OnChatClosed(clientSocket, WebSocketCloseStatus.EndpointUnavailable);
        }
    }

    /// <summary>Connects EventSub (twin: ChatCommandHandler InitializeAsync).</summary>
    private async Task ConnectEventSubAsync()
    {
        if (IsEventSubOpen(eventSub))
        {
            return;
        }
        isEventSubStopped = false;
        Log.Information("Connecting to Twitch EventSub");
        eventSub.Url = settings.twitch.EventSubUrl;
        if (!await SendSessionParts().ConfigureAwait(false))
        {
            OnEventSubClosed(eventSub, WebSocketCloseStatus.EndpointUnavailable);
        }
    }

    /// <summary>Connects PubSub (twin: SpeechEventHandler EnsureChannelAsync).</summary>
    private async Task ConnectPubSubAsync()
    {
        if (IsPubSubOpen(pubSub))
        {
            return;
        }
        isPubSubStopped = false;
        Log.Information("Connecting to Twitch PubSub");
        pubSub.Url = settings.twitch.PubSubUrl;
        if (!await pubSub.ConnectAsync().ConfigureAwait(false))
        {
            OnPubSubClosed(pubSub, WebSocketCloseStatus.EndpointUnavailable);
        }
    }

    private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
    {
        await RefreshAsync().ConfigureAwait(false);
    }

    // ---- PubSub (twins: SpeechEventHandler RaiseHeartbeat, RaiseTimeoutWarning, FlushBuffer)

    private void OnPubSubConnected(object sender, EventArgs e)
    {
        LogInformation("Connected to Twitch PubSub");
        pubSubReconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
    }

    private void OnPubSubClosed(object sender, WebSocketCloseStatus status)
    {
        PubSubClosed?.Invoke(this, new SpeakerStatus
        {
            WillReconnect = !isPubSubStopped,
            ReconnectSeconds = (int)TimeSpan.FromMilliseconds(pubSubReconnectTimer.Interval).TotalSeconds
        });
        LogInformation("Disconnected from Twitch PubSub");
        if (isStopped || isPubSubStopped)
        {
            return;
        }
        if (pubSubReconnectTimer.Enabled)
        {
            pubSubReconnectTimer.Elapsed -= OnPubSubReconnectTimerElapsedAsync;
            pubSubReconnectTimer.Stop();
        }
        pubSubReconnectTimer.Elapsed += OnPubSubReconnectTimerElapsedAsync;
        pubSubReconnectTimer.Start();
    }

    private void SyncSubscriptions(object sender, EventArgs e)
    {
        LogDebug("Listening to the PubSub topics");
        SetPubSubToken(pubSub, accountToken?.AccessToken);
        SetPubSubUserId(pubSub, _account?.Id);
        SetPubSubChannelId(pubSub, _account?.Id);
        pubSub.Listen();
    }

    // ---- EventSub

    private void OnEventSubReconnecting(object sender, EventArgs e)
    {
        LogInformation("Twitch EventSub moves to another address");
    }

    /// <summary>A raid (twin: SpeechEventHandler OnRaid, the RaidAnnouncement flow).</summary>
    private async void OnRaidAsync(object sender, BanArgs raid)
    {
        Viewer viewer = await AddOrUpdateViewerAsync(raid.UserId, raid.UserLogin, raid.UserName, default(ViewerRole), null).ConfigureAwait(false);
        if (!settings.Enabled || !settings.events.Speak || !settings.events.Raids)
        {
            return;
        }
        int minimumRaiders = settings.events.RaidMinRaiders;
        if (minimumRaiders > 0 && minimumRaiders > raid.Viewers)
        {
            return;
        }
        Audience<string, int> audience = new Audience<string, int>(GetDisplayName(viewer), raid.Viewers);
        string text = TemplateFormatter.Format(settings.events.GetEventString(EventString.Raid), new object[] { audience });
        RaiseMessageLogged("Twitch", string.Format("{0} is raiding with {1} viewers", viewer.Display, raid.Viewers));
        RaiseMessageLogged("Speech", "Speaking: " + text);
        SpeakEvent(text, "Raid", raid, viewer);
    }

    /// <summary>A reward changed (twin: SpeechEventHandler OnRewardChanged, the RewardSubmission flow).</summary>
    private void OnRewardUpdated(object sender, CheerEventArgs changed)
    {
        Character reward = settings.channelPoints.Rewards.FirstOrDefault(c => c.Id == changed.Id);
        if (reward == null)
        {
            return;
        }
        reward.Cost = changed.Cost;
        reward.Name = changed.Title;
        reward.UserInput = changed.IsUserInputRequired;
        settings.Save();
        rewardUpdatedHandler?.Invoke(this, reward);
    }

    /// <summary>A reward removed (twin: SpeechEventHandler OnRewardRemoved, the RewardRedemption flow).</summary>
    private void OnRewardRemoved(object sender, AnonymousCheerEventArgs removed)
    {
        Character reward = settings.channelPoints.Rewards.FirstOrDefault(c => c.Id == removed.Id);
        if (reward == null)
        {
            return;
        }
        settings.channelPoints.Rewards.Remove(reward);
        settings.Save();
        RewardRemoved?.Invoke(this, reward);
    }

    /// <summary>A channel-point redemption (twin: the ChannelPoints state machine of PageLoader v0.1.1).</summary>
    private async void OnRedemptionAsync(object sender, GoalEventArgs redemption)
    {
        Viewer viewer = await AddOrUpdateViewerAsync(redemption.UserId, redemption.UserLogin, redemption.UserName, ViewerRole.Unknown, null).ConfigureAwait(false);
        RaiseMessageLogged("Twitch", string.Format("{0} redeemed {1} for {2} points", viewer.Display, redemption.Reward.Title, redemption.Reward.Cost));
        if (!settings.Enabled || !settings.events.Speak || !settings.events.ChannelPoints)
        {
            return;
        }
        Character reward = settings.channelPoints.Rewards.FirstOrDefault(c => c.Id == redemption.Reward.Id);
        redemptionStore.RecordRedemption(viewer, redemption.Id, redemption.Reward.Id, redemption.Reward.Title, redemption.Reward.Cost);
        if (reward == null)
        {
            reward = new Character
            {
                Id = redemption.Reward.Id,
                Name = redemption.Reward.Title,
                Cost = redemption.Reward.Cost,
                UserInput = redemption.Reward.IsUserInputRequired,
                Ignored = false,
                SayInput = false,
                Voice = Guid.Empty
            };
            settings.channelPoints.Rewards.Add(reward);
            settings.Save();
            RewardAdded?.Invoke(this, reward);
        }
        if (reward.Ignored)
        {
            return;
        }
        CostedItem<int, string, string, string> item = new CostedItem<int, string, string, string>(redemption.Reward.Cost, GetDisplayName(viewer), redemption.Reward.Title, redemption.UserInput);
        if (reward.HasMessages || !settings.channelPoints.SpeakGeneric)
        {
            if (reward.SayInput)
            {
                if (!IsTextEmpty(redemption.UserInput))
                {
                    SpeakEvent(redemption.UserInput, ConcatStrings("Reward input: ", reward.Name), redemption, viewer, reward.Voice);
                }
            }
            else if (reward.HasMessages)
            {
                SpeakEvent(TemplateFormatter.Format(reward.PickRandomMessage(), new object[] { item }), ConcatStrings("Reward: ", reward.Name), redemption, viewer, reward.Voice);
            }
            return;
        }
        SpeakEvent(TemplateFormatter.Format(settings.events.GetEventString(EventString.ChannelPoints), new object[] { item }), "Channel points", redemption, viewer);
    }

    /// <summary>Loads the channel's rewards into the settings (twins: the LoadRewards state machine, SpeechEventHandler RefreshRewardsAsync).</summary>
    private async Task LoadRewardsAsync()
    {
        List<ChatBadge> rewards = await ExecuteAsync<List<ChatBadge>>(GetRewardsAsync).ConfigureAwait(false);
        if (rewards == null || rewards.Count == 0)
        {
            return;
        }
        foreach (ChatBadge item in rewards)
        {
            IdFilter filter = new IdFilter();
            filter.Target = item;
            Character reward = settings.channelPoints.Rewards.FirstOrDefault(new Func<Character, bool>(filter.MatchesId));
            if (reward == null)
            {
                reward = new Character
                {
                    Id = item.Id,
                    Name = item.Title,
                    Cost = item.Cost,
                    UserInput = item.IsUserInputRequired,
                    Ignored = false,
                    SayInput = false,
                    Voice = Guid.Empty
                };
                settings.channelPoints.Rewards.Add(reward);
                RewardAdded?.Invoke(this, reward);
            }
            else
            {
                reward.Cost = item.Cost;
                reward.Name = item.Title;
                reward.UserInput = item.IsUserInputRequired;
                rewardUpdatedHandler?.Invoke(this, reward);
            }
        }
        settings.Save();
    }

    // ---- chat (twins: ChatCommandHandler HandleSubscriptionMessage and HandleWhisper, SpeechEventHandler RefreshModeratorsAsync)

    /// <summary>A new subscription.</summary>
    private async void OnSubscription(ClientConnectedEventArgs message)
    {
        _subscriberIds.Add(message.UserId);
        Viewer viewer = await AddOrUpdateViewerAsync(message.UserId, message.UserLogin, message.UserName, default(ViewerRole), null).ConfigureAwait(false);
        if (!settings.Enabled || !settings.events.Speak || !settings.events.Subscriptions)
        {
            return;
        }
        string tier = TierFormatter.ToTierKey(message.Tier);
        string name = GetDisplayName(viewer);
        string text = message.Message.Trim();
        if (TryFilterBadWords(ref text))
        {
            RaiseMessageLogged("Filter", "Removed bad words from the message of " + viewer.Display);
            text = string.Empty;
        }
        if (!string.IsNullOrEmpty(text))
        {
            ApplyEmoteFilters(message.Emotes, new List<EmoteDefinition>(), ref text);
        }
        if (!string.IsNullOrEmpty(text) && settings.UrlFilter != ProfanityFilterMode.Disabled)
        {
            int urlIndex = text.IndexOf("http");
            if (urlIndex > -1)
            {
                if (settings.UrlFilter != ProfanityFilterMode.Strip)
                {
                    RaiseMessageLogged("Speech", "Dropped the message of " + viewer.Display + ": it holds a link");
                    text = string.Empty;
                }
                else
                {
                    RaiseMessageLogged("Speech", "Cut the link from the message of " + viewer.Display);
                    text = text.Substring(0, urlIndex);
                }
            }
        }
        if (!string.IsNullOrEmpty(text) && ExceedsMaxWords(text, out int wordCount))
        {
            RaiseMessageLogged("Filter", string.Format("{0}: {1} words is too long: {2}", viewer.Display, wordCount, text));
            text = string.Empty;
        }
        TierMessageRecord<string, string, string> record = new TierMessageRecord<string, string, string>(name, tier, text);
        string template = message.Message.Length <= 0
            ? settings.events.GetEventString(EventString.Sub)
            : settings.events.GetEventString(EventString.SubWithMessage);
        string spoken = TemplateFormatter.Format(template, new object[] { record });
        RaiseMessageLogged("Twitch", string.Format("{0} subscribed ({1})", viewer.Display, tier));
        RaiseMessageLogged("Speech", "Speaking: " + spoken);
        SpeakEvent(spoken, "Subscription", message, viewer);
    }

    /// <summary>A whisper: the built-in commands, when whisper commands are on.</summary>
    private async void OnWhisper(ChatNoticeArgs notice)
    {
        if (!settings.WhisperCommands)
        {
            return;
        }
        Viewer viewer = await AddOrUpdateViewerAsync(notice.UserId, notice.Login, notice.DisplayName, default(ViewerRole), null).ConfigureAwait(false);
        string text = notice.Text.Trim();
        if (text.StartsWith(CommandPrefix, StringComparison.OrdinalIgnoreCase))
        {
            HandleCommand(viewer, text, false);
        }
    }

    /// <summary>
    /// A built-in command ("!speaker skip", from chat or a whisper): the broadcaster (the signed-in account) and
    /// moderators give the same commands as the remote control; the answer goes to chat unless the output is silenced.
    /// </summary>
    private void HandleCommand(Viewer viewer, string text, bool reply)
    {
        if (viewer == null || (viewer.Role != ViewerRole.Broadcaster && viewer.Role != ViewerRole.Moderator && viewer.Id != _account?.Id))
        {
            return;
        }
        string[] words = text.Substring(CommandPrefix.Length).Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        var payload = new Newtonsoft.Json.Linq.JObject { ["event"] = words[0].ToLowerInvariant() };
        if (words.Length > 1)
        {
            payload["state"] = words[1].Trim().ToLowerInvariant();
        }
        EventHandler<Tuple<string, string>> answer = (sender, pair) => { if (reply) EnqueueMessage(pair.Item2); };
        messageLoggedHandler += answer;
        try
        {
            OnCommandReceived(this, new DiscoveryMessage { Message = (string)payload["event"], Payload = payload });
        }
        finally
        {
            messageLoggedHandler -= answer;
        }
    }

    /// <summary>Moderators and VIPs of the channel into the viewers (twin: SpeechEventHandler RefreshModeratorsAsync).</summary>
    private async Task SyncRolesAsync()
    {
        IEnumerable<ChatMessage2> moderators = await ExecuteAsync<IEnumerable<ChatMessage2>>(GetModeratorsAsync).ConfigureAwait(false);
        IEnumerable<ChatMessage2> vips = await ExecuteAsync<IEnumerable<ChatMessage2>>(GetVipsAsync).ConfigureAwait(false);
        if (moderators == null)
        {
            return;
        }
        List<ChatMessage2> moderatorList = moderators.ToList();
        List<ChatMessage2> vipList = vips?.ToList() ?? new List<ChatMessage2>();
        RaiseMessageLogged("Roles", string.Format("{0} moderators and {1} VIPs in the channel of {2}", moderatorList.Count, vipList.Count, _account.Display));
        _viewerRepository.SyncViewers(moderatorList, vipList);
    }

    // ---- viewers and events

    /// <summary>A viewer from an event or chat: the stored one, else a new one (its display name looked up when missing).</summary>
    private async Task<Viewer> AddOrUpdateViewerAsync(string id, string login, string display, ViewerRole role, string unused)
    {
        return await LoadViewerAsync(id, display, login, role).ConfigureAwait(false);
    }

    /// <summary>Speaks an event's text with the events' voice (else the default), the report naming the event.</summary>
    private void SpeakEvent(string text, string name, EventArgs data, Viewer viewer, Guid? voiceId = null)
    {
        if (IsTextEmpty(text))
        {
            return;
        }
        DeviceModel device = voiceId.HasValue && voiceId != Guid.Empty
            ? speakers.FindSpeakerInIds(voiceId, settings.events.Voice, settings.DefaultVoice)
            : speakers.FindSpeakerInIds(settings.events.Voice, settings.DefaultVoice);
        if (device == null)
        {
            return;
        }
        VoicePreset preset = device.GetRandomVoice();
        if (preset == null)
        {
            return;
        }
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.textToSpeech.DeviceGuid);
        EventReport report = new EventReport { Message = name, EventData = data, Target = preset, Label = text };
        try
        {
            speechService.SpeakText(text, preset, deviceId, report);
        }
        catch (SuffixedException)
        {
            LogDebug(preset.Name + " could not speak for " + viewer?.Display);
            RaiseMessageLogged("Filter", preset.Name + " could not speak for " + viewer?.Display);
        }
    }

    private sealed partial class IdFilter
    {
        public ChatBadge Target;
    }

    /// <summary>Matches a custom voice command by its first word (twin: SpeechEventHandler CommandMatcher).</summary>
    private sealed class ArgumentHolder
    {
        public string Keyword;

        internal bool Matches(VoiceCommand command)
        {
            return string.Equals(Keyword, command.Command, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>The end of a cooldown set by the program (the compiler's closure of ApplyCooldownAsync).</summary>
    private sealed class Cooldown
    {
        public int Seconds;

        internal DateTime Update(string key, DateTime previous)
        {
            return DateTime.Now.AddSeconds(Seconds);
        }
    }

    /// <summary>The end of a timeout, for the cooldowns (the compiler's closure of OnUserTimedOut).</summary>
    private sealed class DeadlineCalculator
    {
        public TimeoutEventArgs Timeout;

        internal DateTime UpdateDeadline(string key, DateTime previous)
        {
            return DateTime.Now.AddSeconds(Timeout.Duration);
        }
    }

    // ---- one-line helpers (beside those of PageLoader.Helpers.cs)

    internal static Task<List<ChatMessage2>> FetchChattersAsync(ChatChannel channel, ChatMessage2 account)
    {
        return channel.GetChattersAsync(account.Id);
    }

    internal static async Task<Account> FetchCurrentUserAsync(ChatChannel channel)
    {
        return await channel.GetCurrentUserAsync().ConfigureAwait(false);
    }

    internal static Task<List<ChatMessage2>> FetchSubscribersAsync(ChatChannel channel, string broadcasterId)
    {
        return channel.GetSubscribersAsync(broadcasterId);
    }

    internal static async Task<IEnumerable<ChatMessage2>> FetchModeratorsAsync(ChatChannel channel, string broadcasterId)
    {
        return await channel.GetModeratorsAsync(broadcasterId).ConfigureAwait(false);
    }

    internal static async Task<IEnumerable<ChatMessage2>> FetchVipsAsync(ChatChannel channel, string broadcasterId)
    {
        return await channel.GetVipsAsync(broadcasterId).ConfigureAwait(false);
    }

    internal static Task<List<ChatBadge>> FetchCustomRewardsAsync(ChatChannel channel, string broadcasterId, bool onlyManageable)
    {
        return channel.GetCustomRewardsAsync(broadcasterId, onlyManageable);
    }

    internal static string GetEmoteName(ChatToken emote) => emote.Name;

    internal static int GetEmoteStartIndex(ChatToken emote) => emote.StartIndex;

    internal static int GetEmoteEndIndex(ChatToken emote) => emote.EndIndex;

    internal static bool IsAction(ChannelState message) => message.IsAction;

    internal static bool IsHighlighted(ChannelState message) => message.IsHighlighted;

    internal static int GetLength(string text) => text.Length;

    internal static string TailFrom(string text, int start) => text.Substring(start);

    internal static StringBuilder NewBuilder() => new StringBuilder();

    internal static void AppendText(StringBuilder builder, string text) => builder.Append(text);

    internal static string ToText(object value) => value.ToString();

    internal static bool NotEqual(string first, string second) => first != second;

    internal static string JoinStrings(string separator, IEnumerable<string> values) => string.Join(separator, values);

    internal static string TrimTrailing(string text, char[] characters) => text.TrimEnd(characters);

    internal static string RemoveRange(string text, int start, int count) => text.Remove(start, count);

    internal static string GetTargetUserId(ModerationEventArgs e) => e.TargetUserId;

    internal static string GetTargetUserLogin(ModerationEventArgs e) => e.TargetUserLogin;

    internal static long GetDuration(ModerationEventArgs e) => e.Duration;

    internal static string FormatPair(string format, object first, object second) => string.Format(format, first, second);

    internal static int GetGoalAmount(GoalSnapshotEventArgs goal) => goal.Amount;

    internal static int GetGoalContributed(GoalSnapshotEventArgs goal) => goal.Contributed;

    private bool HasFlagSet(UserRoles roles, UserRoles flag) => (roles & flag) == flag;

    private static string ReadJsonString(Newtonsoft.Json.Linq.JToken token) => UdpDiscoveryListener.ToStringValue(token);

    private static bool HasKey(Newtonsoft.Json.Linq.JObject json, string key) => json != null && json.ContainsKey(key);

    private static Newtonsoft.Json.Linq.JToken GetJsonToken(Newtonsoft.Json.Linq.JObject json, string key) => json?[key] ?? Newtonsoft.Json.Linq.JValue.CreateNull();
}

/// <summary>Walks an exception and its inner exceptions (for the Twitch calls' error logs).</summary>
public static class ExceptionExtensions
{
    public static IEnumerable<Exception> Traverse(Exception exception, Func<Exception, Exception> next)
    {
        for (Exception current = exception; current != null; current = next(current))
        {
            yield return current;
        }
    }
}

/// <summary>A notice for the window (title, text, whether it is an error).</summary>
public class StatusEventArgs : EventArgs
{
    public StatusEventArgs(string title, string message, bool isError)
    {
        Title = title;
        Message = message;
        IsError = isError;
    }

    public string Title { get; }
    public string Message { get; }
    public bool IsError { get; }
}

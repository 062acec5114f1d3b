// Stand-in for Twitch's EventSub client library (Twitch.EventSub), which no package registry serves. It speaks the
// EventSub WebSocket protocol for real: on the session's welcome it subscribes the session to the events the program
// asked for (through the Helix API client), closes on a session_reconnect for the program to connect it again, and
// turns notifications (follow, raid, channel-point rewards and redemptions, hype train) into the events the program
// listens to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

public class ChannelSubscription : TwitchSocket
{
    private readonly ChatChannel _api;
    private readonly List<MessagePart> _parts = new List<MessagePart>();

    public ChannelSubscription(ChatChannel api)
    {
        _api = api;
    }

    /// <summary>The session id Twitch gave in its welcome.</summary>
    public string SessionId { get; private set; }

    /// <summary>Raised when Twitch asks the session to move: the client closes and the program connects it again.</summary>
    public event EventHandler Reconnecting;

    public event EventHandler<ClearChatArgs> Follow;
    public event EventHandler<BanArgs> Raid;
    public event EventHandler<HubUnsubscribeEventArgs> RewardAdded;
    public event EventHandler<CheerEventArgs> RewardUpdated;
    public event EventHandler<AnonymousCheerEventArgs> RewardRemoved;
    public event EventHandler<GoalEventArgs> Redemption;
    public event EventHandler<EventContext> HypeTrainBegan;
    public event EventHandler<AudioEventArgs> HypeTrainProgressed;
    public event EventHandler<HandlerArgs> HypeTrainEnded;

    /// <summary>Sets the events to subscribe to on the next welcome; true when there are any.</summary>
    public Task<bool> SendBatchAsync(List<MessagePart> parts)
    {
        lock (_parts)
        {
            _parts.Clear();
            _parts.AddRange(parts);
            return Task.FromResult(_parts.Count > 0);
        }
    }

    // The session is ready once Twitch has sent its welcome, not when the socket opens.
    protected override Task OnOpenedAsync() => Task.CompletedTask;

    protected override void OnText(string text)
    {
        var json = JObject.Parse(text);
        string type = (string)json["metadata"]?["message_type"];
        var payload = json["payload"] as JObject;
        switch (type)
        {
            case "session_welcome":
                SessionId = (string)payload?["session"]?["id"];
                _ = SubscribeAllAsync();
                break;
            case "session_reconnect":
                Reconnecting?.Invoke(this, EventArgs.Empty);
                _ = CloseAsync();
                break;
            case "notification":
                Dispatch((string)payload?["subscription"]?["type"], payload?["event"] as JObject);
                break;
        }
    }

    private async Task SubscribeAllAsync()
    {
        List<MessagePart> parts;
        lock (_parts)
            parts = _parts.ToList();
        foreach (var part in parts)
        {
            try
            {
                await _api.SubscribeAsync(part.Type, part.Version, part.Condition, SessionId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "EventSub subscription {Type} failed", part.Type);
            }
        }
        RaiseConnected();
    }

    private void Dispatch(string type, JObject data)
    {
        if (data == null)
            return;
        switch (type)
        {
            case "channel.follow": Follow?.Invoke(this, data.ToObject<ClearChatArgs>()); break;
            case "channel.raid": Raid?.Invoke(this, data.ToObject<BanArgs>()); break;
            case "channel.channel_points_custom_reward.add": RewardAdded?.Invoke(this, data.ToObject<HubUnsubscribeEventArgs>()); break;
            case "channel.channel_points_custom_reward.update": RewardUpdated?.Invoke(this, data.ToObject<CheerEventArgs>()); break;
            case "channel.channel_points_custom_reward.remove": RewardRemoved?.Invoke(this, data.ToObject<AnonymousCheerEventArgs>()); break;
            case "channel.channel_points_custom_reward_redemption.add": Redemption?.Invoke(this, data.ToObject<GoalEventArgs>()); break;
            case "channel.hype_train.begin": HypeTrainBegan?.Invoke(this, data.ToObject<EventContext>()); break;
            case "channel.hype_train.progress": HypeTrainProgressed?.Invoke(this, data.ToObject<AudioEventArgs>()); break;
            case "channel.hype_train.end": HypeTrainEnded?.Invoke(this, data.ToObject<HandlerArgs>()); break;
        }
    }
}

/// <summary>One EventSub subscription to make: its type, version and condition on the broadcaster.</summary>
public abstract class MessagePart
{
    protected MessagePart(string type, string version, string broadcasterKey, string broadcasterId)
    {
        Type = type;
        Version = version;
        Condition = new Dictionary<string, string> { [broadcasterKey] = broadcasterId };
    }

    public string Type { get; }
    public string Version { get; }
    public Dictionary<string, string> Condition { get; }
}

/// <summary>channel.follow (needs the moderator, here the broadcaster too).</summary>
public class PairedTextPart : MessagePart
{
    public PairedTextPart(string broadcasterId, string moderatorId) : base("channel.follow", "2", "broadcaster_user_id", broadcasterId)
    {
        Condition["moderator_user_id"] = moderatorId;
    }
}

public class ImagePart : MessagePart
{
    public ImagePart(string id) : base("channel.raid", "1", "to_broadcaster_user_id", id) { }
}

public class LinkPart : MessagePart
{
    public LinkPart(string id) : base("channel.channel_points_custom_reward.add", "1", "broadcaster_user_id", id) { }
}

public class MentionPart : MessagePart
{
    public MentionPart(string id) : base("channel.channel_points_custom_reward.update", "1", "broadcaster_user_id", id) { }
}

public class EmotePart : MessagePart
{
    public EmotePart(string id) : base("channel.channel_points_custom_reward.remove", "1", "broadcaster_user_id", id) { }
}

public class PlainTextPart : MessagePart
{
    public PlainTextPart(string id) : base("channel.channel_points_custom_reward_redemption.add", "1", "broadcaster_user_id", id) { }
}

public class StylePart : MessagePart
{
    public StylePart(string id) : base("channel.hype_train.begin", "1", "broadcaster_user_id", id) { }
}

public class HighlightPart : MessagePart
{
    public HighlightPart(string id) : base("channel.hype_train.progress", "1", "broadcaster_user_id", id) { }
}

public class CodePart : MessagePart
{
    public CodePart(string id) : base("channel.hype_train.end", "1", "broadcaster_user_id", id) { }
}

/// <summary>channel.follow: who followed.</summary>
public class ClearChatArgs : EventArgs
{
    [JsonProperty("user_id")] public string UserId { get; set; }
    [JsonProperty("user_login")] public string UserLogin { get; set; }
    [JsonProperty("user_name")] public string UserName { get; set; }
}

/// <summary>channel.raid: the raiding broadcaster and their viewers.</summary>
public class BanArgs : EventArgs
{
    [JsonProperty("from_broadcaster_user_id")] public string UserId { get; set; }
    [JsonProperty("from_broadcaster_user_login")] public string UserLogin { get; set; }
    [JsonProperty("from_broadcaster_user_name")] public string UserName { get; set; }
    [JsonProperty("viewers")] public int Viewers { get; set; }
}

/// <summary>A custom channel-point reward (added, updated or removed).</summary>
public class CustomRewardEventArgs : EventArgs
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("title")] public string Title { get; set; }
    [JsonProperty("cost")] public int Cost { get; set; }
    [JsonProperty("is_user_input_required")] public bool IsUserInputRequired { get; set; }
}

public class HubUnsubscribeEventArgs : CustomRewardEventArgs { }

public class CheerEventArgs : CustomRewardEventArgs { }

public class AnonymousCheerEventArgs : CustomRewardEventArgs { }

/// <summary>channel_points_custom_reward_redemption.add: who redeemed which reward, and their text.</summary>
public class GoalEventArgs : EventArgs
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("user_id")] public string UserId { get; set; }
    [JsonProperty("user_login")] public string UserLogin { get; set; }
    [JsonProperty("user_name")] public string UserName { get; set; }
    [JsonProperty("user_input")] public string UserInput { get; set; }
    [JsonProperty("reward")] public CustomRewardEventArgs Reward { get; set; }
}

/// <summary>A hype train contributor.</summary>
public class HypeContribution
{
    [JsonProperty("user_id")] public string UserId { get; set; }
    [JsonProperty("user_login")] public string UserLogin { get; set; }
    [JsonProperty("user_name")] public string UserName { get; set; }
    [JsonProperty("total")] public int Total { get; set; }
}

/// <summary>channel.hype_train.begin.</summary>
public class EventContext : EventArgs
{
    [JsonProperty("level")] public int Level { get; set; }
    [JsonProperty("total")] public int Total { get; set; }
    [JsonProperty("goal")] public int Goal { get; set; }
    [JsonProperty("last_contribution")] public HypeContribution LastContribution { get; set; }
}

/// <summary>channel.hype_train.progress.</summary>
public class AudioEventArgs : EventContext { }

/// <summary>channel.hype_train.end.</summary>
public class HandlerArgs : EventArgs
{
    [JsonProperty("level")] public int Level { get; set; }
    [JsonProperty("total")] public int Total { get; set; }
}

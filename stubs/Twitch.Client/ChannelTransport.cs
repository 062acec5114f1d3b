// Stand-in for Twitch's PubSub client library (Twitch.PubSub), which no package registry serves. It speaks the PubSub
// protocol for real: LISTEN to the channel's moderator-action and community-goal topics with the account's token, PING
// every four minutes, and it turns the MESSAGE frames into 011's models (BanEventArgs and TimeoutEventArgs from a
// ModerationMessage, ContributorGoalEventArgs and GoalCompletedEventArgs from a RewardMessage), as the PubSub library
// of the first commit builds them.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ChannelTransport : TwitchSocket
{
    private Timer _ping;

    /// <summary>Raised once the socket is open: the program answers with the topics to listen to.</summary>
    public event EventHandler ListenRequested;

    public event EventHandler<ContributorGoalEventArgs> GoalContribution;
    public event EventHandler<GoalCompletedEventArgs> GoalCompleted;
    public event EventHandler<BanEventArgs> Banned;
    public event EventHandler<TimeoutEventArgs> TimedOut;

    public string UserId { get; set; }
    public string ChannelId { get; set; }
    public string Token { get; set; }

    protected override Task OnOpenedAsync()
    {
        _ping?.Dispose();
        _ping = new Timer(_ => SendRaw("{\"type\":\"PING\"}"), null, TimeSpan.FromMinutes(4), TimeSpan.FromMinutes(4));
        RaiseConnected();
        ListenRequested?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    /// <summary>Listens to the channel's moderator actions and community goals.</summary>
    public void Listen()
    {
        var topics = new JArray("chat_moderator_actions." + UserId + "." + ChannelId, "community-points-channel-v1." + ChannelId);
        SendRaw(new JObject
        {
            ["type"] = "LISTEN", ["nonce"] = Guid.NewGuid().ToString("N"),
            ["data"] = new JObject { ["topics"] = topics, ["auth_token"] = Token }
        }.ToString(Formatting.None));
    }

    /// <summary>Closes the connection (it is opened again by the program's reconnect).</summary>
    public void Reset()
    {
        _ping?.Dispose();
        _ = CloseAsync();
    }

    protected override void OnText(string text)
    {
        var json = JObject.Parse(text);
        switch ((string)json["type"])
        {
            case "RECONNECT":
                Reset();
                break;
            case "MESSAGE":
                string topic = (string)json["data"]?["topic"] ?? string.Empty;
                var message = JObject.Parse((string)json["data"]?["message"] ?? "{}");
                if (topic.StartsWith("chat_moderator_actions."))
                    OnModeration(message.ToObject<ModerationMessage>());
                else if (topic.StartsWith("community-points-channel-v1."))
                    OnGoal((string)message["type"], message.ToObject<RewardMessage>());
                break;
        }
    }

    private void OnModeration(ModerationMessage message)
    {
        switch (message.Data?.ModerationAction)
        {
            case "ban": Banned?.Invoke(this, new BanEventArgs(message)); break;
            case "timeout": TimedOut?.Invoke(this, new TimeoutEventArgs(message)); break;
        }
    }

    private void OnGoal(string type, RewardMessage message)
    {
        if (type == "community-goal-contribution" && message.Data?.Contribution != null)
            GoalContribution?.Invoke(this, new ContributorGoalEventArgs(message, false));
        else if (type == "community-goal-updated" && message.Data?.CommunityGoal?.Status == "ENDED")
            GoalCompleted?.Invoke(this, new GoalCompletedEventArgs(message, false));
    }
}

/// <summary>A PubSub moderator action ("moderation_action": ban, timeout …), as 011's ModerationEventArgs reads it.</summary>
public class ModerationMessage
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("data")] public ModerationData Data { get; set; }

    public class ModerationData
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("moderation_action")] public string ModerationAction { get; set; }
        [JsonProperty("args")] public List<string> Args { get; set; } = new List<string>();
        [JsonProperty("channel_id")] public string ChannelId { get; set; }
        [JsonProperty("target_user_id")] public string TargetUserId { get; set; }
        [JsonProperty("target_user_login")] public string TargetUserLogin { get; set; }
        [JsonProperty("created_by")] public string CreatedBy { get; set; }
        [JsonProperty("created_by_user_id")] public string CreatedByUserId { get; set; }
        [JsonProperty("created_at")] public DateTime? CreatedAt { get; set; }
    }
}

/// <summary>A PubSub community-goal message, as 011's goal models read it.</summary>
public class RewardMessage
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("data")] public GoalData Data { get; set; }

    public class GoalData
    {
        [JsonProperty("timestamp")] public DateTime Timestamp { get; set; }
        [JsonProperty("community_goal")] public Goal CommunityGoal { get; set; }
        [JsonProperty("contribution")] public GoalContribution Contribution { get; set; }
    }

    public class Goal
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("channel_id")] public string ChannelId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("is_in_stock")] public bool InStock { get; set; }
        [JsonProperty("goal_amount")] public int Amount { get; set; }
        [JsonProperty("points_contributed")] public int Contributed { get; set; }
        [JsonProperty("duration_days")] public int Duration { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
    }

    public class GoalContribution
    {
        [JsonProperty("channel_id")] public string ChannelId { get; set; }
        [JsonProperty("goal")] public Goal Goal { get; set; }
        [JsonProperty("user")] public GoalUser User { get; set; }
        [JsonProperty("amount")] public int Amount { get; set; }
    }

    public class GoalUser
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("display_name")] public string Display { get; set; }
    }
}

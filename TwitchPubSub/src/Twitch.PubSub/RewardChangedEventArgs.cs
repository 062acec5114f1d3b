/*
 * Flattens the changed reward inside a RewardMessage into one event-args object whose properties
 * carry their own JSON names, so it can be raised as an event and also written or read with
 * Newtonsoft.Json. The message constructor copies every field once, and the parameterless
 * constructor leaves all properties at their defaults so Newtonsoft.Json can fill them from JSON.
 */
using Newtonsoft.Json;
using System;

public class RewardChangedEventArgs : EventArgs
{
    /// <summary>
    /// Requires b.Data and b.Data.ChangedReward to be non-null; reward fields come from
    /// ChangedReward, while Timestamp comes from Data itself.
    /// </summary>
    public RewardChangedEventArgs(RewardMessage b)
    {
        Timestamp = b.Data.Timestamp;
        ChannelId = b.Data.ChangedReward.ChannelId;
        Cost = b.Data.ChangedReward.Cost;
        RewardId = b.Data.ChangedReward.Id;
        Title = b.Data.ChangedReward.Title;
        Prompt = b.Data.ChangedReward.Prompt;
        InputRequired = b.Data.ChangedReward.IsUserInputRequired;
        BackgroundColor = b.Data.ChangedReward.BackgroundColor;
        Enabled = b.Data.ChangedReward.IsEnabled;
        Paused = b.Data.ChangedReward.IsPaused;
        SubOnly = b.Data.ChangedReward.IsSubOnly;
        // A missing cooldown object gives 0L instead of failing, so a reward with no
        // GlobalCooldown reports 0 seconds.
        GlobalCooldown = b.Data.ChangedReward.GlobalCooldown?.GlobalCooldownSeconds ?? 0L;
    }
    public RewardChangedEventArgs() { }

    [JsonProperty("dateTime")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    [JsonProperty("cost")]
    public int Cost { get; set; }

    [JsonProperty("rewardId")]
    public string RewardId { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("prompt")]
    public string Prompt { get; set; }

    [JsonProperty("inputRequired")]
    public bool InputRequired { get; set; }

    [JsonProperty("backgroundColor")]
    public string BackgroundColor { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("paused")]
    public bool Paused { get; set; }

    [JsonProperty("subOnly")]
    public bool SubOnly { get; set; }

    [JsonProperty("globalCooldown")]
    public long GlobalCooldown { get; set; }
}

/*
 * Builds event args for an updated reward from a RewardMessage by copying Data.UpdatedReward and
 * the message timestamp into flat properties with camelCase JSON names. Its fields match the
 * changed variant one for one, and only the source object inside Data differs. The parameterless
 * constructor leaves everything at defaults so Newtonsoft.Json can fill the properties from JSON.
 */
using Newtonsoft.Json;
using System;

public class RewardUpdatedEventArgs : EventArgs
{
    /// <summary>
    /// Reads every reward field from b.Data.UpdatedReward, so both it and b.Data must be non-null.
    /// </summary>
    public RewardUpdatedEventArgs(RewardMessage b)
    {
        Timestamp = b.Data.Timestamp;
        ChannelId = b.Data.UpdatedReward.ChannelId;
        Cost = b.Data.UpdatedReward.Cost;
        RewardId = b.Data.UpdatedReward.Id;
        Title = b.Data.UpdatedReward.Title;
        Prompt = b.Data.UpdatedReward.Prompt;
        InputRequired = b.Data.UpdatedReward.IsUserInputRequired;
        BackgroundColor = b.Data.UpdatedReward.BackgroundColor;
        Enabled = b.Data.UpdatedReward.IsEnabled;
        Paused = b.Data.UpdatedReward.IsPaused;
        SubOnly = b.Data.UpdatedReward.IsSubOnly;
        // Falls back to 0 when the update carries no cooldown object.
        GlobalCooldown = b.Data.UpdatedReward.GlobalCooldown?.GlobalCooldownSeconds ?? 0L;
    }
    public RewardUpdatedEventArgs() { }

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

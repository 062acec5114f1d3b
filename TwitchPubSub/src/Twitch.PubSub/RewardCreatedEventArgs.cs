/*
 * Builds event args for a newly created reward from a RewardMessage, copying its NewReward fields
 * and the message timestamp into JSON-named properties. It carries fewer fields than the changed
 * and updated variants, with no colour, enabled, paused or sub-only flags.
 */
using Newtonsoft.Json;
using System;

public class RewardCreatedEventArgs : EventArgs
{
    /// <summary>
    /// Requires b.Data.NewReward to be set; a null GlobalCooldown becomes 0 seconds.
    /// </summary>
    public RewardCreatedEventArgs(RewardMessage b)
    {
        Timestamp = b.Data.Timestamp;
        ChannelId = b.Data.NewReward.ChannelId;
        Cost = b.Data.NewReward.Cost;
        RewardId = b.Data.NewReward.Id;
        Title = b.Data.NewReward.Title;
        Prompt = b.Data.NewReward.Prompt;
        InputRequired = b.Data.NewReward.IsUserInputRequired;
        GlobalCooldown = b.Data.NewReward.GlobalCooldown?.GlobalCooldownSeconds ?? 0L;
    }
    public RewardCreatedEventArgs() { }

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

    [JsonProperty("globalCooldown")]
    public long GlobalCooldown { get; set; }
}

using Newtonsoft.Json;

/// <summary>
/// Represents the channel points used and won by a user.
/// </summary>
public class PointsUsageRecord
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }
    
    [JsonProperty("user_login")]
    public string UserLogin { get; set; }

    [JsonProperty("user_name")]
    public string Name { get; set; }

    /// <summary>
    /// Both counts stay 0 when absent from the JSON; values beyond Int32 range fail
    /// deserialization.
    /// </summary>
    [JsonProperty("channel_points_used")]
    public int ChannelPointsUsed { get; set; }

    [JsonProperty("channel_points_won")]
    public int ChannelPointsWon { get; set; }
}

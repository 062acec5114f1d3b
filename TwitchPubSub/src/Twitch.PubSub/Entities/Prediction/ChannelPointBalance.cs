/*
 * Wraps a channel point count; VoteTotals inherits it to add vote counts.
 */
using Newtonsoft.Json;

public class ChannelPointBalance
{
    [JsonProperty("channel_points")]
    public int ChannelPoints { get; set; }

}

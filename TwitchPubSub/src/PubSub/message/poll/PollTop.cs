/*
 * Extends UserRef with the channel points that user contributed.
 */
using Newtonsoft.Json;

public class PollTop : UserRef
{
    [JsonProperty("channel_points_contributed")]
    public int ChannelPointsContributed { get; set; }
}

/*
 * Groups a poll's voting options: multi-choice, subscriber-only and subscriber multiplier as
 * ToggleFeature values, plus channel points voting as a PricedFeature.
 */
using Newtonsoft.Json;

public class VoteSettings
{
    [JsonProperty("multi_choice")]
    public ToggleFeature MultiChoice { get; set; }

    [JsonProperty("subscriber_only")]
    public ToggleFeature SubscriberOnly { get; set; }

    [JsonProperty("subscriber_multiplier")]
    public ToggleFeature SubscriberMultiplier { get; set; }

    [JsonProperty("channel_points_votes")]
    public PricedFeature ChannelPointsVotes { get; set; }

}

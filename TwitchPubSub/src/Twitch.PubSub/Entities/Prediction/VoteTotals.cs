/*
 * Vote counts that also carry the inherited ChannelPoints count.
 */
using Newtonsoft.Json;

public class VoteTotals : ChannelPointBalance
{
    [JsonProperty("total")]
    public int Total { get; set; }

    [JsonProperty("base")]
    public int BaseVotes { get; set; }

}

/*
 * One poll choice, with its id, title, vote totals, channel point tokens and voter count.
 */
using Newtonsoft.Json;
using System;

public class PollChoice
{
    [JsonProperty("choice_id")]
    public Guid Id { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("votes")]
    public VoteTotals Votes { get; set; }

    [JsonProperty("tokens")]
    public ChannelPointBalance Tokens { get; set; }

    [JsonProperty("total_voters")]
    public int TotalVoters { get; set; }

}

/*
 * Holds per-voice request and vote counts read from JSON, and derives total votes and a like
 * percentage.
 */
using Newtonsoft.Json;

public class VoiceStats
{
    [JsonProperty("voice")]
    public string Voice { get; set; }

    [JsonProperty("voicemodel_uuid")]
    public string VoiceModelUuid { get; set; }

    [JsonProperty("n_requests")]
    public long RequestCount { get; set; }

    [JsonProperty("likes")]
    public long Likes { get; set; }

    [JsonProperty("dislikes")]
    public long Dislikes { get; set; }

    [JsonProperty("totalVotes")]
    public long TotalVotes => Likes + Dislikes;

    /// <summary>
    /// Truncates toward zero, so 2 likes of 3 votes gives 66; zero votes gives 0 rather than
    /// dividing by zero.
    /// </summary>
    [JsonProperty("quality")]
    public int Quality => TotalVotes == 0 ? 0 : (int)((float)Likes / (float)TotalVotes * 100);
}

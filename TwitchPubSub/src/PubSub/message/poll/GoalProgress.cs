/*
 * Goal progress read from JSON: a nested level with value and goal, plus totals and remaining
 * seconds.
 */
using Newtonsoft.Json;

public class GoalProgress
{
    [JsonProperty("level")]
    public ProgressLevel Level { get; set; }
    [JsonProperty("value")]
    public int Value { get; set; }
    [JsonProperty("goal")]
    public int Goal { get; set; }
    [JsonProperty("total")]
    public int Total { get; set; }
    [JsonProperty("remaining_seconds")]
    public int RemainingSeconds { get; set; }
}

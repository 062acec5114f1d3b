/*
 * A value and goal pair, read as GoalProgress's level field.
 */
using Newtonsoft.Json;

public class ProgressLevel
{
    [JsonProperty("value")]
    public int Value { get; set; }
    [JsonProperty("goal")]
    public int Goal { get; set; }
}

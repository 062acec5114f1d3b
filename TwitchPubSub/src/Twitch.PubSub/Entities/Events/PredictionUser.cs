/*
 * Identifies a user acting on a prediction; the JSON key "type" maps to Kind.
 */
using Newtonsoft.Json;

public class PredictionUser
{
    [JsonProperty("type")]
    public string Kind { get; set; }

    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("user_display_name")]
    public string UserDisplayName { get; set; }

}

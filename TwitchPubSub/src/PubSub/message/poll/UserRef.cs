/*
 * User ID and display name from JSON, with none of User's equality logic.
 */
using Newtonsoft.Json;

public class UserRef
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }
    [JsonProperty("display_name")]
    public string DisplayName { get; set; }
}

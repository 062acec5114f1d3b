/*
 * Base settings shape carrying only an is_enabled flag from JSON.
 */
using Newtonsoft.Json;

public class SettingsBase
{
    [JsonProperty("is_enabled")]
    public bool IsEnabled { get; set; }
}

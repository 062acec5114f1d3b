/*
 * Describes a channel point reward read from snake_case JSON. Its three limit settings all derive
 * from ToggleSetting, so each one carries an is_enabled flag beside its own limit value, both read
 * from the same nested JSON object.
 */
using Newtonsoft.Json;

public class ChannelPointReward
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("prompt")]
    public string Prompt { get; set; }

    /// <summary>
    /// Cost is an int, so a JSON number outside int range makes Json.NET throw during
    /// deserialization.
    /// </summary>
    [JsonProperty("cost")]
    public int Cost { get; set; }

    [JsonProperty("is_user_input_required")]
    public bool IsUserInputRequired { get; set; }

    [JsonProperty("background_color")]
    public string BackgroundColor { get; set; }

    /// <summary>
    /// If a setting object is absent from the JSON, its property stays null.
    /// </summary>
    [JsonProperty("max_per_stream_setting")]
    public MaxPerStreamSetting MaxPerStreamLimit { get; set; }

    [JsonProperty("max_per_user_per_stream_setting")]
    public MaxPerUserPerStreamSetting MaxPerUserPerStreamLimit { get; set; }

    [JsonProperty("global_cooldown_setting")]
    public GlobalCooldownSetting GlobalCooldownLimit { get; set; }

    [JsonProperty("is_paused")]
    public bool IsPaused { get; set; }

    [JsonProperty("is_in_stock")]
    public bool IsInStock { get; set; }

    [JsonProperty("is_sub_only")]
    public bool IsSubOnly { get; set; }

    [JsonProperty("is_enabled")]
    public bool IsEnabled { get; set; }
}

/// <summary>
/// Base for the limit settings: each derived setting reads is_enabled from the same JSON object as
/// its limit value.
/// </summary>
public class ToggleSetting
{
    [JsonProperty("is_enabled")]
    public bool IsEnabled { get; set; }
}

public class MaxPerStreamSetting : ToggleSetting
{
    [JsonProperty("max_per_stream")]
    public int MaxPerStream { get; set; }
}

public class MaxPerUserPerStreamSetting : ToggleSetting
{
    [JsonProperty("max_per_user_per_stream")]
    public int MaxPerUserPerStream { get; set; }
}

public class GlobalCooldownSetting : ToggleSetting
{
    /// <summary>
    /// The cooldown is a count of seconds held in a long, unlike the int per-stream limits.
    /// </summary>
    [JsonProperty("global_cooldown_seconds")]
    public long GlobalCooldownSeconds { get; set; }
}

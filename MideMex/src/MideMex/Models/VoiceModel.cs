/*
 * Shape that Newtonsoft.Json maps to and from JSON objects describing a voice model, each property
 * bound to a snake_case key through JsonProperty.
 */
using Newtonsoft.Json;

public class VoiceModel
{
    [JsonProperty("category")]
    public string Category { get; set; }

    [JsonProperty("controls")]
    public bool Controls { get; set; }

    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    [JsonProperty("is_active")]
    public bool IsActive { get; set; }

    [JsonProperty("is_private")]
    public bool IsPrivate { get; set; }

    [JsonProperty("is_primary")]
    public bool IsPrimary { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Uses the same voicemodel_uuid key as VoiceStats.VoiceModelUuid.
    /// </summary>
    [JsonProperty("voicemodel_uuid")]
    public string VoiceModelUuid { get; set; }

    [JsonProperty("model_id")]
    public string ModelId { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    [JsonProperty("locale")]
    public string Locale { get; set; }
}

/*
 * Holds one voice's details for JSON (de)serialization with Newtonsoft.Json, each property bound
 * to the snake_case key named in its JsonProperty attribute. Keys missing from the JSON leave
 * defaults: null for strings and collections, false or 0 otherwise.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VoiceDetails
{
    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("history_item_sample_id")]
    public string HistoryItemSampleId { get; set; }

    [JsonProperty("enabled_in_library")]
    public bool EnabledInLibrary { get; set; }

    [JsonProperty("original_voice_id")]
    public string OriginalVoiceId { get; set; }

    [JsonProperty("public_owner_id")]
    public string PublicOwnerId { get; set; }

    /// <summary>
    /// The counts use long, so values beyond the int range still deserialize.
    /// </summary>
    [JsonProperty("liked_by_count")]
    public long LikedByCount { get; set; }

    [JsonProperty("cloned_by_count")]
    public long ClonedByCount { get; set; }

    [JsonProperty("whitelisted_emails")]
    public List<string> WhitelistedEmails { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    /// <summary>
    /// Free-form labels as string pairs; null when absent.
    /// </summary>
    [JsonProperty("labels")]
    public Dictionary<string, string> Labels { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("review_message")]
    public string ReviewMessage { get; set; }

    [JsonProperty("review_status")]
    public string ReviewStatus { get; set; }
}

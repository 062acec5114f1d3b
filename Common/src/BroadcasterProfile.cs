using System;
using Newtonsoft.Json;

/// <summary>
/// Represents the profile of a broadcaster's channel.
/// </summary>
[Serializable]
public class BroadcasterProfile
{
    /// <summary>
    /// The broadcaster's user ID.
    /// </summary>
    [JsonProperty("broadcaster_id")]
    public string BroadcasterId { get; set; }

    /// <summary>
    /// The broadcaster's username.
    /// </summary>
    [JsonProperty("broadcaster_login")]
    public string BroadcasterLogin { get; set; }

    /// <summary>
    /// The broadcaster's display name.
    /// </summary>
    [JsonProperty("broadcaster_name")]
    public string Name { get; set; }

    /// <summary>
    /// URL of the background image.
    /// </summary>
    [JsonProperty("background_image_url")]
    public string BackgroundImageUrl { get; set; }

    /// <summary>
    /// Banner that is displayed on the channel.
    /// </summary>
    [JsonProperty("banner")]
    public string BannerUrl { get; set; }

    /// <summary>
    /// The datetime when the broadcaster has created this channel.
    /// </summary>
    [JsonProperty("created_at")]
    public string CreatedAt { get; set; }

    /// <summary>
    /// The datetime when the broadcaster has last updated this channel.
    /// </summary>
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }

    /// <summary>
    /// Information about the broadcaster.
    /// </summary>
    [JsonProperty("info")]
    public string Info { get; set; }

    /// <summary>
    /// URL of the thumbnail.
    /// </summary>
    [JsonProperty("thumbnail_url")]
    public string ThumbnailUrl { get; set; }

    /// <summary>
    /// The name of the team the broadcaster is affiliated with.
    /// </summary>
    [JsonProperty("team_name")]
    public string TeamName { get; set; }

    /// <summary>
    /// The human readable name of the team the broadcaster is affiliated with.
    /// </summary>
    [JsonProperty("team_display_name")]
    public string TeamDisplayName { get; set; }

    /// <summary>
    /// The ID of the record.
    /// </summary>
    [JsonProperty("id")]
    public string RecordId { get; set; }
}

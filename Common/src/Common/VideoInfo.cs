/*
 * Holds one video record as read from JSON through Newtonsoft.Json: its links, broadcaster and
 * creator, game, language, title, view count, creation time, thumbnail, duration and featured
 * flag. Every property passes straight through to a backing field, except Id, which is an
 * auto-property.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class VideoInfo
{
    [JsonProperty("id")]
    public String Id { get; set; }
    [JsonProperty("url")]
    public String Url { get => url; set => url = value; }
    [JsonProperty("embed_url")]
    public String EmbedUrl { get => embedUrl; set => embedUrl = value; }
    [JsonProperty("broadcaster_id")]
    public String BroadcasterId { get => broadcasterId; set => broadcasterId = value; }
    [JsonProperty("broadcaster_name")]
    public String BroadcasterName { get => broadcasterName; set => broadcasterName = value; }
    /// <summary>
    /// CreatorId is an int while the other ids are strings, so its JSON value must be a number or a
    /// string that Json.NET can convert to one; any other value makes deserialization throw.
    /// </summary>
    [JsonProperty("creator_id")]
    public int CreatorId { get => creatorId; set => creatorId = value; }
    [JsonProperty("creator_name")]
    public String CreatorName { get => creatorName; set => creatorName = value; }
    [JsonProperty("video_id")]
    public String VideoId { get => videoId; set => videoId = value; }
    [JsonProperty("game_id")]
    public String GameId { get => gameId; set => gameId = value; }
    [JsonProperty("language")]
    public String Language { get => language; set => language = value; }
    [JsonProperty("title")]
    public String Title { get => title; set => title = value; }
    [JsonProperty("view_count")]
    public int ViewCount { get => viewCount; set => viewCount = value; }
    [JsonProperty("created_at")]
    public System.DateTime CreatedAt { get => createdAt; set => createdAt = value; }
    [JsonProperty("thumbnail_url")]
    public String ThumbnailUrl { get => thumbnailUrl; set => thumbnailUrl = value; }
    /// <summary>
    /// Duration is a float, so fractional values in the JSON are kept rather than truncated.
    /// </summary>
    [JsonProperty("duration")]
    public float Duration { get => duration; set => duration = value; }
    [JsonProperty("is_featured")]
    public bool IsFeatured { get => isFeatured; set => isFeatured = value; }
    /// <summary>
    /// No field is initialized, so absent keys leave the strings null, the numbers 0, IsFeatured
    /// false and CreatedAt at DateTime.MinValue.
    /// </summary>
    private String url; private String embedUrl; private String broadcasterId; private String broadcasterName; private int creatorId; private String creatorName; private String videoId; private String gameId; private String language; private String title; private int viewCount; private System.DateTime createdAt; private String thumbnailUrl; private float duration; private bool isFeatured;
}

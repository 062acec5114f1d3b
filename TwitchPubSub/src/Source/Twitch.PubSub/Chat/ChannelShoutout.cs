/*
 * Maps a JSON message with "type" and "data" fields onto SocketMessage, whose data part becomes a
 * ShoutoutData. Kind is not read from JSON but worked out from the type text once it has been
 * read.
 */
using Newtonsoft.Json;

public class SocketMessage : EventBase
{
    /// <summary>
    /// Kind is Create only when TypeName exactly matches the literal, case included; a null or any
    /// other type gives Unknown. JsonIgnore keeps it out of serialized output.
    /// </summary>
    [JsonIgnore]
    public CreationStatus Kind { get => IsEqual(this.TypeName, "shoutout_view_count_v1") ? CreationStatus.Create : CreationStatus.Unknown; }

    [JsonProperty("type")]
    public string TypeName { get; set; }
    
    [JsonProperty("data")]
    public ShoutoutData Data { get; set; }

    /// <summary>
    /// Uses string ==, an ordinal, case-sensitive value comparison, so two nulls compare equal.
    /// </summary>
    internal static bool IsEqual(string left, string right)
    {
        return left == right;
    }
}

public class ShoutoutData
{
    [JsonProperty("shoutoutID")]
    public string ShoutoutId { get; set; }
   
    [JsonProperty("broadcasterUserID")]
    public string BroadcasterUserId { get; set; }
   
    [JsonProperty("targetUserID")]
    public string TargetUserId { get; set; }
   
    [JsonProperty("targetLogin")]
    public string TargetLogin { get; set; }
   
    [JsonProperty("targetUserDisplayName")]
    public string TargetUserDisplayName { get; set; }
   
    [JsonProperty("targetUserPrimaryColorHex")]
    public string TargetUserPrimaryColorHex { get; set; }
   
    [JsonProperty("targetUserProfileImageURL")]
    public string TargetUserProfileImageUrl { get; set; }
   
    [JsonProperty("sourceUserID")]
    public string SourceUserId { get; set; }
   
    [JsonProperty("sourceLogin")]
    public string SourceLogin { get; set; }
}

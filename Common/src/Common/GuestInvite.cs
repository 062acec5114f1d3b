/*
 * Describes one invite as read from JSON: who was invited, when, a status string, and four flags
 * that track whether video and audio are enabled separately from whether they are available.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class GuestInvite
{
    [JsonProperty("user_id")]
    public String UserId { get => userId; set => userId = value; }
    [JsonProperty("invited_at")]
    public DateTime InvitedAt { get => invitedAt; set => invitedAt = value; }
    [JsonProperty("status")]
    public String Status { get => status; set => status = value; }
    [JsonProperty("is_video_enabled")]
    public bool IsVideoEnabled { get => isVideoEnabled; set => isVideoEnabled = value; }
    [JsonProperty("is_audio_enabled")]
    public bool IsAudioEnabled { get => isAudioEnabled; set => isAudioEnabled = value; }
    [JsonProperty("is_video_available")]
    public bool IsVideoAvailable { get => isVideoAvailable; set => isVideoAvailable = value; }
    [JsonProperty("is_audio_available")]
    public bool IsAudioAvailable { get => isAudioAvailable; set => isAudioAvailable = value; }
    /// <summary>
    /// Nothing is initialized here, so absent keys leave UserId and Status null, InvitedAt at
    /// DateTime.MinValue and every flag false.
    /// </summary>
    private String userId; private DateTime invitedAt; private String status; private bool isVideoEnabled; private bool isAudioEnabled; private bool isVideoAvailable; private bool isAudioAvailable;
}

/*
 * Describes one slot in a GuestRoom: the user placed in it, whether it is live, its volume and
 * assignment time, and one HostingAvailability value each for audio and video.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class GuestSlot
{
    [JsonProperty("slot_id")]
    public String SlotId { get => slotId; set => slotId = value; }
    [JsonProperty("is_live")]
    public bool IsLive { get => isLive; set => isLive = value; }
    [JsonProperty("user_id")]
    public String UserId { get => userId; set => userId = value; }
    [JsonProperty("user_display_name")]
    public String UserDisplayName { get => userDisplayName; set => userDisplayName = value; }
    [JsonProperty("user_login")]
    public String UserLogin { get => userLogin; set => userLogin = value; }
    /// <summary>
    /// Volume gets no range check here, so any integer in the JSON is stored as given.
    /// </summary>
    [JsonProperty("volume")]
    public int Volume { get => volume; set => volume = value; }
    [JsonProperty("assigned_at")]
    public DateTime AssignedAt { get => assignedAt; set => assignedAt = value; }
    [JsonProperty("audio")]
    public HostingAvailability Audio { get => audio; set => audio = value; }
    [JsonProperty("video")]
    public HostingAvailability Video { get => video; set => video = value; }
    /// <summary>
    /// No field has an initializer, so absent keys leave the strings and both HostingAvailability
    /// values at their defaults and AssignedAt at DateTime.MinValue.
    /// </summary>
    private String slotId; private bool isLive; private String userId; private String userDisplayName; private String userLogin; private int volume; private DateTime assignedAt; private HostingAvailability audio; private HostingAvailability video;
}

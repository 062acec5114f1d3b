/*
 * Describes a follow as a JSON-mapped event with creation time, user name, user id and avatar. It
 * is filled either by deserialization through the parameterless constructor or by copying a
 * UserProfile.
 */
using Newtonsoft.Json;
using System;

public class FollowEvent : EventBase
{
    private DateTime _createdAt;
    private string _username;
    private string _userId;
    private string _avatar;
    [JsonProperty(PropertyName = "createdAt")]
    public DateTime CreatedAt
    {
        get => _createdAt;
        set => _createdAt = value;
    }

    [JsonProperty(PropertyName = "username")]
    public string Username
    {
        get => _username;
        set => _username = value;
    }

    [JsonProperty(PropertyName = "userId")]
    public string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    [JsonProperty(PropertyName = "avatar")]
    public string Avatar
    {
        get => _avatar;
        set => _avatar = value;
    }

    public FollowEvent()
    {
    }

    /// <summary>
    /// Copies the profile's fields one to one, except that ProviderId becomes UserId; a null
    /// profile throws NullReferenceException.
    /// </summary>
    public FollowEvent(UserProfile profile)
    {
        CreatedAt = profile.CreatedAt;
        Username = profile.Username;
        UserId = profile.ProviderId;
        Avatar = profile.Avatar;
    }
}

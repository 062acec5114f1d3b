/*
 * Holds a user's profile as read from JSON: creation time, name, provider id and avatar.
 * FollowEvent copies it field by field.
 */
using Newtonsoft.Json;
using System;

public class UserProfile
{
    private DateTime _createdAt;
    private string _username;
    private string _providerId;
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

    [JsonProperty(PropertyName = "providerId")]
    public string ProviderId
    {
        get => _providerId;
        set => _providerId = value;
    }

    [JsonProperty(PropertyName = "avatar")]
    public string Avatar
    {
        get => _avatar;
        set => _avatar = value;
    }

    public UserProfile()
    {
        // Defaults to the current UTC time, so a profile whose JSON lacks createdAt still has a
        // time. A value present in the JSON overwrites it.
        CreatedAt = DateTime.UtcNow;
    }
}

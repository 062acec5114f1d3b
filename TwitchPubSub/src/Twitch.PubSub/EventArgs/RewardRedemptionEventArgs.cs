/*
 * Carries one reward redemption as event data. The second constructor flattens a
 * ModerationMessageData by reading the nested Data.Redemption object, its Reward and its User, and
 * copies each value into a flat property. The user fields come through three static helpers that
 * call the UserInfo getters. JsonProperty names fix the JSON keys, and several keys differ from
 * their property names, such as dateTime for Timestamp and subOnly for IsSubscriberOnly.
 */
using System;
using Newtonsoft.Json;

public class RewardRedemptionEventArgs : System.EventArgs
{
    private string _id;
    private DateTime _dateTime;
    private string _userId;
    private string _userName;
    private string _displayName;
    private string _channelId;
    private int _cost;
    private string _rewardId;
    private string _title;
    private string _prompt;
    private bool _inputRequired;
    private string _userInput;
    private string _backgroundColor;
    private bool _enabled;
    private bool _paused;
    private bool _subOnly;
    /// <summary>
    /// Cooldown in seconds, taken from the reward's cooldown setting, and 0 when that setting is
    /// absent.
    /// </summary>
    private long _globalCooldown;

    [JsonProperty("id")]
    public string Id { get { return _id; } set { _id = value; } }

    [JsonProperty("dateTime")]
    public DateTime Timestamp { get { return _dateTime; } set { _dateTime = value; } }

    [JsonProperty("userId")]
    public string UserId { get { return _userId; } set { _userId = value; } }

    [JsonProperty("userName")]
    public string UserName { get { return _userName; } set { _userName = value; } }

    [JsonProperty("displayName")]
    public string DisplayName { get { return _displayName; } set { _displayName = value; } }

    [JsonProperty("channelId")]
    public string ChannelId { get { return _channelId; } set { _channelId = value; } }

    [JsonProperty("cost")]
    public int Cost { get { return _cost; } set { _cost = value; } }

    [JsonProperty("rewardId")]
    public string RewardId { get { return _rewardId; } set { _rewardId = value; } }

    [JsonProperty("title")]
    public string Title { get { return _title; } set { _title = value; } }

    [JsonProperty("prompt")]
    public string Prompt { get { return _prompt; } set { _prompt = value; } }

    [JsonProperty("inputRequired")]
    public bool InputRequired { get { return _inputRequired; } set { _inputRequired = value; } }

    [JsonProperty("userInput")]
    public string UserInput { get { return _userInput; } set { _userInput = value; } }

    [JsonProperty("backgroundColor")]
    public string BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }

    [JsonProperty("enabled")]
    public bool IsEnabled { get { return _enabled; } set { _enabled = value; } }

    [JsonProperty("paused")]
    public bool IsPaused { get { return _paused; } set { _paused = value; } }

    [JsonProperty("subOnly")]
    public bool IsSubscriberOnly { get { return _subOnly; } set { _subOnly = value; } }

    [JsonProperty("globalCooldown")]
    public long GlobalCooldown { get { return _globalCooldown; } set { _globalCooldown = value; } }

    public RewardRedemptionEventArgs()
    {
    }

    /// <summary>
    /// Every read goes through b.Data.Redemption, so a null b, Data or Redemption, or a null Reward
    /// or User where they are read, throws NullReferenceException. Only the cooldown setting may be
    /// null.
    /// </summary>
    public RewardRedemptionEventArgs(ModerationMessageData b)
    {
        Id = b.Data.Redemption.Id;
        Timestamp = b.Data.Redemption.DateTime;
        UserId = GetUserId(b.Data.Redemption.User);
        UserName = GetUserName(b.Data.Redemption.User);
        DisplayName = GetDisplayName(b.Data.Redemption.User);
        ChannelId = b.Data.Redemption.ChannelId;
        Cost = b.Data.Redemption.Reward.Cost;
        RewardId = b.Data.Redemption.Reward.Id;
        Title = b.Data.Redemption.Reward.Title;
        Prompt = b.Data.Redemption.Reward.Prompt;
        InputRequired = b.Data.Redemption.Reward.InputRequired;
        // UserInput is read from the redemption itself, not from the reward like the fields around
        // it.
        UserInput = b.Data.Redemption.UserInput;
        BackgroundColor = b.Data.Redemption.Reward.BackgroundColor;
        IsEnabled = b.Data.Redemption.Reward.IsEnabled;
        IsPaused = b.Data.Redemption.Reward.IsPaused;
        IsSubscriberOnly = b.Data.Redemption.Reward.IsSubOnly;
        // The null-conditional yields null when GlobalCooldownSetting is null, and ?? turns that
        // into 0. A setting with 300 seconds gives 300.
        GlobalCooldown = b.Data.Redemption.Reward.GlobalCooldownSetting?.GlobalCooldownSeconds ?? 0;
    }

    /// <summary>
    /// All three helpers receive the same User object, for id, name and display name. A null user
    /// throws NullReferenceException in each of them.
    /// </summary>
    internal static string GetUserId(UserInfo user)
    {
        return user.GetId();
    }

    internal static string GetUserName(UserInfo user)
    {
        return user.GetName();
    }

    internal static string GetDisplayName(UserInfo user)
    {
        return user.GetDisplayName();
    }
}

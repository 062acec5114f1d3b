/*
 * Event payload that flattens a RewardMessage's goal, user and contribution figures into one
 * object with JSON property names. The constructor copies fields from b.Data.Message and its Goal
 * and User parts, takes the timestamp from b.Data, and derives DaysLeft from EndsAt against the
 * local clock at the moment of construction. The second argument marks the event as a test. A
 * parameterless constructor leaves every property at its default for deserialization.
 */
using System;
using Newtonsoft.Json;

public class CampaignEventArgs : EventArgs
{
    private DateTime _time;
    private string _channelId;
    private string _id;
    private string _title;
    private string _description;
    private bool _inStock;
    private int _amount;
    private int _contributed;
    private int _duration;
    private DateTime _startedAt;
    private DateTime _endsAt;
    private int _daysLeft;
    private string _userId;
    private string _userName;
    private string _displayName;
    private int _userContributed;
    private int _userStreamContributed;
    private int _userTotalContributed;
    private bool _isTest;
    [JsonProperty("dateTime")]
    public DateTime Timestamp
    {
        get
        {
            return _time;
        }
        set
        {
            _time = value;
        }
    }
    [JsonProperty("channelId")]
    public string ChannelId
    {
        get
        {
            return _channelId;
        }
        set
        {
            _channelId = value;
        }
    }
    [JsonProperty("id")]
    public string Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }
    [JsonProperty("title")]
    public string Title
    {
        get
        {
            return _title;
        }
        set
        {
            _title = value;
        }
    }
    [JsonProperty("description")]
    public string Description
    {
        get
        {
            return _description;
        }
        set
        {
            _description = value;
        }
    }
    [JsonProperty("inStock")]
    public bool InStock
    {
        get
        {
            return _inStock;
        }
        set
        {
            _inStock = value;
        }
    }
    [JsonProperty("amount")]
    public int Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value;
        }
    }
    [JsonProperty("contributed")]
    public int Contributed
    {
        get
        {
            return _contributed;
        }
        set
        {
            _contributed = value;
        }
    }
    [JsonProperty("duration")]
    public int Duration
    {
        get
        {
            return _duration;
        }
        set
        {
            _duration = value;
        }
    }
    [JsonProperty("startedAt")]
    public DateTime StartedAt
    {
        get
        {
            return _startedAt;
        }
        set
        {
            _startedAt = value;
        }
    }
    [JsonProperty("endsAt")]
    public DateTime EndsAt
    {
        get
        {
            return _endsAt;
        }
        set
        {
            _endsAt = value;
        }
    }
    /// <summary>
    /// Set only by the two-argument constructor; it is a count taken at build time and does not
    /// change as time passes.
    /// </summary>
    [JsonProperty("daysLeft")]
    public int DaysLeft
    {
        get
        {
            return _daysLeft;
        }
        set
        {
            _daysLeft = value;
        }
    }
    [JsonProperty("userId")]
    public string UserId
    {
        get
        {
            return _userId;
        }
        set
        {
            _userId = value;
        }
    }
    [JsonProperty("userName")]
    public string UserName
    {
        get
        {
            return _userName;
        }
        set
        {
            _userName = value;
        }
    }
    [JsonProperty("displayName")]
    public string DisplayName
    {
        get
        {
            return _displayName;
        }
        set
        {
            _displayName = value;
        }
    }
    [JsonProperty("userContributed")]
    public int UserContributed
    {
        get
        {
            return _userContributed;
        }
        set
        {
            _userContributed = value;
        }
    }
    [JsonProperty("userStreamContributed")]
    public int UserStreamContributed
    {
        get
        {
            return _userStreamContributed;
        }
        set
        {
            _userStreamContributed = value;
        }
    }
    /// <summary>
    /// The three user counters are copied independently; nothing here checks that the stream or
    /// total figures are at least UserContributed.
    /// </summary>
    [JsonProperty("userTotalContributed")]
    public int UserTotalContributed
    {
        get
        {
            return _userTotalContributed;
        }
        set
        {
            _userTotalContributed = value;
        }
    }
    [JsonProperty("isTest")]
    public bool IsTest
    {
        get
        {
            return _isTest;
        }
        set
        {
            _isTest = value;
        }
    }

    /// <summary>
    /// Used by Newtonsoft.Json when deserializing; properties keep their defaults (null strings,
    /// zero numbers, DateTime.MinValue, false) until the JSON sets them.
    /// </summary>
    public CampaignEventArgs()
    {

    }
    /// <summary>
    /// Reads b.Data, b.Data.Message and its Goal and User directly; if any of these is null, an
    /// exception is thrown partway through, after some properties are already set.
    /// </summary>
    public CampaignEventArgs(RewardMessage b, bool @as)
    {
        Timestamp = b.Data.Timestamp;
        ChannelId = b.Data.Message.ChannelId;
        Id = b.Data.Message.Goal.Id;
        Title = b.Data.Message.Goal.Title;
        Description = b.Data.Message.Goal.Description;
        InStock = b.Data.Message.Goal.InStock;
        Amount = b.Data.Message.Goal.Amount;
        Contributed = b.Data.Message.Goal.Contributed;
        Duration = b.Data.Message.Goal.Duration;
        StartedAt = b.Data.Message.Goal.StartedAt;
        EndsAt = b.Data.Message.Goal.EndsAt;
        // Depends on EndsAt having been assigned above. The TimeSpan's total days are rounded,
        // then cast to int: 2.6 days gives 3, 2.5 gives 2 under midpoint-to-even, and a goal that
        // has already ended gives a negative count.
        DaysLeft = (int)RoundDays((EndsAt - DateTime.Now).TotalDays);
        UserId = b.Data.Message.User.Id;
        // Login fills UserName and Display fills DisplayName, so the JSON names differ from the
        // source field names.
        UserName = b.Data.Message.User.Login;
        DisplayName = b.Data.Message.User.Display;
        UserContributed = b.Data.Message.UserContributed;
        UserStreamContributed = b.Data.Message.UserStreamContributed;
        UserTotalContributed = b.Data.Message.UserTotalContributed;
        // The test flag comes from the caller, not from the message.
        IsTest = @as;
    }

    /// <summary>
    /// Math.Round with its default midpoint-to-even rule: 1.5 becomes 2, 2.5 becomes 2, and -1.5
    /// becomes -2.
    /// </summary>
    internal static double RoundDays(double b)
    {
        return Math.Round(b);
    }
}

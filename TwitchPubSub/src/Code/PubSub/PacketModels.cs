using System;

using Newtonsoft.Json;

public class MessageHeader : EventBase
{
    /// <summary>
    /// Message type
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// Server timestamp
    /// </summary>
    [JsonProperty("server_time")]
    public decimal ServerTime { get; set; }
}

public class SubscriptionInfo : EventBase
{
    /// <summary>
    /// Derived from Context and excluded from JSON, so serializing this object never writes it back
    /// out. The comparison ignores case.
    /// </summary>
    [JsonIgnore]
    public bool IsContextOne => string.Equals(ContextConstants.SubAlert, Context, StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsContextTwo => string.Equals(ContextConstants.SubMessage, Context, StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsContextThree => string.Equals(ContextConstants.SubGiftAlert, Context, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Fields missing from the packet keep their defaults: null for strings, 0 for the month
    /// counts.
    /// </summary>
    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("user_name")]
    public string UserName { get; set; }

    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("channel_name")]
    public string ChannelName { get; set; }

    [JsonProperty("sub_plan")]
    public string SubPlan { get; set; }

    [JsonProperty("cumulative_months")]
    public int CumulativeMonths { get; set; }

    [JsonProperty("streak_months")]
    public int StreakMonths { get; set; }

    [JsonProperty("context")]
    public string Context { get; set; }

    /// <summary>
    /// Null when the packet carries no "sub_message" object.
    /// </summary>
    [JsonProperty("sub_message")]
    public ChatMessage SubMessage { get; set; }

    /// <summary>
    /// User ID of the subscription recipient
    /// </summary>
    [JsonProperty("recipient_id")]
    public string RecipientId { get; set; }

    [JsonProperty("recipient_user_name")]
    public string RecipientUserName { get; set; }

    [JsonProperty("recipient_display_name")]
    public string RecipientDisplayName { get; set; }
}

public class CommercialMessage : MessageHeader
{
    /// <summary>
    /// Length in seconds
    /// </summary>
    [JsonProperty("length")]
    public int Length { get; set; }

    /// <summary>
    /// Whether or not it relates to a scheduled broadcast
    /// </summary>
    [JsonProperty("scheduled")]
    public bool Scheduled { get; set; }
}

public class ViewerCountMessage : MessageHeader
{
    /// <summary>
    /// Number of viewers of the stream
    /// </summary>
    [JsonProperty("viewers")]
    public int Viewers { get; set; }
}

public class CommercialEventArgs : EventArgs
{
    /// <summary>
    /// Type of message.
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// Jitter time. (in seconds)
    /// </summary>
    [JsonProperty("jitterTime")]
    public int JitterTime { get; set; }

    /// <summary>
    /// Warmup time. (in seconds)
    /// </summary>
    [JsonProperty("warmupTime")]
    public int WarmupTime { get; set; }

    /// <summary>
    /// ID of the commercial
    /// </summary>
    [JsonProperty("commercialId")]
    public string CommercialId { get; set; }

    /// <summary>
    /// A public parameterless constructor makes Json.NET build the object through it and fill
    /// properties by setter, instead of binding to the other constructor.
    /// </summary>
    public CommercialEventArgs()
    {

    }

    /// <summary>
    /// Copies the message type and the commercial fields from the payload's Data, so Data must be
    /// populated before this is called.
    /// </summary>
    public CommercialEventArgs(PubSubMessage message)
    {
        Type = message.MessageType;
        JitterTime = message.Data.JitterTime;
        WarmupTime = message.Data.WarmupTime;
        CommercialId = message.Data.CommercialId;
    }
}

public class StreamStopEventArgs : EventArgs
{
    /// <summary>
    /// Length in seconds
    /// </summary>
    [JsonProperty("length")]
    public int Length { get; set; }

    /// <summary>
    /// Whether or not it relates to a scheduled broadcast
    /// </summary>
    [JsonProperty("scheduled")]
    public bool Scheduled { get; set; }

    public StreamStopEventArgs()
    {

    }

    /// <summary>
    /// Copies length and scheduled flag straight from the commercial message; no other fields are
    /// carried over.
    /// </summary>
    public StreamStopEventArgs(CommercialMessage message)
    {
        Length = message.Length;
        Scheduled = message.Scheduled;
    }
}

/// <summary>
/// Serializes under camelCase names, while the inbound packet models use snake_case, so this type's
/// JSON shape differs from the packet it is built from.
/// </summary>
public class BitsDonationMessage : EventArgs
{
    /// <summary>
    /// Timestamp of the donation event.
    /// </summary>
    [JsonProperty("dataTime")]
    public DateTime DataTime { get; set; }

    /// <summary>
    /// ID of the user who donated bits.
    /// </summary>
    [JsonProperty("userId")]
    public string UserId { get; set; }

    /// <summary>
    /// Login of the user who donated bits.
    /// </summary>
    [JsonProperty("userName")]
    public string UserName { get; set; }

    /// <summary>
    /// Indicates whether the user donated Bits anonymously.
    /// </summary>
    [JsonProperty("anonymous")]
    public bool Anonymous { get; set; }

    /// <summary>
    /// ID of the channel where the donation occurred.
    /// </summary>
    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    /// <summary>
    /// Channel where the donation occurred.
    /// </summary>
    [JsonProperty("channelName")]
    public string ChannelName { get; set; }

    /// <summary>
    /// Type of donation.
    /// </summary>
    [JsonProperty("context")]
    public string Context { get; set; }

    /// <summary>
    /// Number of bits donated by the user.
    /// </summary>
    [JsonProperty("bits")]
    public int Bits { get; set; }

    /// <summary>
    /// The user's total number of bits donated.
    /// </summary>
    [JsonProperty("totalBits")]
    public int TotalBits { get; set; }

    /// <summary>
    /// Message the user sent along with the donation.
    /// </summary>
    [JsonProperty("message")]
    public string Message { get; set; }

    public BitsDonationMessage()
    {

    }

    /// <summary>
    /// Flattens the event's Data into this object; renamed fields are mapped by hand, e.g. BitsUsed
    /// becomes Bits and ChatMessage becomes Message.
    /// </summary>
    public BitsDonationMessage(BitsEventMessage eventMessage)
    {
        BitsEventData message = eventMessage.Data;

        DataTime = message.Time;

        UserId = message.UserId;
        UserName = message.UserName;

        Anonymous = message.IsAnonymous;

        ChannelId = message.ChannelId;
        ChannelName = message.ChannelName;

        Context = message.Context;
        Bits = message.BitsUsed;
        TotalBits = message.TotalBitsUsed;

        Message = message.ChatMessage;
    }
}

/*
 * Holds the data of a channel subscription alert, filled either by Json.NET through the
 * JsonProperty names or from a SubscriptionInfo by the second constructor. That constructor copies
 * the user, channel, recipient and message fields as they are, parses the context text into
 * SubContext and maps the plan string onto SubscriptionTier.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ChannelSubscriptionEventArgs : System.EventArgs
{
    [JsonProperty("userId")]
    public string UserId { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    [JsonProperty("channelName")]
    public string ChannelName { get; set; }

    [JsonProperty("context")]
    public SubContext Context { get; set; }

    [JsonProperty("tier")]
    public SubscriptionTier Tier { get; set; }

    [JsonProperty("cumulativeMonths")]
    public int CumulativeMonths { get; set; }

    [JsonProperty("streakMonths")]
    public int StreakMonths { get; set; }

    [JsonProperty("recipientId")]
    public string RecipientId { get; set; }

    [JsonProperty("recipientUserName")]
    public string RecipientUserName { get; set; }        

    [JsonProperty("recipientDisplayName")]
    public string RecipientDisplayName { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("emotes")]
    public List<TextRange> Emotes { get; set; }

    /// <summary>
    /// Json.NET needs this parameterless constructor to create the object before setting the
    /// properties.
    /// </summary>
    public ChannelSubscriptionEventArgs()
    {

    }

    public ChannelSubscriptionEventArgs(SubscriptionInfo d)
    {
        UserId = d.UserId;
        UserName = d.UserName;
        DisplayName = d.DisplayName;
        ChannelId = d.ChannelId;
        ChannelName = d.ChannelName;
        SubContext context;
        // Parsing ignores case, and text that matches no SubContext member, or null, gives the
        // enum's default value instead of throwing.
        Context = Enum.TryParse(d.Context, true, out context) ? context : default(SubContext);
        // The plan strings are matched exactly and with case; any other value, null included,
        // matches no case, so Tier keeps its default value.
        switch (d.SubPlan)
        {
            case "twitch_charity_donation":
                Tier = SubscriptionTier.Donation;
                break;
            case "subscription":
                Tier = SubscriptionTier.One;
                break;
            case "subscription_2000":
                Tier = SubscriptionTier.Two;
                break;
            case "subscription_3000":
                Tier = SubscriptionTier.Three;
                break;
        }
        CumulativeMonths = d.CumulativeMonths;
        StreakMonths = d.StreakMonths;
        RecipientId = d.RecipientId;
        RecipientUserName = d.RecipientUserName;
        RecipientDisplayName = d.RecipientDisplayName;
        // d.SubMessage must not be null here, or this line throws NullReferenceException.
        Message = d.SubMessage.Message;
        Emotes = d.SubMessage.Emotes;
    }
}

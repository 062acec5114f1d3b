/*
 * Holds the alert settings for stream events and picks the text to speak for each event type.
 * Event texts live in a public list of weighted entries that starts with default templates.
 * PickRandomString builds a cumulative weight table for each event type the first time it is
 * asked. It keeps that table in a private cache until AddEventString, RemoveEventString or
 * InvalidateEvent drops it. The remaining members are on/off switches, minimum amounts and an
 * optional voice id, each serialized by its JSON name and raising PropertyChanged when it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class AlertSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Assigns only when the value differs under the default equality comparer, so setting the same
    /// value again raises no PropertyChanged. CallerMemberName fills in the calling property's
    /// name.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region EventStrings
    /// <summary>
    /// Default templates, several per event type for some events. Percent-delimited tokens such as
    /// %from% are kept literally in the text. Entries are matched to an event type by their Type
    /// and filtered by their Enabled flag in PickRandomString.
    /// </summary>
    [JsonProperty("eventStrings")]
    public ObservableCollection<WeightedEvent> EventStrings { get; set; } = new ObservableCollection<WeightedEvent>
    {
        new WeightedEvent(Speaker.bot.Enums.EventString.Follow,0f,"%from% just followed, thank you.",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.Follow,0f,"Thanks for following %from%. Great job.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Sub,0f,"A new Tier %tier% sub from %from%, thanks",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.SubWithMessage,0f,"A new Tier %tier% sub from %from% %message%, thanks",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Resub,0f,"Thanks %from% for staying subbed Kappa",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.ResubWithMessage,0f,"Thanks %from% for staying subbed Kappa Here's your message %message%.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.GiftSub,0f,"Thanks %from% for gifting a tier %tier% sub to %recipient%",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.GiftSubAnon,0f,"Thanks AnAnonymousGifter for gifting a tier %tier% sub to %recipient%",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Raid,0f,"%from% has just raided with %viewerCount%",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.Raid,0f,"%viewerCount% raiders from %from% have joined.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Cheer,0f,"%amount% bits! That's awesome. Thank you %from%!",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.Cheer,0f,"%amount% bits. Thank you %from%. Super job!",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.Cheer,0f,"%from% cheered %amount% bits.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.CheerAnon,0f,"%amount% bits for the Anonymous Cheerer, Great job.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Donation,0f,"%currency% %amount% from %from% Thank you",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.ChannelPoints,0f,"%from% redeemed %reward%",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.ChannelPoints,0f,"They used their channel points to %reward%.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.GiftBomb,0f,"%amount% sub bomb to community! Thanks for the gifts %from%",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.GiftBombWithTotal,0f,"Thanks for your support %from%. That makes %amount% gift subs in your channel.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.HypeTrainStarted,0f,"hype train going!",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.HypeTrainLevelUp,0f,"you are showing real hype up! Level %level%!",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.HypeTrainEnded,0f,"That is the end of the hype train. Amazing support!",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.GoalContribution,0f,"That is %contribution% you added. You are showing huge support.",true),
        new WeightedEvent(Speaker.bot.Enums.EventString.GoalFinished,0f,"The whole community has reached the goal of %target%! Thank you to everyone who helped with that",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.Merchandise,0f,"Thank you %from% for purchasing a %itemName% from the channel shop.",true),

        new WeightedEvent(Speaker.bot.Enums.EventString.StreamElementsTip,0f,"%amount% from %from% thank you %message%",true)
    };
    #endregion

    private bool _speak = true;
    [JsonProperty("speak")]
    public bool Speak
    {
        get => _speak;
        set => SetField(ref _speak, value);
    }


    #region CustomEventStrings
    /// <summary>
    /// Cache of normalized cumulative weight tables, keyed by event type. An entry exists only for
    /// types that had at least two enabled strings when last picked. It stays stale until removed
    /// through the methods below.
    /// </summary>
    private readonly Dictionary<Speaker.bot.Enums.EventString, WeightedString[]> _customEventStrings = new Dictionary<Speaker.bot.Enums.EventString, WeightedString[]>();

    /// <summary>
    /// Adds the entry, then drops that type's cached table so the next pick includes the new
    /// string.
    /// </summary>
    public void AddEventString(WeightedEvent b)
    {
        EventStrings.Add(b);
        CreateCustomEventStrings(b.Type);
    }

    /// <summary>
    /// Removes the entry and drops the cached table for its type, even if the entry was not in the
    /// list.
    /// </summary>
    public void RemoveEventString(WeightedEvent b)
    {
        EventStrings.Remove(b);
        CreateCustomEventStrings(b.Type);
    }

    /// <summary>
    /// Call this after editing an existing entry's text, weight or enabled flag in place. The list
    /// itself does not change, so only the cache needs clearing.
    /// </summary>
    public void InvalidateEvent(Speaker.bot.Enums.EventString b) => CreateCustomEventStrings(b);

    /// <summary>
    /// Despite the name, this only discards the cached table. The table is rebuilt lazily by the
    /// next PickRandomString for that type.
    /// </summary>
    private void CreateCustomEventStrings(Speaker.bot.Enums.EventString b)
    {
        if (_customEventStrings.ContainsKey(b))
        {
            _customEventStrings.Remove(b);
        }
    }

    public string PickRandomString(Speaker.bot.Enums.EventString b)
    {
        // With no enabled strings this returns an empty string. With exactly one, that string
        // comes back directly, without building a table or drawing a random number.
        var enabled = EventStrings.Where(v => v.Type == b && v.Enabled).ToList();
        if (enabled.Count == 0) return string.Empty;
        if (enabled.Count == 1) return enabled[0].String;

        if (!_customEventStrings.ContainsKey(b))
        {
            // A weight of 0 is replaced by a random draw. That draw is fixed inside the cached
            // table until the type is invalidated, so repeated picks share the same odds.
            var a = enabled.Select(v => new WeightedString(v.Weight == 0f ? (float)RandomProvider.NextDouble() : v.Weight, v.String)).ToArray();
            var total = a.Sum(v => v.Weight);
            // Normalizes and accumulates in place. For weights 1, 1, 2: total 4, reciprocal 0.25,
            // so the entries become 0.25 and 0.5. The last entry is set below.
            var reverseTotal = 1f/total;
            total = 0;

            for (var i = 0; i < a.Length - 1; i++)
            {
                total += a[i].Weight * reverseTotal;
                a[i].Weight = total;
            }

            // The last bound is pinned to exactly 1 rather than accumulated. Float rounding could
            // otherwise leave it just under 1 and let the scan run past the end.
            a[a.Length - 1].Weight = 1f;

            _customEventStrings.Add(b, a);
        }

        var s = _customEventStrings[b];
        // Walks to the first bound not below the draw. With bounds 0.25, 0.5, 1 and a draw of 0.6,
        // it skips 0.25 and 0.5 and returns the third string. The pinned 1 stops the loop for any
        // draw up to 1.
        var value = RandomProvider.NextDouble();
        var index = 0;
        while (s[index].Weight < value)
        {
            index++;
        }

        return s[index].Text;
    }

    /// <summary>
    /// Weight is settable because the table is built by overwriting raw weights with cumulative
    /// bounds.
    /// </summary>
    private class WeightedString
    {
        public WeightedString(float weight, string b)
        {
            Weight = weight;
            Text = b;
        }

        public float Weight { get; set; }
        public string Text { get; }
    }
    #endregion

    #region Channel Reward Actions
    private bool _follows = true;
    [JsonProperty("follows")]
    public bool Follows
    {
        get => _follows;
        set => SetField(ref _follows, value);
    }

    private bool _subscriptions = true;
    [JsonProperty("subscriptions")]
    public bool Subscriptions
    {
        get => _subscriptions;
        set => SetField(ref _subscriptions, value);
    }

    private bool _giftBomb = true;
    [JsonProperty("giftBomb")]
    public bool GiftBomb
    {
        get => _giftBomb;
        set => SetField(ref _giftBomb, value);
    }

    private bool _raids = true;
    [JsonProperty("raids")]
    public bool Raids
    {
        get => _raids;
        set => SetField(ref _raids, value);
    }

    /// <summary>
    /// The int thresholds default to 0. This class only stores them; it does not enforce them.
    /// </summary>
    private int _raidMinRaiders;
    [JsonProperty("raidMinRaiders")]
    public int RaidMinRaiders
    {
        get => _raidMinRaiders;
        set => SetField(ref _raidMinRaiders, value);
    }

    private bool _cheers = true;
    [JsonProperty("cheers")]
    public bool Cheers
    {
        get => _cheers;
        set => SetField(ref _cheers, value);
    }

    private int _cheerMinAmount;
    [JsonProperty("cheerMinAmount")]
    public int CheerMinAmount
    {
        get => _cheerMinAmount;
        set => SetField(ref _cheerMinAmount, value);
    }

    private bool _donations = true;
    [JsonProperty("donations")]
    public bool Donations
    {
        get => _donations;
        set => SetField(ref _donations, value);
    }

    private int _donationMinAmount;
    [JsonProperty("donationMinAmount")]
    public int DonationMinAmount
    {
        get => _donationMinAmount;
        set => SetField(ref _donationMinAmount, value);
    }

    private bool _merchandise = true;
    [JsonProperty("merchandise")]
    public bool Merchandise
    {
        get => _merchandise;
        set => SetField(ref _merchandise, value);
    }

    private bool _channelPoints = true;
    [JsonProperty("channelPoints")]
    public bool ChannelPoints
    {
        get => _channelPoints;
        set => SetField(ref _channelPoints, value);
    }

    private bool _hypeTrain = true;
    [JsonProperty("hypeTrain")]
    public bool HypeTrain
    {
        get => _hypeTrain;
        set => SetField(ref _hypeTrain, value);
    }

    private bool _communityGoal = true;
    [JsonProperty("communityGoal")]
    public bool CommunityGoal
    {
        get => _communityGoal;
        set => SetField(ref _communityGoal, value);
    }

    /// <summary>
    /// Null by default, meaning no voice id has been chosen. The value is compared with the default
    /// equality comparer like the other settings.
    /// </summary>
    private Guid? _voice;
    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        set => SetField(ref _voice, value);
    }
    #endregion
}

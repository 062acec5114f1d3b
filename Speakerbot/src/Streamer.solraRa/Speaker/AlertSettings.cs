/*
 * Stores alert settings: per-kind on/off switches, minimum amounts, an optional voice id, and a
 * list of message templates tagged with an event type. GetEventString picks one enabled template
 * for a type at random, weighted by each template's Weight. For types with two or more enabled
 * templates, it builds a table of cumulative probabilities and caches it in _eventStringsMap.
 * AddEvent, RemoveEvent and TypeChanged drop that type's cached table so the next pick rebuilds it
 * from EventStrings. Every property setter except EventStrings goes through SetField, which passes
 * the property name to ChangeNotifier along with the PropertyChanged handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Speaker.bot.Enums;

#endregion

public partial class AlertSettings : INotifyPropertyChanged
{
    /// <summary>
    /// The default templates all have weight 0f, so GetEventString gives each one a random weight
    /// whenever it rebuilds the cached table for that type.
    /// </summary>
    private ObservableCollection<WeightedEvent> _eventStrings = new ObservableCollection<WeightedEvent>
    {
        new WeightedEvent(EventString.Follow, 0f, "%user% has followed the channel.", true),
        new WeightedEvent(EventString.Follow, 0f, "Say goodbye to %user%. People should not follow.", true),
        new WeightedEvent(EventString.Sub, 0f, "Say thank you to %user% for subscribing to the channel!", true),
        new WeightedEvent(EventString.SubWithMessage, 0f, "%user% subscribed for %tier%. They said '%message%'", true),
        new WeightedEvent(EventString.Resub, 0f, "%user% subscribed for %months% months.", true),
        new WeightedEvent(EventString.ResubWithMessage, 0f,
            "%user% subscribed for %months% months. They said '%message%'", true),
        new WeightedEvent(EventString.GiftSub, 0f, "%user% gifted a subscription to %recipient%", true),
        new WeightedEvent(EventString.GiftSubAnon, 0f, "An anonymous user gifted a subscription to %recipient%", true),
        new WeightedEvent(EventString.Raid, 0f, "%user% is raiding the channel with %amount% raiders!", true),
        new WeightedEvent(EventString.Raid, 0f, "%user% raided the channel with %amount% raiders!", true),
        new WeightedEvent(EventString.Cheer, 0f, "%user% cheered a %amount% bits.", true),
        new WeightedEvent(EventString.Cheer, 0f, "%user% cheered and said '%message%'", true),
        new WeightedEvent(EventString.Cheer, 0f, "%user% cheered %amount% bits and said '%message%'", true),
        new WeightedEvent(EventString.CheerAnon, 0f, "An anonymous user cheered %amount% bits!", true),
        new WeightedEvent(EventString.Donation, 0f,
            "%user% donated %formatted_amount%", true),
        new WeightedEvent(EventString.ChannelPoints, 0f, "%user% redeemed %item%", true),
        new WeightedEvent(EventString.ChannelPoints, 0f, "%user% redeemed %item% using %amount% points", true),
        new WeightedEvent(EventString.GiftBomb, 0f, "%user% gifted %amount% subs to the community", true),
        new WeightedEvent(EventString.GiftBombWithTotal, 0f,
            "%user% gifted %amount% subs to the community. totalling %total%", true),
        new WeightedEvent(EventString.HypeTrainStarted, 0f, "A hype train has begun", true),
        new WeightedEvent(EventString.HypeTrainLevelUp, 0f, "The hype train has begun to level up", true),
        new WeightedEvent(EventString.HypeTrainEnded, 0f, "The hype train has ended at level %level%", true),
        new WeightedEvent(EventString.GoalContribution, 0f,
            "%user% contributed %amount% points to the %type% goal", true),
        new WeightedEvent(EventString.GoalFinished, 0f, "The %type% goal has been reached on the channel", true),
        new WeightedEvent(EventString.Merchandise, 0f, "%user% purchased %amount% of %type%", true),
        new WeightedEvent(EventString.StreamElementsTip, 0f,
            "%user% donated %formatted_amount%", true)
    };

    /// <summary>
    /// Maps an event type to its templates, whose Weight has been turned into a running cumulative
    /// probability ending at exactly 1. An entry is filled lazily by GetEventString and stays until
    /// ResetMap removes it, so any edit to templates must reset the matching type.
    /// </summary>
    private readonly Dictionary<EventString, WeightedString[]> _eventStringsMap =
        new Dictionary<EventString, WeightedString[]>();

    private bool _speak = true;
    private bool _follows = true;
    private bool _subscriptions = true;
    private bool _giftBomb = true;
    private bool _raids = true;
    private bool _cheers = true;
    private bool _donations = true;
    private bool _merchandise = true;
    private bool _channelPoints = true;
    private bool _hypeTrain = true;
    private bool _communityGoal = true;
    /// <summary>
    /// The three minimum amounts default to 0 and are only stored, serialized and change-notified
    /// here.
    /// </summary>
    private int _raidMinRaiders;
    private int _cheerMinAmount;
    private int _donationMinAmount;
    /// <summary>
    /// Null when no voice is set.
    /// </summary>
    private Guid? _voice;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AlertSettings()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The setter replaces the list without clearing _eventStringsMap or raising PropertyChanged,
    /// so cached tables for any type stay as they were.
    /// </summary>
    [JsonProperty("eventStrings")]
    public ObservableCollection<WeightedEvent> EventStrings
    {
        get => _eventStrings;
        set => _eventStrings = value;
    }

    public void AddEvent(WeightedEvent weightedEvent)
    {
        EventStrings.Add(weightedEvent);
        // Clears the cache after the add, so the next GetEventString for this type includes the
        // new template.
        ResetMap(weightedEvent.Type);
    }

    public void RemoveEvent(WeightedEvent weightedEvent)
    {
        EventStrings.Remove(weightedEvent);
        // The cache is cleared even when Remove found no matching item.
        ResetMap(weightedEvent.Type);
    }

    /// <summary>
    /// Clears only the given type, so a template moved between types needs this call for both its
    /// old and its new type.
    /// </summary>
    public void TypeChanged(EventString type)
    {
        ResetMap(type);
    }

    private void ResetMap(EventString type)
    {
        if (_eventStringsMap.ContainsKey(type)) _eventStringsMap.Remove(type);
    }

    /// <summary>
    /// Returns string.Empty when the type has no enabled template and returns a lone template
    /// directly; neither case touches the cache.
    /// </summary>
    public string GetEventString(EventString type)
    {
        WeightedString[] r;
        if (_eventStringsMap.ContainsKey(type))
        {
            r = _eventStringsMap[type];
        }
        else
        {
            var a = EventStrings.Where(c => c.Type == type && c.Enabled).ToList();
            if (a.Count == 0) return string.Empty;
            if (a.Count == 1) return a[0].String;
            // A weight of exactly 0f becomes a random value in [0, 1) that is fixed until the
            // type's cache is reset, so picks between zero-weight templates follow that drawn
            // split rather than being equal.
            r = a.Select(c => new WeightedString(c.Weight == 0f ? (float)RandomSource.NextDouble() : c.Weight, c.String))
                .ToArray();

            // Scales every weight by 1/total and replaces it with the running sum; e.g. weights 1,
            // 3, 4 give total 8, p = 0.125, and stored values 0.125, 0.5 for the first two.
            var t = r.Sum(c => c.Weight);
            var p = 1f / t;
            t = 0f;
            for (var i = 0; i < r.Length - 1; i++)
            {
                t += r[i].Weight * p;
                r[i].Weight = t;
            }

            // Forcing the last value to 1 guards against float rounding leaving it below 1.
            // Because NextDouble returns less than 1, the search loop below always stops within
            // the array.
            r[r.Length - 1].Weight = 1f;
            _eventStringsMap.Add(type, r);
        }

        var roll = RandomSource.NextDouble();
        // Finds the first template whose cumulative value reaches the roll; with 0.125, 0.5, 1 and
        // a roll of 0.3, index 0 fails and index 1 is chosen.
        var index = 0;
        while (!(r[index].Weight >= roll)) index++;

        return r[index].Text;
    }

    /// <summary>
    /// Each setter below stores through SetField, and the JsonProperty names are the keys used when
    /// these settings are serialized.
    /// </summary>
    [JsonProperty("speak")]
    public bool Speak
    {
        get => _speak;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _speak, value);
    }

    [JsonProperty("follows")]
    public bool Follows
    {
        get => _follows;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _follows, value);
    }

    [JsonProperty("subscriptions")]
    public bool Subscriptions
    {
        get => _subscriptions;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _subscriptions, value);
    }

    [JsonProperty("giftBomb")]
    public bool GiftBomb
    {
        get => _giftBomb;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _giftBomb, value);
    }

    [JsonProperty("raids")]
    public bool Raids
    {
        get => _raids;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _raids, value);
    }

    [JsonProperty("raidMinRaiders")]
    public int RaidMinRaiders
    {
        get => _raidMinRaiders;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _raidMinRaiders, value);
    }

    [JsonProperty("cheers")]
    public bool Cheers
    {
        get => _cheers;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _cheers, value);
    }

    [JsonProperty("cheerMinAmount")]
    public int CheerMinAmount
    {
        get => _cheerMinAmount;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _cheerMinAmount, value);
    }

    [JsonProperty("donations")]
    public bool Donations
    {
        get => _donations;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _donations, value);
    }

    [JsonProperty("donationMinAmount")]
    public int DonationMinAmount
    {
        get => _donationMinAmount;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _donationMinAmount, value);
    }

    [JsonProperty("merchandise")]
    public bool Merchandise
    {
        get => _merchandise;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _merchandise, value);
    }

    [JsonProperty("channelPoints")]
    public bool ChannelPoints
    {
        get => _channelPoints;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _channelPoints, value);
    }

    [JsonProperty("hypeTrain")]
    public bool HypeTrain
    {
        get => _hypeTrain;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _hypeTrain, value);
    }

    [JsonProperty("communityGoal")]
    public bool CommunityGoal
    {
        get => _communityGoal;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _communityGoal, value);
    }

    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _voice, value);
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter passes only the field
    /// and the new value.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        ChangeNotifier.SetProperty(this, ref field, value, PropertyChanged, propertyName);
    }

    /// <summary>
    /// Weight has a setter because GetEventString overwrites the raw weight with the cumulative
    /// value in place after building the array.
    /// </summary>
    private class WeightedString
    {
        public WeightedString(float weight, string text)
        {
            Weight = weight;
            Text = text;
        }

        public float Weight { get; set; }

        public string Text { get; }
    }
}

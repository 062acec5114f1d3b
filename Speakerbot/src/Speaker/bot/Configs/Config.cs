/*
 * Holds alert settings that Newtonsoft.Json serializes: a list of event alert texts, plus on/off
 * switches, minimum thresholds and a voice choice whose setters go through ChangeNotifier with the
 * PropertyChanged event. Callers get a text for an event from PickWeightedText, which keeps only
 * the enabled alerts of that event type and draws one at random by weight. The cumulative weight
 * table it builds is cached per event type. Changes to that type's alerts must go through
 * AddEventAlert, RemoveEventAlert or InvalidateEvent, which drop the cached table so the next pick
 * rebuilds it.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

using Newtonsoft.Json;

using Common;

using Speaker.bot.Helpers;

using Serilog;
using Common.Interfaces;
using Speaker.bot.Enums;
using System.Media;

public class AlertSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Default texts. Several event types appear more than once (Follow, Raid, ChannelPoints twice
    /// and Cheer three times), which gives PickWeightedText several candidates to choose between.
    /// Every default passes 0f and true.
    /// </summary>
    [JsonProperty("eventStrings")]
    public ObservableCollection<EventAlert> EventStrings { get; set; } = new ObservableCollection<EventAlert>
    {
        new EventAlert(EventString.Follow, 0f, Module.Follow, true),
        new EventAlert(EventString.Follow, 0f, Module.Follow3, true),
        new EventAlert(EventString.Sub, 0f, Module.Sub, true),
        new EventAlert(EventString.SubWithMessage, 0f, Module.Sub2, true),
        new EventAlert(EventString.Resub, 0f, Module.Resub, true),
        new EventAlert(EventString.ResubWithMessage, 0f, Module.Resub2, true),
        new EventAlert(EventString.GiftSub, 0f, Module.GiftSub, true),
        new EventAlert(EventString.GiftSubAnon, 0f, Module.GiftSub2, true),
        new EventAlert(EventString.Raid, 0f, Module.Raid, true),
        new EventAlert(EventString.Raid, 0f, Module.Raid2, true),
        new EventAlert(EventString.Cheer, 0f, Module.Cheer, true),
        new EventAlert(EventString.Cheer, 0f, Module.Cheer2, true),
        new EventAlert(EventString.Cheer, 0f, Module.Cheer3, true),
        new EventAlert(EventString.CheerAnon, 0f, Module.Cheer4, true),
        new EventAlert(EventString.Donation, 0f, Module.Donation, true),
        new EventAlert(EventString.ChannelPoints, 0f, Module.ChannelPoints, true),
        new EventAlert(EventString.ChannelPoints, 0f, Module.ChannelPoints2, true),
        new EventAlert(EventString.GiftBomb, 0f, Module.GiftBomb, true),
        new EventAlert(EventString.GiftBombWithTotal, 0f, Module.GiftBomb2, true),
        new EventAlert(EventString.HypeTrainStarted, 0f, Module.HypeTrain, true),
        new EventAlert(EventString.HypeTrainLevelUp, 0f, Module.HypeTrain2, true),
        new EventAlert(EventString.HypeTrainEnded, 0f, Module.HypeTrain3, true),
        new EventAlert(EventString.GoalContribution, 0f, Module.CommunityGoal, true),
        new EventAlert(EventString.GoalFinished, 0f, Module.CommunityGoal2, true),
        new EventAlert(EventString.Merchandise, 0f, Module.Merchandise, true),
        new EventAlert(EventString.StreamElementsTip, 0f, Module.StreamElementsTip, true),
    };
    /// <summary>
    /// Cache of cumulative weight tables per event type, filled lazily by PickWeightedText. Nothing
    /// but Recalculate removes entries, so edits made straight on EventStrings leave a stale table
    /// in place.
    /// </summary>
    private readonly Dictionary<EventString, WeightedEntry[]> _eventStringInfos = new Dictionary<EventString, WeightedEntry[]>();
    /// <summary>
    /// Adding through this method, rather than to EventStrings directly, drops the cached table for
    /// the alert's type.
    /// </summary>
    public void AddEventAlert(EventAlert eventAlert)
    {
        EventStrings.Add(eventAlert);
        Recalculate(eventAlert.Type);
    }
    /// <summary>
    /// Drops the cached table for the alert's type even when the alert was not in the list.
    /// </summary>
    public void RemoveEventAlert(EventAlert eventAlert)
    {
        EventStrings.Remove(eventAlert);
        Recalculate(eventAlert.Type);
    }
    /// <summary>
    /// For alerts changed in place (weight, text or enabled flag), which the cache cannot detect on
    /// its own.
    /// </summary>
    public void InvalidateEvent(EventString eventString)
    {
        Recalculate(eventString);
    }
    /// <summary>
    /// Only removes the table; the rebuild waits until the next PickWeightedText call for that
    /// type.
    /// </summary>
    private void Recalculate(EventString eventString)
    {
        if (_eventStringInfos.ContainsKey(eventString))
        {
            _eventStringInfos.Remove(eventString);
        }
    }
    /// <summary>
    /// Returns an empty string when no enabled alert matches. With exactly one match it returns
    /// that text without consulting or filling the cache.
    /// </summary>
    public string PickWeightedText(EventString eventString)
    {
        var strings = EventStrings.Where(eventAlert => eventAlert.Type == eventString && eventAlert.Enabled).ToList();
        if (strings.Count == 0)
        {
            return string.Empty;
        }
        if (strings.Count == 1)
        {
            return strings[0].String;
        }
        if (!_eventStringInfos.ContainsKey(eventString))
        {
            // A weight of 0f is replaced by a random weight. That weight stays fixed only until
            // the table is invalidated, so each rebuild reshuffles the odds.
            var entries = strings
                .Select(eventAlert => new WeightedEntry(eventAlert.Weight == 0f ? (float)Rnd.NextDouble() : eventAlert.Weight, eventAlert.String))
                .ToArray();
            var totalWeight = entries.Sum(entry => entry.Weight);
            // Normalizes to cumulative fractions. For example, weights 1 and 3 give a total of 4
            // and an inverse of 0.25, so the first entry becomes 0.25 and the second becomes 1.
            var inverted = 1f / totalWeight;
            var cumulativeWeight = 0f;
            for (var i = 0; i < entries.Length - 1; i++)
            {
                cumulativeWeight += entries[i].Weight * inverted;
                entries[i].Weight = cumulativeWeight;
            }
            // The last entry is forced to 1 rather than summed, which absorbs float rounding and
            // guarantees the scan below stops for any random value under 1.
            entries[entries.Length - 1].Weight = 1f;
            _eventStringInfos.Add(eventString, entries);
        }
        // The cached array's order matches the filtered alerts at build time; reordering
        // EventStrings later does not affect it until invalidation.
        var array = _eventStringInfos[eventString];
        var randomValue = Rnd.NextDouble();
        var index = 0;
        // Linear scan for the first cumulative weight not below the draw. With the table 0.25 and
        // 1 and a draw of 0.6, index 0 fails because 0.25 < 0.6, so the scan returns entry 1.
        while (array[index].Weight < randomValue)
        {
            index++;
        }
        return array[index].Text;
    }

    private bool _speak = true;
    [JsonProperty("speak")]
    public bool Speak
    {
        get => _speak;
        // Every setter here passes the backing field by ref along with the property name, so
        // ChangeNotifier can store the value and raise PropertyChanged under that name.
        set => ChangeNotifier.SetProperty(this, ref _speak, value, PropertyChanged, nameof(Speak));
    }

    #region Twitch

    #region Event strings

    #region General

    private bool _follows = true;
    [JsonProperty("follows")]
    public bool Follows
    {
        get => _follows;
        set => ChangeNotifier.SetProperty(this, ref _follows, value, PropertyChanged, nameof(Follows));
    }
    private bool _subscriptions = true;
    [JsonProperty("subscriptions")]
    public bool Subscriptions
    {
        get => _subscriptions;
        set => ChangeNotifier.SetProperty(this, ref _subscriptions, value, PropertyChanged, nameof(Subscriptions));
    }
    private bool _giftBomb = true;
    [JsonProperty("giftBomb")]
    public bool GiftBomb
    {
        get => _giftBomb;
        set => ChangeNotifier.SetProperty(this, ref _giftBomb, value, PropertyChanged, nameof(GiftBomb));
    }

    #endregion

    #region Raids

    private bool _raids = true;
    [JsonProperty("raids")]
    public bool Raids
    {
        get => _raids;
        set => ChangeNotifier.SetProperty(this, ref _raids, value, PropertyChanged, nameof(Raids));
    }
    /// <summary>
    /// Defaults to 0.
    /// </summary>
    private int _raidMinRaiders;
    [JsonProperty("raidMinRaiders")]
    public int RaidMinRaiders
    {
        get => _raidMinRaiders;
        set => ChangeNotifier.SetProperty(this, ref _raidMinRaiders, value, PropertyChanged, nameof(RaidMinRaiders));
    }

    #endregion

    #region Cheers

    private bool _cheers = true;
    [JsonProperty("cheers")]
    public bool Cheers
    {
        get => _cheers;
        set => ChangeNotifier.SetProperty(this, ref _cheers, value, PropertyChanged, nameof(Cheers));
    }
    private int _cheerMinAmount;
    [JsonProperty("cheerMinAmount")]
    public int CheerMinAmount
    {
        get => _cheerMinAmount;
        set => ChangeNotifier.SetProperty(this, ref _cheerMinAmount, value, PropertyChanged, nameof(CheerMinAmount));
    }

    #endregion

    #region Donations

    private bool _donations = true;
    [JsonProperty("donations")]
    public bool Donations
    {
        get => _donations;
        set => ChangeNotifier.SetProperty(this, ref _donations, value, PropertyChanged, nameof(Donations));
    }
    private int _donationMinAmount;
    [JsonProperty("donationMinAmount")]
    public int DonationMinAmount
    {
        get => _donationMinAmount;
        set => ChangeNotifier.SetProperty(this, ref _donationMinAmount, value, PropertyChanged, nameof(DonationMinAmount));
    }

    #endregion

    #region Merchandise

    private bool _merchandise = true;
    [JsonProperty("merchandise")]
    public bool Merchandise
    {
        get => _merchandise;
        set => ChangeNotifier.SetProperty(this, ref _merchandise, value, PropertyChanged, nameof(Merchandise));
    }

    #endregion

    #region Channel points redemptions

    private bool _channelPoints = true;
    [JsonProperty("channelPoints")]
    public bool ChannelPoints
    {
        get => _channelPoints;
        set => ChangeNotifier.SetProperty(this, ref _channelPoints, value, PropertyChanged, nameof(ChannelPoints));
    }

    #endregion

    #region Hypetrain

    private bool _hypeTrain = true;
    [JsonProperty("hypeTrain")]
    public bool HypeTrain
    {
        get => _hypeTrain;
        set => ChangeNotifier.SetProperty(this, ref _hypeTrain, value, PropertyChanged, nameof(HypeTrain));
    }

    #endregion

    #region Community goal

    private bool _communityGoal = true;
    [JsonProperty("communityGoal")]
    public bool CommunityGoal
    {
        get => _communityGoal;
        set => ChangeNotifier.SetProperty(this, ref _communityGoal, value, PropertyChanged, nameof(CommunityGoal));
    }

    #endregion

    #endregion

    #region Speech

    /// <summary>
    /// Null until a voice is chosen.
    /// </summary>
    private Guid? _voice;
    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        set => ChangeNotifier.SetProperty(this, ref _voice, value, PropertyChanged, nameof(Voice));
    }

    #endregion

    #endregion

    /// <summary>
    /// Weight is settable because PickWeightedText overwrites the raw weight with its cumulative
    /// fraction in place.
    /// </summary>
    private class WeightedEntry
    {
        public float Weight { get; set; }
        public string Text { get; }

        public WeightedEntry(float weight, string text)
        {
            Weight = weight;
            Text = text;
        }
    }
}

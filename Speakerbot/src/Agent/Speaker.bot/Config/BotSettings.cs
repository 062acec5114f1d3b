/*
 * Holds the bot's speech settings: per-event on/off switches, minimum amounts, an optional voice
 * id and a list of weighted phrase templates, all mapped to JSON names through Newtonsoft.Json
 * attributes. GetMapping picks one enabled phrase for an event type. It builds a cumulative
 * probability table once per type, caches it in _weightCache, and walks that table with a random
 * roll. AddEventAlert, RemoveEventAlert and InvalidateEventCache drop a type's cached table so the
 * next GetMapping call rebuilds it. Phrase changes made without going through them leave the old
 * table in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Speaker.bot.Enums;

public class BotSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Cumulative selection tables per event type, filled lazily by GetMapping. An entry is removed
    /// only through RemoveIfAny, so it stays valid only while that type's enabled phrases are
    /// unchanged.
    /// </summary>
    private readonly Dictionary<EventString, WeightedEntry[]> _weightCache = new();

    private bool _speak = true;
    private bool _follows = true;
    private bool _subscriptions = true;
    private bool _giftBomb = true;
    private bool _raids = true;
    private int _raidMinRaiders;
    private bool _cheers = true;
    private int _cheerMinAmount;
    private bool _donations = true;
    private int _donationMinAmount;
    private bool _merchandise = true;
    private bool _channelPoints = true;
    private bool _hypeTrain = true;
    private bool _communityGoal = true;
    private Guid? _voice;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// ObjectCreationHandling.Replace makes deserialization swap out this default list instead of
    /// appending loaded phrases to it. Every default has weight 0, which GetMapping turns into a
    /// random weight when it builds the table.
    /// </summary>
    [JsonProperty("eventStrings", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public ObservableCollection<WeightedPhrase> EventStrings { get; set; } = new()
    {
        new WeightedPhrase(EventString.Follow, 0f, "{user} followed", true),
        new WeightedPhrase(EventString.Follow, 0f, "{user} followed. Thanks for the follow", true),

        new WeightedPhrase(EventString.Sub, 0f, "{user} subscribed", true),
        new WeightedPhrase(EventString.SubWithMessage, 0f,
            "you just resubscribed how long silly.", true),

        new WeightedPhrase(EventString.Resub, 0f, "", true),
        new WeightedPhrase(EventString.ResubWithMessage, 0f, "resubbed for {cumAmount} months",
            true),

        new WeightedPhrase(EventString.GiftSub, 0f, "dope man {user} resubbed", true),
        new WeightedPhrase(EventString.GiftSubAnon, 0f, "", true),

        new WeightedPhrase(EventString.Raid, 0f, "Welcome to the stream", true),
        new WeightedPhrase(EventString.Raid, 0f, "{user} raided with {raidViewerCount} viewers", true),
        new WeightedPhrase(EventString.Cheer, 0f, "Cheer{bitsAmount}", true),
        new WeightedPhrase(EventString.Cheer, 0f, "cheered {bitsAmount} bits ", true),
        new WeightedPhrase(EventString.Cheer, 0f,
            "{user} cheered total {cumAmount} bits in stream", true),

        new WeightedPhrase(EventString.CheerAnon, 0f, "", true),

        new WeightedPhrase(EventString.Donation, 0f,
            "{user} donated {donationCurrency}{donationAmount}", true),

        new WeightedPhrase(EventString.ChannelPoints, 0f,
            "{user} redeemed {redeemedItem} with a cost of {redeemedItemCost}", true),
        new WeightedPhrase(EventString.ChannelPoints, 0f,
            "{redeemedMessage} dude is fire. you're a genius!", true),

        new WeightedPhrase(EventString.GiftBomb, 0f, "", true),
        new WeightedPhrase(EventString.GiftBombWithTotal, 0f,
            "I just counted {giftBombAmount} paper hearts. giftBombUsername is dope af.",
            true),

        new WeightedPhrase(EventString.HypeTrainStarted, 0f,
            "its trainin time mothertruckers. get on board, no hitchhikers. no rapping. or hip hopping {user} gone.\r\nnext stop 5\r\nmoney to the rafters",
            true),
        new WeightedPhrase(EventString.HypeTrainLevelUp, 0f,
            "choo choo mother truckers. {hypeTrainLevel} paper hearts {user} gone.", true),
        new WeightedPhrase(EventString.HypeTrainEnded, 0f,
            "{user} thank you to whomever hyped the train", true),

        new WeightedPhrase(EventString.GoalContribution, 0f,
            "{user} contributed {bitsAmount} bits. total is now {cumAmount} {goalType}", true),
        new WeightedPhrase(EventString.GoalFinished, 0f,
            "congrats fam. we just hit our {goalType} goal of {cumAmount}!", true),

        new WeightedPhrase(EventString.Merchandise, 0f, "congrats fam. get your gear at {link}",
            true),

        new WeightedPhrase(EventString.StreamElementsTip, 0f,
            "thanks for the hut of nugs pixelpal.\r\nthe hubmers {user} gone",
            true),
    };

    public void AddEventAlert(WeightedPhrase config)
    {
        EventStrings.Add(config);
        // The cached table was built without the new phrase, so it is dropped and rebuilt on the
        // next lookup.
        RemoveIfAny(config.Type);
    }

    public void RemoveEventAlert(WeightedPhrase config)
    {
        // The cache is cleared even when Remove finds nothing to remove.
        EventStrings.Remove(config);
        RemoveIfAny(config.Type);
    }

    public void InvalidateEventCache(EventString type)
    {
        RemoveIfAny(type);
    }

    private void RemoveIfAny(EventString eventString)
    {
        if (_weightCache.ContainsKey(eventString))
        {
            _weightCache.Remove(eventString);
        }
    }

    /// <summary>
    /// Returns an empty string when the type has no enabled phrase, and the phrase itself when
    /// there is exactly one. Otherwise it returns a random pick weighted by each phrase's Weight.
    /// </summary>
    public string GetMapping(EventString eventString)
    {
        var list = EventStrings
            .Where(e => e.Type == eventString && e.Enabled)
            .ToList();

        if (list.Count == 0)
        {
            return string.Empty;
        }

        // A single phrase skips both the random roll and the cache, so no cache entry is created
        // for this type.
        if (list.Count == 1)
        {
            return list[0].String;
        }

        WeightedEntry[] weights;
        if (!_weightCache.ContainsKey(eventString))
        {
            // A weight of 0 is replaced by a value from RandomSource.GetRoll. That phrase's share
            // is then fixed until the entry is invalidated, and may differ after each rebuild.
            weights = list
                .Select(e => new WeightedEntry(e.Weight == 0f
                    ? (float)RandomSource.GetRoll()
                    : e.Weight, e.String)).ToArray();

            // Normalizes the weights and turns them into running totals. For example, weights 2, 1
            // and 1 sum to 4, giving a scale of 0.25 and cumulative values 0.5, 0.75 and finally
            // 1.
            var sum = weights.Sum(w => w.Weight);
            var scale = 1f / sum;
            // The sum is reset so it can be reused as the running total.
            sum = 0f;

            // The loop stops before the last entry, which is set separately below.
            for (var i = 0; i < weights.Length - 1; i++)
            {
                sum += weights[i].Weight * scale;
                weights[i].Weight = sum;
            }

            // Pinning the last bound to exactly 1 keeps float rounding from leaving the top of the
            // table below a roll. With a roll of at most 1, the search below then ends inside the
            // array.
            weights[weights.Length - 1].Weight = 1f;

            // The entries were overwritten in place, so the cache holds cumulative bounds, not the
            // raw weights.
            _weightCache.Add(eventString, weights);
        }
        else
        {
            // The cached table is used as is, even if the filtered list has changed since it was
            // built without an invalidation call.
            weights = _weightCache[eventString];
        }

        var roll = RandomSource.GetRoll();

        var index = 0;
        // Finds the first bound at or above the roll. With bounds 0.5, 0.75 and 1, a roll of 0.6
        // skips index 0 and stops at index 1, the second phrase.
        while (!(weights[index].Weight >= roll))
        {
            index++;
        }

        return weights[index].Text;
    }

    [JsonProperty("speak")]
    public bool Speak
    {
        get => _speak;
        // Each setter passes the field, the new value and PropertyChanged to
        // ChangeNotifier.SetField, which updates the field and handles notification.
        set => ChangeNotifier.SetField(this, ref _speak, value, PropertyChanged, nameof(Speak));
    }

    [JsonProperty("follows")]
    public bool Follows
    {
        get => _follows;
        set => ChangeNotifier.SetField(this, ref _follows, value, PropertyChanged, nameof(Follows));
    }

    [JsonProperty("subscriptions")]
    public bool Subscriptions
    {
        get => _subscriptions;
        set => ChangeNotifier.SetField(this, ref _subscriptions, value, PropertyChanged, nameof(Subscriptions));
    }

    [JsonProperty("giftBomb")]
    public bool GiftBomb
    {
        get => _giftBomb;
        set => ChangeNotifier.SetField(this, ref _giftBomb, value, PropertyChanged, nameof(GiftBomb));
    }

    [JsonProperty("raids")]
    public bool Raids
    {
        get => _raids;
        set => ChangeNotifier.SetField(this, ref _raids, value, PropertyChanged, nameof(Raids));
    }

    /// <summary>
    /// The backing field has no initializer, so the minimum is 0 until it is set or loaded; the
    /// same holds for the cheer and donation minimums.
    /// </summary>
    [JsonProperty("raidMinRaiders")]
    public int RaidMinRaiders
    {
        get => _raidMinRaiders;
        set => ChangeNotifier.SetField(this, ref _raidMinRaiders, value, PropertyChanged, nameof(RaidMinRaiders));
    }

    [JsonProperty("cheers")]
    public bool Cheers
    {
        get => _cheers;
        set => ChangeNotifier.SetField(this, ref _cheers, value, PropertyChanged, nameof(Cheers));
    }

    [JsonProperty("cheerMinAmount")]
    public int CheerMinAmount
    {
        get => _cheerMinAmount;
        set => ChangeNotifier.SetField(this, ref _cheerMinAmount, value, PropertyChanged, nameof(CheerMinAmount));
    }

    [JsonProperty("donations")]
    public bool Donations
    {
        get => _donations;
        set => ChangeNotifier.SetField(this, ref _donations, value, PropertyChanged, nameof(Donations));
    }

    [JsonProperty("donationMinAmount")]
    public int DonationMinAmount
    {
        get => _donationMinAmount;
        set => ChangeNotifier.SetField(this, ref _donationMinAmount, value, PropertyChanged, nameof(DonationMinAmount));
    }

    [JsonProperty("merchandise")]
    public bool Merchandise
    {
        get => _merchandise;
        set => ChangeNotifier.SetField(this, ref _merchandise, value, PropertyChanged, nameof(Merchandise));
    }

    [JsonProperty("channelPoints")]
    public bool ChannelPoints
    {
        get => _channelPoints;
        set => ChangeNotifier.SetField(this, ref _channelPoints, value, PropertyChanged, nameof(ChannelPoints));
    }

    [JsonProperty("hypeTrain")]
    public bool HypeTrain
    {
        get => _hypeTrain;
        set => ChangeNotifier.SetField(this, ref _hypeTrain, value, PropertyChanged, nameof(HypeTrain));
    }

    [JsonProperty("communityGoal")]
    public bool CommunityGoal
    {
        get => _communityGoal;
        set => ChangeNotifier.SetField(this, ref _communityGoal, value, PropertyChanged, nameof(CommunityGoal));
    }

    [JsonProperty("voice")]
    public Guid? Voice
    {
        // Null means no voice has been chosen.
        get => _voice;
        set => ChangeNotifier.SetField(this, ref _voice, value, PropertyChanged, nameof(Voice));
    }

    /// <summary>
    /// One row of a selection table. Weight is writable because GetMapping first stores the raw
    /// weight here and then overwrites it with the cumulative bound.
    /// </summary>
    private class WeightedEntry
    {
        private float _weight;
        private readonly string _text;

        public WeightedEntry(float weight, string text)
        {
            Weight = weight;
            _text = text;
        }

        public float Weight
        {
            get => _weight;
            set => _weight = value;
        }

        public string Text => _text;
    }
}

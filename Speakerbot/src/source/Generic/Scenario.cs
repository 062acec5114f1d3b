/*
 * Models a scenario: a speak-generic flag plus a list of reward Choices, read and written with
 * Newtonsoft.Json. Each Choice carries a name, cost, flags, an optional voice and weighted
 * messages. Most setters go through PropertyHelper.SetProperty with the PropertyChanged event.
 * PickWeightedMessage draws a random enabled message from a cumulative weight table that is cached
 * on first use; AddMessage, RemoveMessage and InvalidateLines are the only methods that clear that
 * cache. Equality and hashing depend on Id alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class Scenario : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("speakGeneric")]
    public bool SpeakGeneric {
        get => _speakGeneric;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _speakGeneric, value, PropertyChanged);
    }

    private bool _speakGeneric = true;

    [JsonProperty("rewards")]
    public ObservableCollection<Choice> Rewards {
        get => _rewards;
        set => _rewards = value;
    }
    private ObservableCollection<Choice> _rewards = [];
}

public class Choice : INotifyPropertyChanged, IEquatable<Choice> {
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("id")]
    public string Id {
        get => _id;
        set => _id = value;
    }
    private string _id;

    [JsonProperty("name")]
    public string Name {
        get => _name;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _name, value, PropertyChanged);
    }

    private string _name;

    [JsonProperty("cost")]
    public int Cost {
        get => _cost;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _cost, value, PropertyChanged);
    }

    private int _cost;

    [JsonProperty("userInput")]
    public bool UserInput {
        get => _userInput;
        set => _userInput = value;
    }
    private bool _userInput;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString() {
        return $"{Name} [{Cost}]";
    }

    [JsonProperty("ignored")]
    public bool Ignored {
        get => _ignored;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _ignored, value, PropertyChanged);
    }

    private bool _ignored;

    [JsonProperty("sayInput")]
    public bool SayInput {
        get => _sayInput;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _sayInput, value, PropertyChanged);
    }

    private bool _sayInput;

    [JsonIgnore]
    public bool HasMessages => Messages.Count > 0;

    [JsonProperty("messages")]
    public ObservableCollection<WeightRecord> Messages {
        get => _messages;
        set => _messages = value;
    }
    private ObservableCollection<WeightRecord> _messages = [];

    [JsonProperty("voice")]
    public Guid? Voice {
        get => _voice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyHelper.SetProperty(this, ref _voice, value, PropertyChanged);
    }
    private Guid? _voice;

    public void AddMessage(WeightRecord message) {
        Messages.Add(message);
        ResetWeightedTexts();
    }

    public void RemoveMessage(WeightRecord message) {
        Messages.Remove(message);
        ResetWeightedTexts();
    }

    /// <summary>
    /// Call this after changing messages in place, so the next pick rebuilds the cached table from
    /// current values.
    /// </summary>
    public void InvalidateLines() {
        ResetWeightedTexts();
    }

    private void ResetWeightedTexts() {
        _weightedTexts = null;
    }

    /// <summary>
    /// Weight is mutable so that each raw weight can be overwritten in place with its cumulative
    /// upper bound.
    /// </summary>
    private class WeightedText {
        public float Weight {
            get => _weight;
            set => _weight = value;
        }

        private float _weight;
        public string Text => _text;
        private readonly string _text;

        public WeightedText(float weight, string text) {
            Weight = weight;
            _text = text;
        }
    }

    public string PickWeightedMessage() {
        var x = Messages.Where(_ => _.Enabled).ToList();
        // With no enabled messages the result is an empty string. With exactly one, it is returned
        // without building or reading the cache.
        if (x.Count == 0) return string.Empty;
        if (x.Count == 1) return x[0].String;
        var weightedTexts = _weightedTexts;
        if (weightedTexts is null) {
            // A weight of zero is replaced by a random value in [0, 1), so such a message still
            // gets a share that varies with each rebuild.
            weightedTexts = x.Select(_ => new WeightedText(_.Weight == 0 ? (float)RandomSource.NextDouble() : _.Weight, _.String)).ToArray();
            var scale = 1f / weightedTexts.Sum(_ => _.Weight);
            var cumulative = 0f;
            // Converts the weights into normalized running totals. For example, weights 1 and 3
            // give scale 0.25: the first bound becomes 0.25 and the last becomes 1.
            for (var i = 0; i < weightedTexts.Length - 1; i++) {
                cumulative += weightedTexts[i].Weight * scale;
                weightedTexts[i].Weight = cumulative;
            }
            // Forcing the last bound to exactly 1 keeps float rounding from leaving the roll above
            // every bound. Because NextDouble is below 1, the scan always stops inside the array.
            weightedTexts[weightedTexts.Length - 1].Weight = 1f;
            _weightedTexts = weightedTexts;
        }
        // The scan returns the first entry whose bound is at least the roll. In the example above,
        // a roll of 0.6 skips 0.25 and picks the second message.
        var roll = RandomSource.NextDouble();
        var index = 0;
        while (weightedTexts[index].Weight < roll) index++;
        return weightedTexts[index].Text;
    }
    private WeightedText[] _weightedTexts;

    public override bool Equals(object obj) {
        return Equals(obj as Choice);
    }

    public bool Equals(Choice other) {
        // Two choices of the same runtime type are equal when their Ids match; all other fields
        // are ignored.
        return other is null ? false : ReferenceEquals(this, other) ? true : GetType() != other.GetType() ? false : Id == other.Id;
    }

    public override int GetHashCode() {
        // The hash uses Id only, so it stays consistent with Equals.
        return Id.GetHashCode();
    }

    public static bool operator ==(Choice left, Choice right)
    {
        // Two null operands compare equal, and a null operand compared with a non-null one does
        // not.
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(Choice left, Choice right)
    {
        return !(left == right);
    }
}

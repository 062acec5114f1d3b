/*
 * Holds one TTS rule read from JSON, with an id, name, bit cost, flags, an optional voice and a
 * collection of weighted messages, and picks one message at random in proportion to its weight.
 * PickRandomMessage builds cumulative probabilities from the enabled messages and caches them in
 * _weightedMessageCache. AddMessage, RemoveMessage and ResetWeightCache drop that cache so the
 * next pick rebuilds it. Equality and hashing depend on Id alone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Policy;

public class Character : INotifyPropertyChanged, IEquatable<Character>
{
    private string _id;
    private string _name;

    private int _cost;

    private bool _userInput;

    /// <summary>
    /// Cumulative weights of the enabled messages from the last rebuild, in Messages order; null
    /// means the next pick must rebuild it.
    /// </summary>
    private WeightedEntry[] _weightedMessageCache;
    /// <summary>
    /// Weight and text pair used only by the cache; it shadows the top-level WeightedEntry, which
    /// is why the message collection uses global::.
    /// </summary>
    private class WeightedEntry
    {
        float weight;
        public float Weight
        {
            get => weight;
            set => weight = value;
        }

        readonly string message;
        public string Text => message;

        public WeightedEntry(float weight, string message)
        {
            this.Weight = weight;
            this.message = message;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private bool _ignored;

    [JsonProperty("id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Name the receiver.
    /// </summary>
    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => ChangeNotifier.SetProperty(this, ref _name, value, PropertyChanged, nameof(Name));
    }

    /// <summary>
    /// Bits amount required to make use of the rule.
    /// </summary>
    [JsonProperty("cost")]
    public int Cost
    {
        get => _cost;
        set => ChangeNotifier.SetProperty(this, ref _cost, value, PropertyChanged, nameof(Cost));
    }

    /// <summary>
    /// Whether the user input is required or not
    /// </summary>
    [JsonProperty("userInput")]
    public bool UserInput
    {
        get => _userInput;
        set => _userInput = value;
    }

    /// <summary>
    /// Name "Cat" with Cost 100 gives "R: [_] Cat (100b)".
    /// </summary>
    public override string ToString()
    {
        return string.Format("R: [_] {0} ({1}b)", Name, Cost);
    }

    /// <summary>
    /// Check whether the rule is ignored in the rule selection or not.
    /// </summary>
    [JsonProperty("ignored")]
    public bool Ignored
    {
        get => _ignored;
        set => ChangeNotifier.SetProperty(this, ref _ignored, value, PropertyChanged, nameof(Ignored));
    }

    private bool _hasSayInput;
    /// <summary>
    /// Check whether the rule is can receive an additional message from the viewer
    /// </summary>
    [JsonProperty("sayInput")]
    public bool SayInput
    {
        get => _hasSayInput;
        set => ChangeNotifier.SetProperty(this, ref _hasSayInput, value, PropertyChanged, nameof(SayInput));
    }

    [JsonIgnore] public bool HasMessages => Messages.Count > 0;

    private ObservableCollection<global::WeightedEntry> _messages = new ObservableCollection<global::WeightedEntry>();
    /// <summary>
    /// The message to be played when the rule is triggered.
    /// </summary>
    [JsonProperty("messages")]
    public ObservableCollection<global::WeightedEntry> Messages
    {
        get => _messages;
        set => _messages = value;
    }

    private Guid? _voice;

    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        set => ChangeNotifier.SetProperty(this, ref _voice, value, PropertyChanged, nameof(Voice));
    }

    public void AddMessage(global::WeightedEntry b)
    {
        Messages.Add(b);
        ClearWeightCache();
    }

    public void RemoveMessage(global::WeightedEntry b)
    {
        Messages.Remove(b);
        ClearWeightCache();
    }

    /// <summary>
    /// Editing the collection directly, or changing a message's weight or Enabled flag, keeps the
    /// old cache in use until this is called.
    /// </summary>
    public void ResetWeightCache()
    {
        ClearWeightCache();
    }

    void ClearWeightCache()
    {
        _weightedMessageCache = null;
    }

    /// <summary>
    /// With two or more enabled messages, each one's chance is its weight divided by the sum of the
    /// enabled weights.
    /// </summary>
    public string PickRandomMessage()
    {
        List<global::WeightedEntry> enabled = Messages.Where(w => w.Enabled).ToList();
        if (enabled.Count == 0)
            return string.Empty;
        if (enabled.Count == 1)
            return enabled[0].String;

        WeightedEntry[] entries;
        if (_weightedMessageCache == null)
        {
            // A weight of 0 becomes a random value in [0,1), drawn once per rebuild, so it stays
            // fixed until the cache is cleared.
            entries = enabled.Select(w => new WeightedEntry(w.Weight == 0 ? (float)RandomSource.NextDouble() : w.Weight, w.String))
                .ToArray();
            float totalWeights = entries.Sum(w => w.Weight);
            // Scales each weight into a running share: weights 1 and 3 give a total of 4 and
            // current 0.25, so the first entry becomes 0.25.
            float current = 1 / totalWeights;
            float cumulative = 0;
            for (int i = 0; i < entries.Length - 1; i++)
            {
                cumulative += entries[i].Weight * current;
                entries[i].Weight = cumulative;
            }
            // The last entry is set to 1 instead of summed, so rounding cannot leave it below a
            // draw; because NextDouble returns less than 1, the scan below always stops.
            entries[entries.Length - 1].Weight = 1;
            _weightedMessageCache = entries;
        }
        else
        {
            entries = _weightedMessageCache;
        }

        double random = RandomSource.NextDouble();
        int index = 0;
        // Finds the first cumulative value at or above the draw: with 0.25 and 1, a draw of 0.6
        // selects the second message.
        while (!(entries[index].Weight >= random))
        {
            index++;
        }
        return entries[index].Text;
    }


    public override bool Equals(object obj)
    {
        return Equals(obj as Character);
    }
    /// <summary>
    /// Null or a different runtime type never matches; otherwise two characters are equal when
    /// their Id strings match, whatever their other fields hold.
    /// </summary>
    public bool Equals(Character other)
    {
        if (other is null)
        {
            return false;
        }
        if (GetType() != other.GetType())
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Id == other.Id;
    }

    /// <summary>
    /// Hashes Id, matching the fields that Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public static bool operator ==(Character @this, Character that)
    {
        // Checks for null on the left, so two null references compare equal.
        return (@this is null) ? that is null : @this.Equals(that);
    }

    public static bool operator !=(Character @this, Character that)
    {
        return !(@this == that);
    }

}

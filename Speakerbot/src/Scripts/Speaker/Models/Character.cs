/*
 * Holds one character's settings and message list, stored as JSON with change notification, and
 * picks a message at random by weight. PickWeightedText builds a table of cumulative weights from
 * the enabled messages when it first needs one and reuses it after that. AddMessage and
 * RemoveMessage clear that table so it is rebuilt. Equality and hashing go by Id alone.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

public class Character : INotifyPropertyChanged, IEquatable<Character>
{
    public event PropertyChangedEventHandler PropertyChanged;
    [DoNotNotify]
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("cost")]
    public int Cost { get; set; }
    [DoNotNotify]
    [JsonProperty("userInput")]
    public bool UserInput { get; set; }
    public override string ToString() => $"{Name} - {Cost}";
    [JsonProperty("ignored")]
    public bool Ignored { get; set; }
    [JsonProperty("sayInput")]
    public bool SayInput { get; set; }
    /// <summary>
    /// Reads the live collection, so disabled messages count too.
    /// </summary>
    [JsonIgnore]
    public bool HasMessages => Messages.Count > 0;

    ObservableCollection<EntryData> messages = new ObservableCollection<EntryData>();

    /// <summary>
    /// The setter swaps the collection without clearing the weighted cache, so assigning a new list
    /// should be followed by InvalidateWeightedTextCache.
    /// </summary>
    [DoNotNotify]
    [JsonProperty("messages")]
    public ObservableCollection<EntryData> Messages
    {
        get => messages;
        set => messages = value;
    }
    [JsonProperty("voice")]
    public Guid? Voice { get; set; }

    public void AddMessage(EntryData message)
    {
        Messages.Add(message);
        ClearWeightedTextCache();
    }

    public void RemoveMessage(EntryData message)
    {
        Messages.Remove(message);
        ClearWeightedTextCache();
    }

    /// <summary>
    /// Needed after changing Enabled or Weight on an existing message, because those changes do not
    /// clear the cache by themselves.
    /// </summary>
    public void InvalidateWeightedTextCache() => ClearWeightedTextCache();

    private void ClearWeightedTextCache() => weightedTextCache = null;

    /// <summary>
    /// Weight starts as the raw weight and is then overwritten in place with the running cumulative
    /// share, which is why it has a setter.
    /// </summary>
    private class WeightedText
    {
        public float Weight { get; set; }
        public string Text { get; }
        public WeightedText(float weight, string text) => (Text, Weight) = (text, weight);
    }

    /// <summary>
    /// Null means the next pick rebuilds the table; when set, the bounds rise and end at exactly 1.
    /// </summary>
    WeightedText[] weightedTextCache;

    public string PickWeightedText()
    {
        var enabled = Messages.Where(m => m.Enabled).ToList();
        // With no enabled message or just one, the cache is neither built nor read, and the call
        // at the bottom is skipped.
        if (enabled.Count == 0) { return string.Empty; }
        if (enabled.Count == 1) { return enabled[0].String; }
        var entries = weightedTextCache;
        if (entries == null)
        {
            // A zero weight is replaced by whatever that call returns at build time.
            entries = enabled.Select(m => new WeightedText(m.Weight == 0 ? (float)_Dl1vTxilCGgMdIC70Rm0CuMBkTD._gl1TkgFzi81SdCUd49tpIpLTkCG() : m.Weight, m.String)).ToArray();
            var total = entries.Sum(e => e.Weight);
            var scale = 1f / total;
            total = 0;
            // Turns weights into running fractions of the total: weights 2, 1, 1 give a scale of
            // 0.25 and bounds of 0.5, 0.75 and then 1.
            for (var i = 0; i < entries.Length - 1; i++)
            {
                total += entries[i].Weight * scale;
                entries[i].Weight = total;
            }
            // Fixing the last bound at 1 stops float rounding from leaving a gap just below the
            // top.
            entries[entries.Length - 1].Weight = 1;
            weightedTextCache = entries;
        }
        var roll = _Dl1vTxilCGgMdIC70Rm0CuMBkTD._gl1TkgFzi81SdCUd49tpIpLTkCG();
        int index;
        // Takes the first entry whose bound is at least the roll, so bounds 0.5, 0.75, 1 with a
        // roll of 0.6 pick the second entry; the loop stops before the last entry, so a roll above
        // every earlier bound lands there.
        for (index = 0; index < entries.Length - 1; index++)
        {
            if (entries[index].Weight >= roll) { break; }
        }
        return entries[index].Text;
    }

    public override bool Equals(object obj) => Equals(obj as Character);

    public bool Equals(Character other)
    {
        if (other is null) { return false; }
        if (ReferenceEquals(this, other)) { return true; }
        if (GetType() != other.GetType()) { return false; }
        // Name, cost, voice and messages play no part in equality.
        return Id == other.Id;
    }

    public override int GetHashCode() => Id.GetHashCode();

    public static bool operator ==(Character left, Character right)
    {
        // Handles a null left side, where calling Equals would throw.
        if (left is null) { return right is null; }
        return left.Equals(right);
    }

    public static bool operator !=(Character left, Character right) => !(left == right);
}

/*
 * Serializable configuration models: a Scenario holds a generic-speech flag and a list of reward
 * choices, and each DialogueChoice carries a cost, flags, an optional voice and weighted messages.
 * Setters routed through PropertyChangedHelper.SetField raise PropertyChanged for binding, while
 * Rewards, Messages and UserInput assign directly without notification. PickWeightedMessage lazily
 * builds a cumulative weight table from the enabled messages and caches it. AddMessage,
 * RemoveMessage and InvalidateWords clear that cache so the next pick rebuilds it. Equality and
 * hashing rest on Id alone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

public class Scenario : INotifyPropertyChanged
{
    private bool speakGeneric = true;
    private ObservableCollection<DialogueChoice> rewards = new ObservableCollection<DialogueChoice>();
    [JsonProperty("speakGeneric")]
    public bool SpeakGeneric { get => speakGeneric; set => PropertyChangedHelper.SetField(this, ref speakGeneric, value, PropertyChanged); }
    [JsonProperty("rewards")]
    public ObservableCollection<DialogueChoice> Rewards { get => rewards; set => rewards = value; }


    public event PropertyChangedEventHandler PropertyChanged;
}

public class DialogueChoice : INotifyPropertyChanged, IEquatable<DialogueChoice>
{
    private string name;
    private int cost;
    private bool userInput;
    private bool ignored;
    private bool sayInput;
    private ObservableCollection<WeightedSetting> messages = new ObservableCollection<WeightedSetting>();

    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("name")]
    public string Name { get => name; set => PropertyChangedHelper.SetField(this, ref name, value, PropertyChanged); }
    [JsonProperty("cost")]
    public int Cost { get => cost; set => PropertyChangedHelper.SetField(this, ref cost, value, PropertyChanged); }

    [JsonProperty("userInput")]
    public bool UserInput { get => userInput; set => userInput = value; }
    public override string ToString()
    {
        return $"{Name} ({Cost})";
    }

    [JsonProperty("ignored")]
    public bool Ignored { get => ignored; set => PropertyChangedHelper.SetField(this, ref ignored, value, PropertyChanged); }
    [JsonProperty("sayInput")]
    public bool SayInput { get => sayInput; set => PropertyChangedHelper.SetField(this, ref sayInput, value, PropertyChanged); }
    [JsonProperty("messages")]
    public ObservableCollection<WeightedSetting> Messages { get => messages; set => messages = value; }
    [JsonIgnore]
    public bool HasMessages => Messages.Count > 0;
    private Guid? voice;

    [JsonProperty("voice")]
    public Guid? Voice { get => voice; set => PropertyChangedHelper.SetField(this, ref voice, value, PropertyChanged); }

    public void AddMessage(WeightedSetting m)
    {
        Messages.Add(m);
        RebuildTree();
    }
    public void RemoveMessage(WeightedSetting m)
    {
        Messages.Remove(m);
        RebuildTree();
    }
    /// <summary>
    /// Editing a message's weight, text or enabled flag in place leaves the cached table stale
    /// until this is called.
    /// </summary>
    public void InvalidateWords()
    {
        RebuildTree();
    }
    private void RebuildTree()
    {
        tree = null;
    }
    
    /// <summary>
    /// Holds cumulative thresholds rising to exactly 1, built from the enabled messages at the time
    /// of the first pick after a reset.
    /// </summary>
    private WeightedWord[] tree;
    public string PickWeightedMessage()
    {
        var enabled = Messages.Where(_ => _.Enabled).ToList();
        // No enabled messages yields an empty string, and a single one is returned without a
        // random draw or a table build.
        if (enabled.Count == 0)
            return string.Empty;
        if (enabled.Count == 1)
            return enabled[0].String;
        if (tree == null)
        {
            // A zero weight becomes a random weight fixed at build time, so it keeps that value
            // until the table is rebuilt. For weights 1 and 3 the total is 4, and the thresholds
            // become 0.25 and 1.
            tree = enabled.Select(_ => new WeightedWord(_.Weight == 0 ? (float)RandomProvider.NextDouble() : _.Weight, _.String)).ToArray();
            var total = tree.Sum(_ => _.Weight);
            var d = 1 / total;
            float s = 0;
            for (int i = 0; i < tree.Length - 1; i++)
            {
                s += tree[i].Weight * d;
                tree[i].Weight = s;
            }
            // Forcing the last threshold to 1 keeps float rounding in the running sum from leaving
            // a draw below 1 unmatched.
            tree[tree.Length - 1].Weight = 1f;
        }
        var r = RandomProvider.NextDouble();
        int I = 0;
        // The first threshold at or above r wins; with thresholds 0.25 and 1, a draw of 0.6 picks
        // the second message.
        for (; I < tree.Length; I++)
            if (tree[I].Weight >= r)
                break;
        return tree[I].Text;
    }

    public override bool Equals(object obj) => Equals(obj as DialogueChoice);
    public bool Equals(DialogueChoice other)
    {
        if(other == null) 
            return false;
        if(ReferenceEquals(this, other))            
            return true;

        if (GetType() != other.GetType())
            return false;
        // Only Id is compared, so two choices with the same Id but different names or costs are
        // equal.
        return Id == other.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public static bool operator== (DialogueChoice a, DialogueChoice b)
    {
        // A null left operand is handled here, since calling a.Equals on null would throw.
        if (a is null)
        {
            if (b is null) return true;
            return false;
        }
        return a.Equals(b);
    }
    public static bool operator!=(DialogueChoice a, DialogueChoice b) => !(a == b);

    private class WeightedWord
    {
        /// <summary>
        /// Starts as the raw weight and is overwritten in place with the cumulative threshold.
        /// </summary>
        public float Weight { get; set; }
        public string Text { get; }

        public WeightedWord(float weight, string text)
        {
            Weight = weight;
            Text = text;
        }
    }
}

/*
 * Holds one weighted event entry that Newtonsoft.Json reads and writes: a type, a float weight,
 * text and an enabled flag. The Weight, String and Enabled setters pass their backing field, the
 * new value, the PropertyChanged delegate and the property name to ChangeNotifier.SetProperty.
 * Type is a plain auto-property and does not go through it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Speaker.bot.Enums;

public class WeightedEvent : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("type")]
    public EventString Type { get; set; }

    private float _weight;

    [JsonProperty("weight")]
    public float Weight
    {
        get => _weight;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetProperty(this, ref _weight, value, PropertyChanged, "Weight");
    }


    private string _string;

    [JsonProperty("string")]
    public string String
    {
        get => _string;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetProperty(this, ref _string, value, PropertyChanged, "String");
    }

    /// <summary>
    /// Starts true, so an entry created by the parameterless constructor stays enabled when the
    /// JSON has no "enabled" key.
    /// </summary>
    private bool _enabled = true;

    [JsonProperty("enabled")]
    public bool Enabled
    {
        get => _enabled;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetProperty(this, ref _enabled, value, PropertyChanged, "Enabled");
    }

    public WeightedEvent()
    {
    }

    /// <summary>
    /// Assigns through the property setters, so each value goes through ChangeNotifier.SetProperty
    /// even during construction.
    /// </summary>
    public WeightedEvent(EventString type, float weight, string str, bool enabled = true)
    {
        Type = type;
        Weight = weight;
        Enabled = enabled;
        String = str;
    }
}

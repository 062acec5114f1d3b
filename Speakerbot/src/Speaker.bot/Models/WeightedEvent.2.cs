/*
 * Describes one weighted event entry with its event type, float weight, text and enabled flag,
 * serialized under the keys "type", "weight", "string" and "enabled". Weight, String and Enabled
 * route writes through SetField with PropertyChanged, but Type is a plain auto-property.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using Newtonsoft.Json;
using Speaker.bot.Annotations;
using Speaker.bot.Enums;

public class WeightedEvent : INotifyPropertyChanged {
    /// <summary>
    /// Leaves Weight at 0, String null and Enabled true from its field initializer.
    /// </summary>
    public WeightedEvent() { }

    public WeightedEvent(EventString type, float weight, string @string, bool enabled = true) {
        Type = type;
        Weight = weight;
        String = @string;
        Enabled = enabled;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private float _weight;
    private string _string;

    [JsonProperty("type")]
    public EventString Type { get; set; }

    [JsonProperty("weight")]
    public float Weight {
        get => _weight;
        set => this.SetField( ref _weight, value, PropertyChanged );
    }

    [JsonProperty("string")]
    public string String {
        get => _string;
        set => this.SetField( ref _string, value, PropertyChanged );
    }

    [JsonProperty("enabled")]
    public bool Enabled {
        get => _enabled;
        set => this.SetField( ref _enabled, value, PropertyChanged );
    }

    /// <summary>
    /// Starts as true, so objects made by the parameterless constructor, including JSON lacking
    /// "enabled", come out enabled.
    /// </summary>
    private bool _enabled = true;
}

/*
 * Holds the tunable settings for a voice as three doubles and one flag, serialized and
 * deserialized under the JSON names in each attribute.
 */
using Newtonsoft.Json;

public class VoiceSettings {
    private double _stability;
    private double _similarityBoost;
    private double _style;
    private bool _useSpeakerBoost;

    /// <summary>
    /// Setters take any double, with no range checks here.
    /// </summary>
    [JsonProperty("stability")]
    public double Stability {
        get { return _stability; }
        set { _stability = value; }
    }

    [JsonProperty("similarity_boost")]
    public double SimilarityBoost {
        get { return _similarityBoost; }
        set { _similarityBoost = value; }
    }

    [JsonProperty("style")]
    public double Style {
        get { return _style; }
        set { _style = value; }
    }

    /// <summary>
    /// False when the key is missing.
    /// </summary>
    [JsonProperty("use_speaker_boost")]
    public bool UseSpeakerBoost {
        get { return _useSpeakerBoost; }
        set { _useSpeakerBoost = value; }
    }
}

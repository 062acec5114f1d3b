/*
 * Holds one voice's identity, description, labels and voice settings as a plain data object,
 * mapped to snake_case JSON keys through Newtonsoft.Json attributes; every property just reads or
 * writes its backing field, with no validation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VoiceSummary
{
    private string _voiceId;
    private string _modelId;
    private string _name;
    private string _category;
    private string _description;
    /// <summary>
    /// These numeric fields start at 0 and keep it when the JSON lacks the key, so a missing value
    /// cannot be told apart from an explicit zero.
    /// </summary>
    private double _stability;
    private double _similarityBoost;
    private double _style;
    /// <summary>
    /// Likewise false when "use_speaker_boost" is absent.
    /// </summary>
    private bool _useSpeakerBoost;
    /// <summary>
    /// Starts as an empty list so callers can add labels without a null check, though the setter
    /// still accepts null.
    /// </summary>
    private List<string> _labels = new List<string>();

    [JsonProperty("voice_id")]
    public string VoiceId
    {
        get => _voiceId;
        set => _voiceId = value;
    }

    [JsonProperty("model_id")]
    public string ModelId
    {
        get => _modelId;
        set => _modelId = value;
    }

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    [JsonProperty("category")]
    public string Category
    {
        get => _category;
        set => _category = value;
    }

    [JsonProperty("description")]
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    [JsonProperty("labels")]
    public List<string> Labels
    {
        get => _labels;
        set => _labels = value;
    }

    /// <summary>
    /// Any double is stored as given; no range is enforced here.
    /// </summary>
    [JsonProperty("stability")]
    public double Stability
    {
        get => _stability;
        set => _stability = value;
    }

    [JsonProperty("similarity_boost")]
    public double SimilarityBoost
    {
        get => _similarityBoost;
        set => _similarityBoost = value;
    }

    [JsonProperty("style")]
    public double Style
    {
        get => _style;
        set => _style = value;
    }

    [JsonProperty("use_speaker_boost")]
    public bool UseSpeakerBoost
    {
        get => _useSpeakerBoost;
        set => _useSpeakerBoost = value;
    }
}

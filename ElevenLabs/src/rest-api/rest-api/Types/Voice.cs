/*
 * Represents one voice as deserialized from JSON, combining plain string identifiers with nested
 * objects. These are a list of VoiceSample entries, a VoiceFineTuneStatus, VoiceLabels and
 * VoiceSettings, each deserialized by Newtonsoft.Json into that type. The accessors pass values
 * straight to private fields without validation, so keys missing from the payload leave those
 * references null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class Voice
{
    private string _voiceId;
    private string _name;
    private List<VoiceSample> _samples;
    private string _category;
    private VoiceFineTuneStatus _fineTuning;
    private VoiceLabels _labels;
    private string _description;
    private string _previewUrl;
    private List<string> _availableForTiers;
    private VoiceSettings _settings;
    private List<string> _highQualityBaseModelIds;

    [JsonProperty("voice_id")]
    public string VoiceId
    {
        get => _voiceId;
        set => _voiceId = value;
    }

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    [JsonProperty("samples")]
    public List<VoiceSample> Samples
    {
        get => _samples;
        set => _samples = value;
    }

    [JsonProperty("category")]
    public string Category
    {
        get => _category;
        set => _category = value;
    }

    [JsonProperty("fine_tuning")]
    public VoiceFineTuneStatus FineTuning
    {
        get => _fineTuning;
        set => _fineTuning = value;
    }

    /// <summary>
    /// The nested labels object maps to VoiceLabels, whose use case key is written with a space.
    /// </summary>
    [JsonProperty("labels")]
    public VoiceLabels Labels
    {
        get => _labels;
        set => _labels = value;
    }

    [JsonProperty("description")]
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    [JsonProperty("preview_url")]
    public string PreviewUrl
    {
        get => _previewUrl;
        set => _previewUrl = value;
    }

    /// <summary>
    /// Tier names and base model ids arrive as plain string arrays. An absent key yields null, not
    /// an empty list.
    /// </summary>
    [JsonProperty("available_for_tiers")]
    public List<string> AvailableForTiers
    {
        get => _availableForTiers;
        set => _availableForTiers = value;
    }

    [JsonProperty("settings")]
    public VoiceSettings Settings
    {
        get => _settings;
        set => _settings = value;
    }

    [JsonProperty("high_quality_base_model_ids")]
    public List<string> HighQualityBaseModelIds
    {
        get => _highQualityBaseModelIds;
        set => _highQualityBaseModelIds = value;
    }
}

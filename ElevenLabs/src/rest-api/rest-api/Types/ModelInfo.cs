/*
 * Carries one model description deserialized from JSON by Newtonsoft.Json, with each property
 * bound to a snake_case key through its JsonProperty attribute. The boolean flags report which
 * features the model supports. The two long limits give per-request character caps for free and
 * subscribed users. Languages nests Language objects, which are filled through their own key
 * mappings. Any key missing from the payload leaves its field at the default: false, 0 or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ModelInfo
{
    private string _modelId;
    private string _name;
    private bool _canBeFinetuned;
    private bool _canDoTextToSpeech;
    private bool _canDoVoiceConversion;
    private bool _canUseStyle;
    private bool _canUseSpeakerBoost;
    private bool _servesProVoices;
    private long _tokenCostFactor;
    private string _description;
    private bool _requiresAlphaAccess;
    private long _maxCharactersRequestFreeUser;
    private long _maxCharactersRequestSubscribedUser;
    /// <summary>
    /// The private fields hold all state; the properties only pass values through, so setters do no
    /// checking.
    /// </summary>
    private List<Language> _languages;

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

    /// <summary>
    /// Like the other flags here, this is false both when the JSON says false and when the key is
    /// missing.
    /// </summary>
    [JsonProperty("can_be_finetuned")]
    public bool CanBeFinetuned
    {
        get => _canBeFinetuned;
        set => _canBeFinetuned = value;
    }

    [JsonProperty("can_do_text_to_speech")]
    public bool CanDoTextToSpeech
    {
        get => _canDoTextToSpeech;
        set => _canDoTextToSpeech = value;
    }

    [JsonProperty("can_do_voice_conversion")]
    public bool CanDoVoiceConversion
    {
        get => _canDoVoiceConversion;
        set => _canDoVoiceConversion = value;
    }

    [JsonProperty("can_use_style")]
    public bool CanUseStyle
    {
        get => _canUseStyle;
        set => _canUseStyle = value;
    }

    [JsonProperty("can_use_speaker_boost")]
    public bool CanUseSpeakerBoost
    {
        get => _canUseSpeakerBoost;
        set => _canUseSpeakerBoost = value;
    }

    [JsonProperty("serves_pro_voices")]
    public bool ServesProVoices
    {
        get => _servesProVoices;
        set => _servesProVoices = value;
    }

    [JsonProperty("token_cost_factor")]
    public long TokenCostFactor
    {
        get => _tokenCostFactor;
        set => _tokenCostFactor = value;
    }

    [JsonProperty("description")]
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    [JsonProperty("requires_alpha_access")]
    public bool RequiresAlphaAccess
    {
        get => _requiresAlphaAccess;
        set => _requiresAlphaAccess = value;
    }

    /// <summary>
    /// Remains 0 when the key is missing from the JSON, which reads the same as an explicit zero.
    /// </summary>
    [JsonProperty("max_characters_request_free_user")]
    public long MaxCharactersRequestFreeUser
    {
        get => _maxCharactersRequestFreeUser;
        set => _maxCharactersRequestFreeUser = value;
    }

    [JsonProperty("max_characters_request_subscribed_user")]
    public long MaxCharactersRequestSubscribedUser
    {
        get => _maxCharactersRequestSubscribedUser;
        set => _maxCharactersRequestSubscribedUser = value;
    }

    /// <summary>
    /// This is null rather than an empty list when the key is absent. Each element is deserialized
    /// as a Language using its language_id and name mappings.
    /// </summary>
    [JsonProperty("languages")]
    public List<Language> Languages
    {
        get => _languages;
        set => _languages = value;
    }
}

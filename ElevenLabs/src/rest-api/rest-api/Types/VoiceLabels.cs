/*
 * Holds a voice's descriptive labels, each read as a plain string from the JSON key named in its
 * attribute.
 */
using Newtonsoft.Json;

public class VoiceLabels
{
    private string _accent;
    private string _description;
    private string _age;
    private string _gender;
    private string _useCase;

    [JsonProperty("accent")]
    public string Accent
    {
        get => _accent;
        set => _accent = value;
    }

    [JsonProperty("description")]
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    [JsonProperty("age")]
    public string Age
    {
        get => _age;
        set => _age = value;
    }

    [JsonProperty("gender")]
    public string Gender
    {
        get => _gender;
        set => _gender = value;
    }

    /// <summary>
    /// The key contains a space rather than an underscore, so the attribute must match that exact
    /// spelling or the value will not bind.
    /// </summary>
    [JsonProperty("use case")]
    public string UseCase
    {
        get => _useCase;
        set => _useCase = value;
    }
}

/*
 * Holds one language entry deserialized from JSON, binding the snake_case keys language_id and
 * name to properties.
 */
using Newtonsoft.Json;

public class Language
{
    private string _languageId;
    private string _name;

    [JsonProperty("language_id")]
    public string LanguageId
    {
        get => _languageId;
        set => _languageId = value;
    }

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }
}

/*
 * Names a voice and the engine that provides it, with engine-specific Data, a locale and an
 * opt-out from random choice; Json.NET maps each property to the camel-case key in its
 * JsonProperty attribute.
 */
using Newtonsoft.Json;

public class VoiceProfile
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("engineId")]
    public string EngineId { get; set; }

    [JsonProperty("engineName")]
    public string EngineName { get; set; }

    [JsonProperty("data")]
    public object Data { get; set; }

    [JsonProperty("locale")]
    public string Locale { get; set; }

    [JsonProperty("excludeFromRandom")]
    public bool ExcludeFromRandom { get; set; }

    /// <summary>
    /// Empty constructor lets Json.NET create a profile before setting its properties.
    /// </summary>
    public VoiceProfile()
    {
    }

    public VoiceProfile(string name, string locale, object data, string engineId, string engineName)
    {
        Name = name;
        Locale = locale;
        Data = data;
        EngineId = engineId;
        EngineName = engineName;
    }

    public override string ToString()
    {
        // A profile named Anna on engine E prints as "Anna (E)".
        return Name + " (" + EngineName + ")";
    }
}

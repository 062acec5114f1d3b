/*
 * Maps a voice record's lowercase JSON keys onto properties for Newtonsoft.Json to read and write.
 */
using Newtonsoft.Json;

public class AcapelaVoice
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("engine")]
    public string Engine { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    [JsonProperty("locale")]
    public string Locale { get; set; }

    /// <summary>
    /// Gender is kept as a JSON integer.
    /// </summary>
    [JsonProperty("gender")]
    public int Gender { get; set; }
}

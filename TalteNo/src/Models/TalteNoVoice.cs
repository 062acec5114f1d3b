/*
 * Holds a voice name that Json.NET maps to and from the JSON "name" field.
 */
using Newtonsoft.Json;



public class TalteNoVoice
{

    [JsonProperty("name")]
    public string Name { get; set; }
}

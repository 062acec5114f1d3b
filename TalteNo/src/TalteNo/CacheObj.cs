/*
 * Binds a JSON object's "name" field to Name through Newtonsoft.Json.
 */
using Newtonsoft.Json;

public class NamedItem {
    [JsonProperty("name")]
    public string Name { get; set; }
}

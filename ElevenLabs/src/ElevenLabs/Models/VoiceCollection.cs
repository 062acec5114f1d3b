/*
 * Wraps the JSON "voices" array for deserialization into VoiceItem objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VoiceListResponse
{
    [JsonProperty("voices")]
    public List<VoiceItem> Voices { get; set; }
}

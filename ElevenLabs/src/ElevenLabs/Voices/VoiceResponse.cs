/*
 * Binds the JSON array under the "voices" key to a list of Voice objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class VoiceListResponse
{
    [JsonProperty("voices")] public List<Voice> Voices { get; set; }
}

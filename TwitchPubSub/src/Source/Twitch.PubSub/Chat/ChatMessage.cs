/*
 * Holds a chat message's text and its emote ranges, read from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class ChatMessage
{
    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("emotes")]
    public List<TextRange> Emotes { get; set; }
}

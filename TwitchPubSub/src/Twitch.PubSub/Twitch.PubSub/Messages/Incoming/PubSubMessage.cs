/*
 * Carries one incoming message; Newtonsoft.Json maps its topic, channelId and messageData keys
 * onto these properties.
 */
using Newtonsoft.Json;

public class PubSubMessage
{
    [JsonProperty("topic")]
    public string Topic { get; set; }

    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    [JsonProperty("messageData")]
    public EventBase MessageData { get; set; }
}

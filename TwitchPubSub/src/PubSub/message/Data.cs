/*
 * Wraps the poll payload found under the poll key of data.
 */
using Newtonsoft.Json;

public class EventData
{
    [JsonProperty("poll")]
    public PollDetails Poll { get; set; }
}

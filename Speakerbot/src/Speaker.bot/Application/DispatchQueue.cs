using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class EventEnvelope 
{
    /// <summary>
    /// The dispatched event
    /// </summary>
    [JsonProperty("event")]
    public DispatchEvent Event { get; set; }
        
    /// <summary>
    /// Event payload
    /// </summary>
    [JsonProperty("data")]
    public object Data { get; set; }

    /// <summary>
    /// Time the envelope was created
    /// </summary>
    [JsonProperty("timeStamp")]
    public DateTime Timestamp = DateTime.Now;

    /// <summary>
    /// Serializes the envelope into JSON text
    /// </summary>
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this, _serializerSettings);
    }
        
    [JsonIgnore]
    private static readonly JsonSerializerSettings _serializerSettings;
        
    /// <summary>
    /// Settings are built once and shared by every ToJson call.
    /// </summary>
    static EventEnvelope()
    {
        _serializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };
    }
}

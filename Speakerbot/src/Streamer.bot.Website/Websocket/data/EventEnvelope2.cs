/*
 * Wraps an event descriptor and arbitrary data with a timestamp, and serializes the envelope to
 * JSON with camel-cased names and null values left out.
 */
using System;
using Newtonsoft.Json;

public class EventEnvelope2
{
	[JsonIgnore]
	private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings()
	{
		ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
		NullValueHandling = NullValueHandling.Ignore
	};

	[JsonProperty( "event" )]
	public EventDescriptor Event { get; set; }

	[JsonProperty( "data" )]
	public object Data { get; set; }

	[JsonProperty( "timeStamp" )]
	public DateTime TimeStamp = DateTime.Now;

	public string ToJson() => JsonConvert.SerializeObject( this, _jsonSettings );
}

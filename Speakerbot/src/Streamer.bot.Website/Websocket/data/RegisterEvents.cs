/*
 * Maps each key under the JSON "events" property to a list of strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

internal class EventSubscriptions
{
	[JsonProperty( "events" )]
	public Dictionary<string, List<string>> Events { get; set; }
}

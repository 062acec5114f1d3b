/*
 * Builds JSON objects stamped with the id of the client it wraps. BaseEventFormat gives an
 * origin-tagged object with event "none" and optional data, and BuildEvent gives a response naming
 * what it answers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

internal class ResponseBuilder
{
	private static readonly JsonMergeSettings _mergeSetting;
	private readonly SocketMessage _client;

	/// <summary>
	/// Read from the client on every call, so a later change to the client's Id shows up in new
	/// objects.
	/// </summary>
	public string Id => _client.Id;
	static ResponseBuilder()
	{
		var server = new JsonMergeSettings();
		server.MergeArrayHandling = MergeArrayHandling.Union;
		server.MergeNullValueHandling = MergeNullValueHandling.Ignore;

		_mergeSetting = server;
	}

	public ResponseBuilder( SocketMessage client )
	{
		_client = client;
	}

	[MethodImpl( MethodImplOptions.NoInlining )]
	public JObject BaseEventFormat( JObject data = null )
	{
		var response = new JObject();

		// BASE JSON RESPONSE
		response[ "origin" ] = (JToken) Id;

		// With null data the "data" key is left out entirely, not written as JSON null.
		if ( data != null )
			response[ "data" ] = data;

		// Set after data, so the key order is origin, data, event.
		response[ "event" ] = (JToken) "none";

		return response;
	}

	[MethodImpl( MethodImplOptions.NoInlining )]
	public JObject BuildEvent( string response_for )
	{
		var response = new JObject();

		response[ "id" ] = (JToken) Id;
		response[ "event" ] = (JToken) "response";
		response[ "for" ] = (JToken) response_for;

		return response;
	}
}

/*
 * Wraps one websocket session with client details from its init JSON. The constructor moves
 * "origin" into Name and "id" into Id, strips both keys and keeps the rest as Payload. Socket and
 * Server are read through the session on each access.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using WebSocketSharp;
using WebSocketSharp.Server;

internal class SocketMessage
{
	private readonly IWebSocketSession _session;
	private string _guid;
	private string _clientId;
	private JObject _capabilities;

	public WebSocket Socket => _session.Context.WebSocket;
	public EventSocketBehavior Server => (EventSocketBehavior) _session;

	public string Name
	{
		get => _guid;
		set => _guid = value;
	}
	public string Id
	{
		get => _clientId;
		set => _clientId = value;
	}
	public JObject Payload
	{
		get => _capabilities;
		set => _capabilities = value;
	}

	public DateTime CreatedAt = DateTime.Now;

	[MethodImpl( MethodImplOptions.NoInlining )]
	public SocketMessage( IWebSocketSession session, JObject initJson )
	{
		_session = session;

		// parse client init json

		Name = initJson.Value<string>( "origin" );
		Id = initJson.Value<string>( "id" );
		// This edits the caller's object, so Payload is that same instance, not a copy.
		initJson.Remove( "origin" );
		initJson.Remove( "id" );
		Payload = initJson;
	}
}

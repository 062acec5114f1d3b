/*
 * Listens for UDP datagrams on the port given in TtsSettings, parses each one as a JSON object,
 * and raises MessageReceived for objects that carry a required key. The constructor turns on
 * address reuse and non-exclusive use before binding to every local address, then starts an
 * asynchronous receive. Its callback re-arms itself after each datagram. Stop detaches all
 * subscribers and closes the client, which ends the receive loop. The static helpers each wrap a
 * single framework call.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

public class UdpDiscoveryListener
{
	private const int Port = 6669;

	public event EventHandler<DiscoveryMessage> MessageReceived;

	private readonly UdpClient _client = CreateUdpClient();

	private readonly IPEndPoint _endPoint;

	public UdpDiscoveryListener(TtsSettings settings)
	{
		// Binds on all local interfaces at the configured port, not at the Port constant.
		_endPoint = CreateEndPoint(IPAddress.Any, settings.UdpPort);
		// These options must be set before BindSocket, because they take effect at bind time; they
		// let other sockets share the same port.
		SetSocketOption(GetSocket(_client), SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		SetExclusiveAddressUse(GetSocket(_client), false);
		BindSocket(GetSocket(_client), _endPoint);
		// The client is passed as async state so the callback can recover it.
		BeginReceive(_client, new AsyncCallback(OnReceive), _client);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnReceive(IAsyncResult result)
	{
		UdpClient client = (UdpClient)GetAsyncState(result);
		// Placeholder only; EndReceive overwrites it with the sender's address and port.
		IPEndPoint remote = CreateEndPoint(IPAddress.Any, Port);
		byte[] data;
		try
		{
			data = EndReceive(client, result, ref remote);
		}
		catch (ObjectDisposedException)
		{
			// Closing the client in Stop ends up here, and returning without re-arming ends the
			// receive loop.
			return;
		}
		string text = DecodeBytes(GetUtf8Encoding(), data);
		if (!IsNullOrEmptyText(text))
		{
			try
			{
				JObject json = ParseJson(text);
				// Datagrams that parse but lack this key are dropped without any event or log.
				if (HasKey(json, Module.q<string>(1450819773)))
				{
					DiscoveryMessage message = new DiscoveryMessage
					{
						Message = ToStringValue(GetJsonToken(json, Module.t<string>(-113772025))),
						Payload = json
					};
					MessageReceived?.Invoke(this, message);
				}
			}
			catch (JsonReaderException ex)
			{
				// Malformed JSON is logged and the loop continues; other exception types are not
				// caught here.
				LogError(ex, Module.s<string>(-129708722));
			}
		}
		// Re-arms after every datagram, including empty, malformed or ignored ones, so listening
		// continues until Stop.
		BeginReceive(client, new AsyncCallback(OnReceive), GetAsyncState(result));
	}

	public void Stop()
	{
		if (MessageReceived != null)
		{
			// Removing each delegate in the invocation list leaves the event null, so later
			// datagrams raise nothing.
			Delegate[] handlers = GetInvocationList(MessageReceived);
			for (int i = 0; i < handlers.Length; i++)
			{
				MessageReceived -= (EventHandler<DiscoveryMessage>)handlers[i];
			}
		}
		UdpClient client = _client;
		if (client == null)
		{
			return;
		}
		// Closing disposes the socket, which completes the pending receive through the
		// ObjectDisposedException catch in OnReceive.
		CloseClient(client);
	}

	internal static UdpClient CreateUdpClient()
	{
		return new UdpClient();
	}

	internal static IPEndPoint CreateEndPoint(IPAddress address, int port)
	{
		return new IPEndPoint(address, port);
	}

	internal static Socket GetSocket(UdpClient client)
	{
		return client.Client;
	}

	internal static void SetSocketOption(Socket socket, SocketOptionLevel level, SocketOptionName name, bool value)
	{
		socket.SetSocketOption(level, name, value);
	}

	internal static void SetExclusiveAddressUse(Socket socket, bool value)
	{
		socket.ExclusiveAddressUse = value;
	}

	internal static void BindSocket(Socket socket, EndPoint endPoint)
	{
		socket.Bind(endPoint);
	}

	internal static IAsyncResult BeginReceive(UdpClient client, AsyncCallback callback, object state)
	{
		return client.BeginReceive(callback, state);
	}

	internal static object GetAsyncState(IAsyncResult result)
	{
		return result.AsyncState;
	}

	internal static byte[] EndReceive(UdpClient client, IAsyncResult result, ref IPEndPoint remote)
	{
		return client.EndReceive(result, ref remote);
	}

	internal static Encoding GetUtf8Encoding()
	{
		return Encoding.UTF8;
	}

	internal static string DecodeBytes(Encoding encoding, byte[] bytes)
	{
		return encoding.GetString(bytes);
	}

	internal static bool IsNullOrEmptyText(string text)
	{
		return string.IsNullOrEmpty(text);
	}

	internal static JObject ParseJson(string text)
	{
		return JObject.Parse(text);
	}

	internal static bool HasKey(JObject json, string key)
	{
		return json.ContainsKey(key);
	}

	internal static JToken GetJsonToken(JObject json, string key)
	{
		return json[key];
	}

	internal static string ToStringValue(JToken token)
	{
		// Objects and arrays come back as compact JSON, such as {"a":1}; scalar tokens are cast to
		// their string value.
		return token is JContainer ? token.ToString(Formatting.None) : (string)token;
	}

	internal static void LogError(Exception exception, string message)
	{
		Log.Error(exception, message);
	}

	internal static Delegate[] GetInvocationList(Delegate handler)
	{
		return handler.GetInvocationList();
	}

	internal static void CloseClient(UdpClient client)
	{
		client.Close();
	}
}

/*
 * Listens for UDP datagrams on port 6669 on every local address, decodes each one as UTF-8 JSON,
 * and raises MessageReceived when the object holds a particular key. The constructor sets up and
 * binds the socket, then starts an asynchronous receive. Its callback, OnReceive, handles one
 * datagram and starts the next receive, so the loop runs until the client is closed. Stop detaches
 * every subscriber and closes the client, which ends the loop through the ObjectDisposedException
 * path. Each small static helper wraps a single framework call.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

public class UdpMessageReceiver
{
	private const int Port = 6669;

	private readonly UdpClient _udpClient;

	private readonly IPEndPoint _endPoint;

	/// <summary>
	/// Backing delegate for the event. The accessors swap it atomically, and OnReceive reads a
	/// snapshot of it before invoking.
	/// </summary>
	private EventHandler<ReceivedMessage> _messageReceived;

	public event EventHandler<ReceivedMessage> MessageReceived
	{
		add
		{
			EventHandler<ReceivedMessage> eventHandler = this._messageReceived;
			// Lock-free update: combine against a snapshot, and CompareExchange writes only if the
			// field still holds that snapshot. If another thread changed the field, retry with the
			// value CompareExchange just returned.
			while (true)
			{
				EventHandler<ReceivedMessage> eventHandler2 = eventHandler;
				EventHandler<ReceivedMessage> combined = (EventHandler<ReceivedMessage>)CombineDelegates(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this._messageReceived, combined, eventHandler2);
				if (eventHandler != eventHandler2)
				{
					continue;
				}
				break;
			}
		}
		remove
		{
			EventHandler<ReceivedMessage> eventHandler = this._messageReceived;
			// Same retry loop as add. Removing a handler that is not subscribed leaves the list
			// unchanged.
			while (true)
			{
				EventHandler<ReceivedMessage> eventHandler2 = eventHandler;
				EventHandler<ReceivedMessage> remaining = (EventHandler<ReceivedMessage>)RemoveDelegate(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this._messageReceived, remaining, eventHandler2);
				if (eventHandler != eventHandler2)
				{
					continue;
				}
				break;
			}
		}
	}

	public UdpMessageReceiver()
	{
		_udpClient = CreateUdpClient();
		_endPoint = CreateEndPoint(IPAddress.Any, 6669);
		// ReuseAddress and non-exclusive use must be set before Bind, so other sockets can share
		// the port.
		SetSocketOption(GetSocket(_udpClient), SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
		SetExclusiveAddressUse(GetSocket(_udpClient), value: false);
		BindSocket(GetSocket(_udpClient), _endPoint);
		BeginReceive(_udpClient, OnReceive, _udpClient);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnReceive(IAsyncResult result)
	{
		UdpClient udpClient = (UdpClient)GetAsyncState(result);
		// Placeholder endpoint, which EndReceive overwrites with the sender's address.
		IPEndPoint endPoint = CreateEndPoint(IPAddress.Any, Port);
		byte[] array;
		try
		{
			// Closing the client makes the pending receive complete with ObjectDisposedException.
			// Returning here ends the loop without starting another receive.
			array = EndReceive(udpClient, result, ref endPoint);
		}
		catch (ObjectDisposedException)
		{
			return;
		}
		string text = DecodeBytes(GetUtf8Encoding(), array);
		// Empty payloads are skipped but still fall through to the next receive.
		if (!IsEmptyText(text))
		{
			try
			{
				JObject jObject = ParseJson(text);
				// Only objects holding the key returned by Module.s raise the event, and the whole
				// object travels as Payload.
				if (HasKey(jObject, Module.s<string>(134873734)))
				{
					ReceivedMessage e = new ReceivedMessage
					{
						Message = ToStringValue(GetToken(jObject, Module.s<string>(134873734))),
						Payload = jObject
					};
					// Copying the field to a local keeps a concurrent unsubscribe from nulling it
					// between the check and the call.
					EventHandler<ReceivedMessage> eventHandler = this._messageReceived;
					if (eventHandler != null)
					{
						eventHandler(this, e);
					}
				}
			}
			catch (JsonReaderException ex)
			{
				// Text that does not parse as a JSON object, or a key value that cannot convert to
				// string, is logged and the datagram is dropped. Other exception types are not
				// caught here.
				LogError(ex, Module.t<string>(1011994216));
			}
			catch (ArgumentException ex)
			{
				LogError(ex, Module.t<string>(1011994216));
			}
		}

		// Passes the original state along, so the next callback again receives the UdpClient.
		BeginReceive(udpClient, OnReceive, GetAsyncState(result));
	}

	public void Stop()
	{
		// Removing each handler in the invocation list clears the event through the same atomic
		// remove accessor.
		if (this._messageReceived != null)
		{
			Delegate[] invocationList = GetHandlers(this._messageReceived);
			for (int i = 0; i < invocationList.Length; i++)
			{
				Delegate obj = invocationList[i];
				MessageReceived -= (EventHandler<ReceivedMessage>)obj;
			}
		}
		UdpClient udpClient = this._udpClient;
		if (udpClient != null)
		{
			// Closing disposes the socket, which ends the pending receive as handled in OnReceive.
			CloseClient(udpClient);
		}
	}

	internal static Delegate CombineDelegates(Delegate first, Delegate second)
	{
		return Delegate.Combine(first, second);
	}

	internal static Delegate RemoveDelegate(Delegate source, Delegate value)
	{
		return Delegate.Remove(source, value);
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

	internal static void SetSocketOption(Socket socket, SocketOptionLevel level, SocketOptionName name, bool optionValue)
	{
		socket.SetSocketOption(level, name, optionValue);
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

	internal static byte[] EndReceive(UdpClient client, IAsyncResult result, ref IPEndPoint endPoint)
	{
		return client.EndReceive(result, ref endPoint);
	}

	internal static Encoding GetUtf8Encoding()
	{
		return Encoding.UTF8;
	}

	internal static string DecodeBytes(Encoding encoding, byte[] bytes)
	{
		return encoding.GetString(bytes);
	}

	internal static bool IsEmptyText(string text)
	{
		return string.IsNullOrEmpty(text);
	}

	internal static JObject ParseJson(string text)
	{
		return JObject.Parse(text);
	}

	internal static bool HasKey(JObject jObject, string key)
	{
		return jObject.ContainsKey(key);
	}

	internal static JToken GetToken(JObject jObject, string key)
	{
		return jObject[key];
	}

	internal static string ToStringValue(JToken token)
	{
		// Explicit JToken conversion. A JSON null gives null, and an object or array token throws
		// ArgumentException, which OnReceive catches.
		return (string)token;
	}

	internal static void LogError(Exception exception, string message)
	{
		Log.Error(exception, message);
	}

	internal static Delegate[] GetHandlers(Delegate source)
	{
		return source.GetInvocationList();
	}

	internal static void CloseClient(UdpClient client)
	{
		client.Close();
	}
}

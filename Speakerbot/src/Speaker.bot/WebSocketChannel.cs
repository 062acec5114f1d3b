/*
 * Adapts a WebSocketSharp server behavior to three callbacks given at construction, for open,
 * close and incoming text, each receiving this channel. Outgoing messages are serialized, logged
 * at verbose level with the session ID, then sent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Serilog;
using WebSocketSharp;
using WebSocketSharp.Server;

internal class WebSocketChannel : WebSocketBehavior
{
	private readonly Action<WebSocketChannel> _onOpen;

	private readonly Action<WebSocketChannel> _onClose;

	private readonly Action<IWebSocketSession, string> _onMessage;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public WebSocketChannel()
	{
		// Always throws, so a channel can only be built through the callback constructor.
		throw CreateArgumentException(Module.t<string>(-1422251543));
	}

	public WebSocketChannel(Action<WebSocketChannel> onOpen, Action<WebSocketChannel> onClose, Action<IWebSocketSession, string> onMessage)
	{
		_onOpen = onOpen;
		_onClose = onClose;
		_onMessage = onMessage;
	}

	protected override void OnOpen()
	{
		// Each callback may be null; a missing one silently drops that event.
		_onOpen?.Invoke(this);
	}

	protected override void OnClose(CloseEventArgs e)
	{
		_onClose?.Invoke(this);
	}

	protected override void OnMessage(MessageEventArgs e)
	{
		string text = e.Data;
		// Binary frames are decoded as UTF-8 so the message callback always receives a string.
		if (e.IsBinary)
		{
			text = Encoding.UTF8.GetString(e.RawData);
		}

		_onMessage?.Invoke(this, text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SendMessage(_MFhcoYICP7NVCXQClnwNeB1hn1f message)
	{
		string msg = message._qceNAKWoBKUZv93I78HKxBqJTrc();
		// The serialized string is computed once, so the logged text matches exactly what is
		// transmitted.
		LogVerbose(Concatenate(Module.s<string>(1331668287), GetSessionId(), Module.q<string>(-28185370), msg));
		base.Send(msg);
	}

	internal static ArgumentException CreateArgumentException(string message)
	{
		return new ArgumentException(message);
	}

	internal static string GetMessageData(MessageEventArgs e)
	{
		return e.Data;
	}

	internal static bool IsBinaryMessage(MessageEventArgs e)
	{
		return e.IsBinary;
	}

	internal static Encoding GetUtf8Encoding()
	{
		return Encoding.UTF8;
	}

	internal static byte[] GetRawData(MessageEventArgs e)
	{
		return e.RawData;
	}

	internal static string DecodeText(Encoding encoding, byte[] bytes)
	{
		return encoding.GetString(bytes);
	}

	internal string GetSessionId()
	{
		return base.ID;
	}

	internal static string Concatenate(string first, string second, string third, string fourth)
	{
		return first + second + third + fourth;
	}

	internal static void LogVerbose(string message)
	{
		Log.Verbose(message);
	}
}

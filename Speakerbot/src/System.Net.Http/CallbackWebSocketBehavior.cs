/*
 * Adapts a websocket-sharp server behavior so that open, close and message events go to callbacks
 * supplied at construction. It also sends outgoing messages as JSON text. Incoming binary frames
 * are decoded as UTF-8, so the message callback gets a string for either frame type. The small
 * static helpers each wrap a single library call used by these handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;
using Serilog;

internal class CallbackWebSocketBehavior : WebSocketBehavior
{
	private readonly Action<CallbackWebSocketBehavior> _onOpen;

	private readonly Action<CallbackWebSocketBehavior> _onClose;

	private readonly Action<IWebSocketSession, string> _onMessage;

	/// <summary>
	/// The parameterless constructor only throws an ArgumentException, so usable instances come
	/// only from the three-callback constructor.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CallbackWebSocketBehavior()
	{
		throw CreateArgumentException(Module.r<string>(-1231056669));
	}

	/// <summary>
	/// Any callback may be null, because each event handler skips a null callback through the
	/// null-conditional invoke.
	/// </summary>
	public CallbackWebSocketBehavior(Action<CallbackWebSocketBehavior> onOpen, Action<CallbackWebSocketBehavior> onClose, Action<IWebSocketSession, string> onMessage)
	{
		_onOpen = onOpen;
		_onClose = onClose;
		_onMessage = onMessage;
	}

	protected override void OnOpen()
	{
		_onOpen?.Invoke(this);
	}

	/// <summary>
	/// The close details in e are not passed on, so the callback receives only the session.
	/// </summary>
	protected override void OnClose(CloseEventArgs e)
	{
		_onClose?.Invoke(this);
	}

	protected override void OnMessage(MessageEventArgs e)
	{
		string data = GetMessageData(e);
		// For binary frames, the text data is replaced by the raw bytes decoded as UTF-8.
		if (IsBinaryMessage(e))
		{
			data = DecodeBytes(GetUtf8Encoding(), GetRawData(e));
		}
		// The behavior itself is passed as the IWebSocketSession, so the receiver can use that
		// session to reply.
		_onMessage?.Invoke(this, data);
	}

	/// <summary>
	/// Serializes the message to JSON, logs it at verbose level with this session's ID, then sends
	/// it as a text frame.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SendText(OutgoingMessage message)
	{
		string text = message.ToJson();
		LogVerbose(BuildLogLine(Module.q<string>(1425355546), GetSessionId(), Module.p<string>(-766780059), text));
		base.Send(text);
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

	internal static string DecodeBytes(Encoding encoding, byte[] bytes)
	{
		return encoding.GetString(bytes);
	}

	internal string GetSessionId()
	{
		return base.ID;
	}

	/// <summary>
	/// Joins the four parts in order by plain concatenation, where a null part adds nothing.
	/// </summary>
	internal static string BuildLogLine(string first, string second, string third, string fourth)
	{
		return first + second + third + fourth;
	}

	internal static void LogVerbose(string message)
	{
		Log.Verbose(message);
	}
}

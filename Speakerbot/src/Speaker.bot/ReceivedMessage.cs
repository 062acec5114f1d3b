/*
 * Holds one received message's text with its parsed JSON payload, both as plain read-write
 * properties.
 */
using Newtonsoft.Json.Linq;

public class ReceivedMessage
{
	private string _message;

	private JObject _payload;

	public string Message
	{
		get
		{
			return _message;
		}
		set
		{
			_message = value;
		}
	}

	public JObject Payload
	{
		get
		{
			return _payload;
		}
		set
		{
			_payload = value;
		}
	}

	public ReceivedMessage()
	{
	}
}

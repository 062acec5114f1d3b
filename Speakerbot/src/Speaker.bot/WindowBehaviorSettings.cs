/*
 * Holds two window options persisted as JSON: close confirmation defaults to on and
 * minimize-to-tray to off, with no change notification.
 */
using Newtonsoft.Json;

public class WindowBehaviorSettings
{
	private bool _closeConfirmation = true;

	private bool _minimizeToTray;

	[JsonProperty("minimizeToTray")]
	public bool MinimizeToTray
	{
		get
		{
			return _minimizeToTray;
		}
		set
		{
			_minimizeToTray = value;
		}
	}

	[JsonProperty("closeConfirmation")]
	public bool CloseConfirmation
	{
		get
		{
			return _closeConfirmation;
		}
		set
		{
			_closeConfirmation = value;
		}
	}
}

using Newtonsoft.Json;

/// <summary>
/// User timed out
/// </summary>
public class TimeoutEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="TimeoutEventArgs"/> class.
	/// </summary>
	public TimeoutEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="TimeoutEventArgs"/> class.
	/// </summary>
	public TimeoutEventArgs(ModerationMessage b) : base(b)
	{
	}
}

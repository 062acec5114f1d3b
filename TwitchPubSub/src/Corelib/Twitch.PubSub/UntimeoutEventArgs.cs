using Newtonsoft.Json;

/// <summary>
/// User time-out removed
/// </summary>
public class UntimeoutEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="UntimeoutEventArgs"/> class.
	/// </summary>
	public UntimeoutEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="UntimeoutEventArgs"/> class.
	/// </summary>
	public UntimeoutEventArgs(ModerationMessage b) : base(b)
	{
	}
}

using Newtonsoft.Json;

/// <summary>
/// User banned
/// </summary>
public class BanEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="BanEventArgs"/> class.
	/// </summary>
	public BanEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="BanEventArgs"/> class.
	/// </summary>
	public BanEventArgs(ModerationMessage b) : base(b)
	{
	}
}

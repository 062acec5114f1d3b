using Newtonsoft.Json;

/// <summary>
/// VIP added
/// </summary>
public class VipAddedEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="VipAddedEventArgs"/> class.
	/// </summary>
	public VipAddedEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="VipAddedEventArgs"/> class.
	/// </summary>
	public VipAddedEventArgs(ModerationMessage b) : base(b)
	{
	}
}

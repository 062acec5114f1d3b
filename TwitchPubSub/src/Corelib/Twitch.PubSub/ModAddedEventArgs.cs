using Newtonsoft.Json;

/// <summary>
/// Moderator added
/// </summary>
public class ModAddedEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="ModAddedEventArgs"/> class.
	/// </summary>
	public ModAddedEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="ModAddedEventArgs"/> class.
	/// </summary>
	public ModAddedEventArgs(ModerationMessage b) : base(b)
	{
	}
}

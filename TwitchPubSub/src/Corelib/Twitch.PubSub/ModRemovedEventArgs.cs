using Newtonsoft.Json;

/// <summary>
/// Moderator removed
/// </summary>
public class ModRemovedEventArgs : ModerationEventArgs
{
	/// <summary>
	/// Creates a new instance of the <see cref="ModRemovedEventArgs"/> class.
	/// </summary>
	public ModRemovedEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="ModRemovedEventArgs"/> class.
	/// </summary>
	public ModRemovedEventArgs(ModerationMessage b) : base(b)
	{
	}
}

/// <summary>
/// Adds no members; its PollMessage constructor leaves all field filling to PredictionEventArgs.
/// </summary>
public class PredictionLockedEventArgs : PredictionEventArgs
{
	public PredictionLockedEventArgs()
	{
	}

	public PredictionLockedEventArgs(PollMessage b) : base(b)
	{
	}
}

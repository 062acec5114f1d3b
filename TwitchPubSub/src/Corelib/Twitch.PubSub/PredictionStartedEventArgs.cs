/// <summary>
/// Adds no members; its PollMessage constructor leaves all field filling to PredictionEventArgs.
/// </summary>
public class PredictionStartedEventArgs : PredictionEventArgs
{
	public PredictionStartedEventArgs()
	{
	}

	public PredictionStartedEventArgs(PollMessage b) : base(b)
	{
	}
}

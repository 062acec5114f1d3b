/// <summary>
/// Goal-completion event data whose fields are all filled by the GoalSnapshotEventArgs constructor.
/// </summary>
public class GoalCompletedEventArgs : GoalSnapshotEventArgs
{
	public GoalCompletedEventArgs()
	{
	}

	public GoalCompletedEventArgs(RewardMessage message, bool isTest)
		: base(message, isTest)
	{
	}
}

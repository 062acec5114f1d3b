/// <summary>
/// Goal-reset event data that shares the GoalSnapshotEventArgs fields and its message-to-property
/// mapping.
/// </summary>
public class GoalResetEventArgs : GoalSnapshotEventArgs
{
	public GoalResetEventArgs()
	{
	}

	public GoalResetEventArgs(RewardMessage message, bool isTest)
		: base(message, isTest)
	{
	}
}

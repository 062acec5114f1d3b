/// <summary>
/// Identical in shape to StreamAlertEventArgs, adding nothing; both constructors defer entirely to
/// GoalSnapshotEventArgs.
/// </summary>
public class StreamUpdateEventArgs : GoalSnapshotEventArgs
{
    public StreamUpdateEventArgs()
    {

    }
    public StreamUpdateEventArgs(RewardMessage message, bool isTest) : base(message, isTest)
    {

    }
}

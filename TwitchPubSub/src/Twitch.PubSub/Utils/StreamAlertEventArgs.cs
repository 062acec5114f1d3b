/// <summary>
/// Adds no members of its own; its constructors pass the message and test flag unchanged to
/// GoalSnapshotEventArgs.
/// </summary>
public class StreamAlertEventArgs : GoalSnapshotEventArgs
{
    public StreamAlertEventArgs()
    {

    }
    public StreamAlertEventArgs(RewardMessage message, bool isTest) : base(message, isTest)
    {

    }
}

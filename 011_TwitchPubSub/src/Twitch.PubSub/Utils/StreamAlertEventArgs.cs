public class StreamAlertEventArgs : GoalSnapshotEventArgs
{
    public StreamAlertEventArgs()
    {

    }
    public StreamAlertEventArgs(RewardMessage b, bool @as) : base(b, @as)
    {

    }
}

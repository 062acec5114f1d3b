public class StreamUpdateEventArgs : GoalSnapshotEventArgs
{
    public StreamUpdateEventArgs()
    {

    }
    public StreamUpdateEventArgs(RewardMessage b, bool @as) : base(b, @as)
    {

    }
}

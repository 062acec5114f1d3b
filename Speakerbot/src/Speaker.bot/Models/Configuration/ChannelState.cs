/// <summary>
/// The chat message a <see cref="MeasurementReport" /> was spoken for (missing from the first commit). Written from
/// the speech service, which reads only its id to drop a deleted message; partial, so that the Twitch side's own
/// members join it.
/// </summary>
public partial class ChannelState
{
    public string Id { get; set; }
}

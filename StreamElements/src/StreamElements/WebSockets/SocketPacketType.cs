/// <summary>
/// Socket packet kinds; members take implicit values 0 through 6 in order.
/// </summary>
public enum SocketPacketType
{
    Connected,
    Disconnected,
    Event,
    Ack,
    Error,
    BinaryEvent,
    BinaryAck
}

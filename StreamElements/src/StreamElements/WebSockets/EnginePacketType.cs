/// <summary>
/// Engine packet kinds; members take implicit values 0 through 6 in order.
/// </summary>
public enum EnginePacketType
{
    Open,
    Close,
    Ping,
    Pong,
    Message,
    Upgrade,
    Noop
}

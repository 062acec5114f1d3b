/// <summary>
/// Empty base type that TopicReply derives from; it declares no members.
/// </summary>
public class EventBase
{ }

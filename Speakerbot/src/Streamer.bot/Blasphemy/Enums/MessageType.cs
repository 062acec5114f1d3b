/// <summary>
/// Distinguishes a plain chat message, value 0, from an action, value 1.
/// </summary>
public enum ChatMessageKind
{
    Message,
    Action
}

/// <summary>
/// Kinds of chat moderation event; Unknown is the zero default value.
/// </summary>
public enum ChatModerationEventType
{
    Unknown,
    VipAdded,
    ModeratorAdded,
    ModerationAction,
    ChatChannelModeration
}

/// <summary>
/// Scope names as constant strings in resource:access form, eighteen in all. Most resources come as
/// a read and write pair. Channel and session have only a read scope. Being const, each value is
/// compiled into the calling code.
/// </summary>
public class OAuthScopes
{
    public const string ChannelRead = "channel:read";
    public const string TipsRead = "tips:read";
    public const string TipsWrite = "tips:write";
    public const string ActivitiesRead = "activities:read";
    public const string ActivitiesWrite = "activities:write";
    public const string LoyaltyRead = "loyalty:read";
    public const string LoyaltyWrite = "loyalty:write";
    public const string OverlaysRead = "overlays:read";
    public const string OverlaysWrite = "overlays:write";
    public const string StoreRead = "store:read";
    public const string StoreWrite = "store:write";
    public const string BotRead = "bot:read";
    public const string BotWrite = "bot:write";
    public const string SessionRead = "session:read";
    public const string ContestRead = "contest:read";
    public const string ContestWrite = "contest:write";
    public const string GiveawayRead = "giveaway:read";
    public const string GiveawayWrite = "giveaway:write";
}

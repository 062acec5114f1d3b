/// <summary>
/// Collects Twitch OAuth scope names as string constants, each written in the colon-separated
/// area:action or area:action:resource form Twitch uses. Callers can name a permission here instead
/// of typing the literal.
/// </summary>
public class TwitchScopes
{
	/// <summary>
	/// Being const, these values are copied into calling code when it is built, so changing one
	/// means rebuilding every caller that uses it.
	/// </summary>
	public const string EditUser = "user:edit";

	public const string ReadUserFollows = "user:read:follows";

	public const string ReadUserEmail = "user:read:email";

	public const string ReadChannelStreamKey = "channel:read:stream_key";

	public const string ReadChannelRedemptions = "channel:read:redemptions";

	public const string ReadChannelSubscriptions = "channel:read:subscriptions";

	public const string EditChat = "chat:edit";

	public const string ReadChat = "chat:read";

	public const string ModerateChannel = "channel:moderate";

	public const string ReadModeration = "moderation:read";

	public const string ReadBits = "bits:read";

	public const string EditChannelCommercial = "channel:edit:commercial";

	public const string ManageChannelBroadcast = "channel:manage:broadcast";

	public const string EditWhispers = "whispers:edit";

	public const string ReadWhispers = "whispers:read";

	public const string ReadChannelHypeTrain = "channel:read:hype_train";

	/// <summary>
	/// Holds the same text as ReadChannelRedemptions, so either name yields the identical scope
	/// string, and a list built from both would contain it twice.
	/// </summary>
	public const string ReadRedemptionsScope = "channel:read:redemptions";

	public const string ManageChannelRedemptions = "channel:manage:redemptions";

	public const string ReadChannelEditors = "channel:read:editors";

	public const string ReadChannelPolls = "channel:read:polls";

	public const string ManageChannelPolls = "channel:manage:polls";

	public const string ReadChannelPredictions = "channel:read:predictions";

	public const string ManageChannelPredictions = "channel:manage:predictions";

	public const string EditClips = "clips:edit";

	/// <summary>
	/// Scopes starting with moderator: cover moderation actions in a channel, unlike the channel:
	/// ones above, which cover a broadcaster's own channel.
	/// </summary>
	public const string ManageBannedUsers = "moderator:manage:banned_users";

	public const string ReadBlockedTerms = "moderator:read:blocked_terms";

	public const string ManageBlockedTerms = "moderator:manage:blocked_terms";

	public const string ManageAutomod = "moderator:manage:automod";

	public const string ReadAutomodSettings = "moderator:read:automod_settings";

	public const string ManageAutomodSettings = "moderator:manage:automod_settings";

	public const string ReadChatSettings = "moderator:read:chat_settings";

	public const string ManageChatSettings = "moderator:manage:chat_settings";

	public const string ManageAnnouncements = "moderator:manage:announcements";

	public const string ReadChatters = "moderator:read:chatters";

	public const string ManageChatMessages = "moderator:manage:chat_messages";

	/// <summary>
	/// The user: prefix marks scopes acting for the signed-in account, as with EditUser and
	/// ManageWhispers.
	/// </summary>
	public const string ManageChatColor = "user:manage:chat_color";

	public const string ManageModerators = "channel:manage:moderators";

	public const string ReadVips = "channel:read:vips";

	public const string ManageVips = "channel:manage:vips";

	public const string ManageWhispers = "user:manage:whispers";

	public const string ReadCharity = "channel:read:charity";

	public const string ReadGoals = "channel:read:goals";

	public const string ManageSchedule = "channel:manage:schedule";

	public const string ManageRaids = "channel:manage:raids";

	public const string ReadShoutouts = "moderator:read:shoutouts";

	public const string ManageShoutouts = "moderator:manage:shoutouts";

	/// <summary>
	/// This is a read scope for the follower list under the moderator: prefix, separate from
	/// ReadUserFollows, which sits under user:.
	/// </summary>
	public const string ReadFollowers = "moderator:read:followers";
}

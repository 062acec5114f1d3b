/// <summary>
/// Holds twenty-two topic names as string constants in one static class, so callers share the same
/// spellings. Because each value is const, it is copied into any assembly that references it at
/// compile time. Changing a name here therefore means rebuilding those callers. Most names are
/// lowercase and hyphenated, and many end in a version suffix such as v1 or v2.
/// ChatModeratorActions is the exception and uses underscores.
/// </summary>
public static class PubSubTopics
{
    public const string VideoPlaybackById = "video-playback-by-id";
    public const string BroadcastSettingsUpdate = "broadcast-settings-update";
    public const string Raid = "raid";
    public const string ChannelBitsEventsV2 = "channel-bits-events-v2";
    public const string ChannelPointsChannelV1 = "channel-points-channel-v1";
    public const string CommunityPointsChannelV1 = "community-points-channel-v1";
    public const string ChannelSubscribeEventsV1 = "channel-subscribe-events-v1";
    public const string Following = "following";
    public const string HypeTrainEventsV1 = "hype-train-events-v1";
    public const string Polls = "polls";
    public const string PredictionsChannelV1 = "predictions-channel-v1";
    public const string Ads = "ads";
    public const string CharityCampaignDonationEventsV1 = "charity-campaign-donation-events-v1";
    public const string Shoutout = "shoutout";
    public const string ChatModeratorActions = "chat_moderator_actions";
    public const string CreatorGoalsEventsV1 = "creator-goals-events-v1";
    public const string ActivityFeedBroadcasterV2 = "activity-feed-broadcaster-v2";
    public const string ActivityFeedAlertsV2 = "activity-feed-alerts-v2";
    public const string PinnedChatUpdatesV1 = "pinned-chat-updates-v1";
    public const string AdsManager = "ads-manager";
    public const string AdPropertyRefresh = "ad-property-refresh";
    public const string CelebrationEventsV1 = "celebration-events-v1";
}

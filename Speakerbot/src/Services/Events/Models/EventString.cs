/*
 * Lists event kinds as integer constants. Members count up implicitly from zero, so Follow is 0
 * and GoalFinished is 19.
 */
namespace Speaker.bot.Enums
{
    public enum EventString
    {   
        Follow,
        Sub,
        SubWithMessage,
        Resub,
        ResubWithMessage,
        GiftSub,
        GiftSubAnon,
        Host,
        Raid,
        Cheer,
        CheerAnon,
        Donation,
        ChannelPoints,
        GiftBomb,
        GiftBombWithTotal,
        HypeTrainStarted,
        HypeTrainLevelUp,
        HypeTrainEnded,
        GoalContribution,
        GoalFinished,
        /// <summary>
        /// The explicit values 300 and 400 leave a gap after 19, and any later member would
        /// continue from 401.
        /// </summary>
        Merchandise = 0x12C,
        StreamElementsTip = 0x190
    }
}

/// <summary>
/// Represents either "Prime" or the tier of a channel sub.
/// </summary>
public enum SubscriptionTier
{
    /// <summary>
    /// Twitch Prime channel sub.
    /// </summary>
    Prime,
    
    /// <summary>
    /// Level 1 channel sub.
    /// </summary>
    Tier1,
    
    /// <summary>
    /// Level 2 channel sub.
    /// </summary>
    Tier2,
    
    /// <summary>
    /// Level 3 channel sub.
    /// </summary>
    Tier3
}

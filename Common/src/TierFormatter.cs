using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides extension methods for <see cref="SubscriptionTier"/>.
/// </summary>
public static class TierFormatter
{
    /// <summary>
    /// Converts the given value to a corresponding <see cref="System.String"/> value.
    /// </summary>
    /// <param name="tier">The value to convert.</param>
    /// <returns>A <see cref="System.String"/>.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTierName(this SubscriptionTier tier)
    {
        // Prime has no code here. Prime and any undefined cast value fall through and return the
        // empty string.
        string result = "";

        switch (tier)
        {
            // Each level maps to its number times 1000, e.g. Tier2 gives "2000".
            case SubscriptionTier.Tier1:
                result = "1000";
                break;
            
            case SubscriptionTier.Tier2:
                result = "2000";
                break;
            
            case SubscriptionTier.Tier3:
                result = "3000";
                break;
        }

        return result;
    }
    
    /// <summary>
    /// Converts the given value to a corresponding display name.
    /// </summary>
    /// <param name="tier">The value to convert.</param>
    /// <returns>A <see cref="System.String"/>.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTierKey(this SubscriptionTier tier)
    {
        // This default covers Prime and also any undefined cast value, which both come out as
        // "Twitch Prime".
        string result = "Twitch Prime";

        switch (tier)
        {
            case SubscriptionTier.Tier1:
                result = "Level 1";
                break;
            
            case SubscriptionTier.Tier2:
                result = "Level 2";
                break;
            
            case SubscriptionTier.Tier3:
                result = "Level 3";
                break;
        }
        
        return result;
    }
}

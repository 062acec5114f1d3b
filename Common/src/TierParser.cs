using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides extension methods for converting <see cref="string"/> to channel sub plan values.
/// </summary>
public static class TierParser
{
    /// <summary>
    /// Converts the given value to a corresponding value from the <see cref="SubscriptionTier"/> enumeration.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>A <see cref="SubscriptionTier"/>.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SubscriptionTier ToTier(this string value)
    {
        string normalized = Normalize(value);

        if (AreEqual(normalized, "prime"))
            return SubscriptionTier.Prime;
        
        if (AreEqual(normalized, "2000"))
            return SubscriptionTier.Tier2;
        
        if (AreEqual(normalized, "3000"))
            return SubscriptionTier.Tier3;
        
        return SubscriptionTier.Tier1;
    }

    internal static string Normalize(string value)
    {
        return value.ToLowerInvariant();
    }

    internal static bool AreEqual(string left, string right)
    {
        return left == right;
    }
}

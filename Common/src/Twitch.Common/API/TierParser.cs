/*
 * Turns a string into a SubscriptionTier by lowercasing it with the invariant culture, then
 * testing ordinal equality against Module lookups for Prime, Tier3 and Tier2 in that order.
 */
using System;
using System.Runtime.CompilerServices;

public static class TierParser
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static SubscriptionTier ParseTier(this string value)
	{
		// A null value throws NullReferenceException here.
		string text = ToLowerCase(value);
		if (!StringEquals(text, Module.o<string>(-163755494)))
		{
			if (!StringEquals(text, Module.o<string>(506612771)))
			{
				if (StringEquals(text, Module.s<string>(1331657189)))
				{
					return SubscriptionTier.Tier2;
				}
				// Text that matches none of the three lookups becomes Tier1.
				return SubscriptionTier.Tier1;
			}
			return SubscriptionTier.Tier3;
		}
		return SubscriptionTier.Prime;
	}

	internal static string ToLowerCase(string value)
	{
		return value.ToLowerInvariant();
	}

	internal static bool StringEquals(string value, string other)
	{
		return value == other;
	}
}

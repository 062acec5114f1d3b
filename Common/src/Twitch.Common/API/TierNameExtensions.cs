/*
 * Maps a SubscriptionTier to a display name or short name looked up through Module. Each method
 * starts from the Prime value and overwrites it only for Tier1 to Tier3, so Prime and any
 * undefined cast value both get that starting string.
 */
using System.Runtime.CompilerServices;

public static class TierNameExtensions
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string ToDisplayName(this SubscriptionTier tier)
	{
		string result = Module.o<string>(-163755494);
		switch (tier)
		{
		case SubscriptionTier.Tier1:
			result = Module.q<string>(1339337147);
			break;
		case SubscriptionTier.Tier2:
			result = Module.s<string>(-770850288);
			break;
		case SubscriptionTier.Tier3:
			result = Module.q<string>(316100725);
			break;
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string ToShortName(this SubscriptionTier tier)
	{
		// The Tier2 and Tier3 keys here are the same ones TierParser.ParseTier compares against.
		string result = Module.p<string>(-294569694);
		switch (tier)
		{
		case SubscriptionTier.Tier1:
			result = Module.p<string>(-1778702638);
			break;
		case SubscriptionTier.Tier2:
			result = Module.s<string>(1331657189);
			break;
		case SubscriptionTier.Tier3:
			result = Module.o<string>(506612771);
			break;
		}
		return result;
	}
}

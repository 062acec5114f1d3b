/// <summary>
/// Subscription tiers; Prime is the default value 0, then Tier1 through Tier3.
/// </summary>
public enum SubscriptionTier
{
	Prime,
	Tier1,
	Tier2,
	Tier3
}

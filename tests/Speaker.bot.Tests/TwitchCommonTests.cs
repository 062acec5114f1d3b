using Xunit;

public class TwitchCommonTests
{
    [Theory]
    [InlineData("Prime", SubscriptionTier.Prime)]
    [InlineData("1000", SubscriptionTier.Tier1)]
    [InlineData("2000", SubscriptionTier.Tier2)]
    [InlineData("3000", SubscriptionTier.Tier3)]
    [InlineData("bogus", SubscriptionTier.Tier1)]
    public void TierParsesEachPlanAndFallsBackToTierOne(string plan, SubscriptionTier expected)
    {
        Assert.Equal(expected, plan.ToTier());
    }

    [Fact]
    public void TierFormatsBackToItsPlanAndName()
    {
        Assert.Equal("2000", SubscriptionTier.Tier2.ToTierName());
        Assert.Equal("Twitch Prime", SubscriptionTier.Prime.ToTierKey());
        Assert.Equal("Level 3", SubscriptionTier.Tier3.ToTierKey());
    }
}

/*
 * Carries a goal's currency, donation total and target as JSON fields, filled from a
 * CampaignSnapshot the same way as the campaign summary but without the donation kind.
 */
using Newtonsoft.Json;

public class GoalCreated : TimestampedEntity
{
    private string _campaignCurrency;
    private int _donationTotal;
    private int _goalTarget;
    [JsonProperty("campaign_currency")]
    public string CampaignCurrency
    {
        get
        {
            return _campaignCurrency;
        }
        set
        {
            _campaignCurrency = value;
        }
    }
    [JsonProperty("donation_total")]
    public int DonationTotal
    {
        get
        {
            return _donationTotal;
        }
        set
        {
            _donationTotal = value;
        }
    }
    [JsonProperty("goal_target")]
    public int GoalTarget
    {
        get
        {
            return _goalTarget;
        }
        set
        {
            _goalTarget = value;
        }
    }

    public GoalCreated()
    {

    }
    /// <summary>
    /// The base constructor supplies Id from the snapshot and stamps Timestamp with the current
    /// local time, so the time reflects when this object was built.
    /// </summary>
    public GoalCreated(CampaignSnapshot b) : base(b)
    {
        CampaignCurrency = b.Currency;
        DonationTotal = b.DonationTotal;
        GoalTarget = b.GoalTarget;
    }
}

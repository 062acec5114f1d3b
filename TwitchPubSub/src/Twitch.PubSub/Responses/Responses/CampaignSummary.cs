/*
 * Holds a campaign's donation kind, currency, donation total and goal target as Newtonsoft.Json
 * fields, built either empty or by copying from a CampaignSnapshot.
 */
using Newtonsoft.Json;

public class CampaignSummary : TimestampedEntity
{
    private DonationKind _type;
    private string _campaignCurrency;
    private int _donationTotal;
    private int _goalTarget;
    /// <summary>
    /// Serialized under the JSON key "type" even though the property is named CampaignKind.
    /// </summary>
    [JsonProperty("type")]
    public DonationKind CampaignKind
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }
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

    /// <summary>
    /// Parameterless constructor lets Newtonsoft.Json create instances when deserializing.
    /// </summary>
    public CampaignSummary()
    {

    }
    /// <summary>
    /// The base call runs first, taking Id from the snapshot and Timestamp from the local clock,
    /// then the four campaign values are copied.
    /// </summary>
    public CampaignSummary(CampaignSnapshot b) : base(b)
    {
        CampaignKind = b.GoalType;
        CampaignCurrency = b.Currency;
        DonationTotal = b.DonationTotal;
        GoalTarget = b.GoalTarget;
    }
}

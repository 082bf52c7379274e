/*
 * Maps a donation-campaign JSON message to typed properties and works out its kind from the raw
 * "type" string, which is kept as it arrived.
 */
using Newtonsoft.Json;

public class DonationInfo : IMessage
{
    /// <summary>
    /// Computed on each read and left out of serialization; only an exact, case-sensitive
    /// "donation-progress" gives Donation, and anything else, null included, gives Unknown.
    /// </summary>
    [JsonIgnore]
    public DonationKind Kind
    {
        get
        {
            if (MatchesType(TypeName, "donation-progress"))
                return DonationKind.Donation;
            return DonationKind.Unknown;
        }
    }

    [JsonProperty("type")]
    public string TypeName { get; set; }

    [JsonProperty("campaign_id")]
    public string CampaignId { get; set; }

    [JsonProperty("campaign_currency")]
    public string CampaignCurrency { get; set; }

    [JsonProperty("donation_total")]
    public int DonationTotal { get; set; }

    [JsonProperty("goal_target")]
    public int GoalTarget { get; set; }

    internal static bool MatchesType(string value, string expected)
    {
        return value == expected;
    }
}

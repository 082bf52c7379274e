/// <summary>
/// Adds nothing to CampaignSnapshot; only its type distinguishes it.
/// </summary>
public class PartialCampaignSnapshot : CampaignSnapshot
{
    public PartialCampaignSnapshot()
    {
    }

    public PartialCampaignSnapshot(RewardUpdateMessage message, bool isTest)
        : base(message, isTest)
    {
    }
}

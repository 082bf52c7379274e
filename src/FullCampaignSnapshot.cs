/// <summary>
/// Adds nothing to CampaignSnapshot; only its type distinguishes it.
/// </summary>
public class FullCampaignSnapshot : CampaignSnapshot
{
    public FullCampaignSnapshot()
    {
    }

    public FullCampaignSnapshot(RewardUpdateMessage message, bool isTest)
        : base(message, isTest)
    {
    }
}

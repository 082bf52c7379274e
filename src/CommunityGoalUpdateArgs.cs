/// <summary>
/// Adds no members; both constructors just forward to CampaignSnapshot's matching constructors.
/// </summary>
public class CommunityGoalUpdateArgs : CampaignSnapshot
{
    public CommunityGoalUpdateArgs() { }
    public CommunityGoalUpdateArgs(RewardUpdateMessage message, bool isTest) : base(message, isTest) { }
}

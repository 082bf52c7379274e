/// <summary>
/// Subscription levels, with Prime first so it is the default zero value.
/// </summary>
public enum SubscriptionTier
{
    Prime,  // = 0
    Tier1,  // = 1
    Tier2,  // = 2
    Tier3,  // = 3
}

/*
 * Maps a tier code string back to SubscriptionTier, the reverse of GetTierCode.
 */
using System.Runtime.CompilerServices;

public static class TierParsing
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SubscriptionTier ParseTier(this string value)
    {
        // Lower-casing leaves the digit codes unchanged, and a null value throws here; any other
        // string, such as "prime", falls through to Prime.
        string text = value.ToLowerInvariant();
        if (!(text == "1000"))
        {
            if (!(text == "2000"))
            {
                if (text == "3000")
                {
                    return SubscriptionTier.Tier3;
                }
                return SubscriptionTier.Prime;
            }
            return SubscriptionTier.Tier2;
        }
        return SubscriptionTier.Tier1;
    }
}

/*
 * Extension methods turn a SubscriptionTier into either a numeric tier code string or a display
 * label, and Prime is the unmatched fallback in both switches.
 */
using System.Runtime.CompilerServices;

public static class TierNameExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetTierCode(this SubscriptionTier value)
    {
        // Prime has no case, so Prime and any undefined enum value return this initial empty code.
        string result = "";
        switch (value)
        {
            case SubscriptionTier.Tier1:
                // These codes are the strings TierParsing.ParseTier maps back to Tier1 through
                // Tier3.
                result = "1000";
                break;
            case SubscriptionTier.Tier2:
                result = "2000";
                break;
            case SubscriptionTier.Tier3:
                result = "3000";
                break;
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetTierLabel(this SubscriptionTier value)
    {
        // Unlike GetTierCode, unmatched values, Prime included, get this label rather than an
        // empty string.
        string result = "Twitch Prime";
        switch (value)
        {
            case SubscriptionTier.Tier1:
                result = "Tier 1";
                break;
            case SubscriptionTier.Tier2:
                result = "Tier 2";
                break;
            case SubscriptionTier.Tier3:
                result = "Tier 3";
                break;
        }
        return result;
    }
}

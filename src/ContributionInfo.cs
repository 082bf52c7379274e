/*
 * Carries one contribution record read by Newtonsoft.Json, pairing the channel, the community goal
 * and the user with three point counters.
 */
using Newtonsoft.Json;

/// <summary>
/// A user's contribution to a community goal.
/// </summary>
public class ContributionInfo
{
    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("goal")]
    public ChannelGoalProperties CommunityGoal { get; set; }

    [JsonProperty("user")]
    public Common.User User { get; set; }

    [JsonProperty("user_points_contributed")]
    public int UserPointsContributed { get; set; }

    [JsonProperty("user_points_contributed_this_stream")]
    public int UserPointsContributedThisStream { get; set; }

    /// <summary>
    /// The JSON key total_points_contributed is read into this property, whose name differs from
    /// the key.
    /// </summary>
    [JsonProperty("total_points_contributed")]
    public int UserPointsContributedTotal { get; set; }
}

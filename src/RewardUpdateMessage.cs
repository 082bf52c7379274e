/*
 * RewardUpdateMessage is a message with a "type" string and a "data" object. RewardUpdateData
 * gives one property to each kind of payload the data may carry, reusing CustomReward and
 * RedemptionReward. Any of these properties whose key is absent stays null, so consumers must
 * null-check each one before use.
 */
using Newtonsoft.Json;

public class RewardUpdateMessage : IMessage
{
    [JsonProperty("type")]
    public string TypeName { get; set; }

    [JsonProperty("data")]
    public RewardUpdateData Data { get; set; }
}

public class RewardUpdateData
{
    /// <summary>
    /// Unlike the other snake_case keys, this key is written in camelCase.
    /// </summary>
    [JsonProperty("timeStamp")]
    public System.DateTime Timestamp { get; set; }

    /// <summary>
    /// The updated, new and deleted reward properties share the CustomReward shape, so the same
    /// mapping reads all three.
    /// </summary>
    [JsonProperty("updated_reward")]
    public CustomReward UpdatedReward { get; set; }

    [JsonProperty("new_reward")]
    public CustomReward NewReward { get; set; }

    [JsonProperty("deleted_reward")]
    public CustomReward DeletedReward { get; set; }

    [JsonProperty("contribution")]
    public ContributionInfo Contribution { get; set; }

    [JsonProperty("community_goal")]
    public ChannelGoalProperties CommunityGoal { get; set; }

    [JsonProperty("redemption")]
    public RedemptionReward Redemption { get; set; }
}

public class ChannelGoalProperties
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("is_in_stock")]
    public bool IsInStock { get; set; }

    /// <summary>
    /// An int that stays 0 when goal_amount is missing. PointsContributed behaves the same way.
    /// </summary>
    [JsonProperty("goal_amount")]
    public int GoalAmount { get; set; }

    [JsonProperty("points_contributed")]
    public int PointsContributed { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("duration_days")]
    public int DurationDays { get; set; }

    /// <summary>
    /// StartedAt and EndsAt stay at DateTime.MinValue when their keys are absent.
    /// </summary>
    [JsonProperty("started_at")]
    public System.DateTime StartedAt { get; set; }

    [JsonProperty("ends_at")]
    public System.DateTime EndsAt { get; set; }
}

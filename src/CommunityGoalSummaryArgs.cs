/*
 * Holds a community goal's state as event data with no per-user fields, so it is a smaller
 * companion to CommunityGoalArgs. It uses the same JSON keys for the fields the two types share.
 * Its message constructor reads the goal from message.Data.CommunityGoal directly rather than
 * through a contribution, and it carries no start, end or days-left values.
 */
using Newtonsoft.Json;
using System;

public class CommunityGoalSummaryArgs : EventArgs
{
    private DateTime _timestamp;
    private string _channelId;
    private string _id;
    private string _title;
    private string _description;
    private bool _isInStock;
    private int _amount;
    private int _contributed;
    private int _duration;
    private bool _isTest;

    [JsonProperty("dateTime")]
    public DateTime Timestamp
    {
        get => _timestamp;
        set => _timestamp = value;
    }

    [JsonProperty("channelId")]
    public string ChannelId
    {
        get => _channelId;
        set => _channelId = value;
    }

    [JsonProperty("id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [JsonProperty("title")]
    public string Title
    {
        get => _title;
        set => _title = value;
    }

    [JsonProperty("description")]
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    [JsonProperty("inStock")]
    public bool IsInStock
    {
        get => _isInStock;
        set => _isInStock = value;
    }

    [JsonProperty("amount")]
    public int Amount
    {
        get => _amount;
        set => _amount = value;
    }

    [JsonProperty("contributed")]
    public int Contributed
    {
        get => _contributed;
        set => _contributed = value;
    }

    [JsonProperty("duration")]
    public int Duration
    {
        get => _duration;
        set => _duration = value;
    }

    [JsonProperty("isTest")]
    public bool IsTest
    {
        get => _isTest;
        set => _isTest = value;
    }

    /// <summary>
    /// Used by Json.NET to create an instance before setting the properties by their JSON keys.
    /// </summary>
    public CommunityGoalSummaryArgs() { }

    /// <summary>
    /// Expects message.Data.CommunityGoal to be non-null and throws NullReferenceException
    /// otherwise. The channel id is taken from the goal object itself, while CommunityGoalArgs
    /// takes it from the contribution.
    /// </summary>
    public CommunityGoalSummaryArgs(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data.Timestamp;
        ChannelId = message.Data.CommunityGoal.ChannelId;
        Id = message.Data.CommunityGoal.Id;
        Title = message.Data.CommunityGoal.Title;
        Description = message.Data.CommunityGoal.Description;
        IsInStock = message.Data.CommunityGoal.IsInStock;
        Amount = message.Data.CommunityGoal.GoalAmount;
        Contributed = message.Data.CommunityGoal.PointsContributed;
        Duration = message.Data.CommunityGoal.DurationDays;
        IsTest = isTest;
    }
}

/*
 * Holds one viewer's contribution to a community goal as event data, together with the goal's
 * totals and that viewer's running point counts. The message constructor copies fields out of a
 * RewardUpdateMessage's contribution, goal and user objects into flat properties. It also works
 * out the whole days left until the goal ends. The JsonProperty names set the keys used when an
 * instance is serialized or read back from JSON.
 */
using Newtonsoft.Json;
using System;

public class CommunityGoalArgs : EventArgs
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
    private DateTime _startedAt;
    private DateTime _endsAt;
    private int _daysLeft;
    private string _userId;
    private string _userName;
    private string _displayName;
    private int _userContributed;
    private int _userStreamContributed;
    private int _userTotalContributed;
    private bool _isTest;

    /// <summary>
    /// The wire key differs from the property name here ("dateTime" for Timestamp), and likewise
    /// "inStock" for IsInStock. Renaming a property keeps the key, but editing an attribute string
    /// changes the JSON shape.
    /// </summary>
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

    [JsonProperty("startedAt")]
    public DateTime StartedAt
    {
        get => _startedAt;
        set => _startedAt = value;
    }

    [JsonProperty("endsAt")]
    public DateTime EndsAt
    {
        get => _endsAt;
        set => _endsAt = value;
    }

    /// <summary>
    /// On objects built from a message, this is a snapshot taken at construction and is never
    /// refreshed as time passes.
    /// </summary>
    [JsonProperty("daysLeft")]
    public int DaysLeft
    {
        get => _daysLeft;
        set => _daysLeft = value;
    }

    [JsonProperty("userId")]
    public string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    [JsonProperty("userName")]
    public string UserName
    {
        get => _userName;
        set => _userName = value;
    }

    [JsonProperty("displayName")]
    public string DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    [JsonProperty("userContributed")]
    public int UserContributed
    {
        get => _userContributed;
        set => _userContributed = value;
    }

    [JsonProperty("userStreamContributed")]
    public int UserStreamContributed
    {
        get => _userStreamContributed;
        set => _userStreamContributed = value;
    }

    [JsonProperty("userTotalContributed")]
    public int UserTotalContributed
    {
        get => _userTotalContributed;
        set => _userTotalContributed = value;
    }

    [JsonProperty("isTest")]
    public bool IsTest
    {
        get => _isTest;
        set => _isTest = value;
    }

    /// <summary>
    /// Json.NET can use this constructor to create an instance and then fill each property through
    /// its setter.
    /// </summary>
    public CommunityGoalArgs() { }

    /// <summary>
    /// Reads message.Data.Contribution and its CommunityGoal and User objects without null checks,
    /// so a message lacking any of them throws NullReferenceException here.
    /// </summary>
    public CommunityGoalArgs(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data.Timestamp;
        ChannelId = message.Data.Contribution.ChannelId;
        Id = message.Data.Contribution.CommunityGoal.Id;
        Title = message.Data.Contribution.CommunityGoal.Title;
        Description = message.Data.Contribution.CommunityGoal.Description;
        IsInStock = message.Data.Contribution.CommunityGoal.IsInStock;
        Amount = message.Data.Contribution.CommunityGoal.GoalAmount;
        Contributed = message.Data.Contribution.CommunityGoal.PointsContributed;
        Duration = message.Data.Contribution.CommunityGoal.DurationDays;
        StartedAt = message.Data.Contribution.CommunityGoal.StartedAt;
        EndsAt = message.Data.Contribution.CommunityGoal.EndsAt;
        // EndsAt is compared against the local clock at construction time, so an already ended
        // goal gives a negative span.
        var timeLeft = EndsAt - DateTime.Now;
        // For example, 2.5 days rounds to 2 and 3.5 rounds to 4, and a goal that ended 1.2 days
        // ago gives -1.
        DaysLeft = (int)RoundToWholeNumber(timeLeft.TotalDays);
        UserId = message.Data.Contribution.User.Id;
        UserName = message.Data.Contribution.User.Login;
        DisplayName = message.Data.Contribution.User.DisplayName;
        UserContributed = message.Data.Contribution.UserPointsContributed;
        UserStreamContributed = message.Data.Contribution.UserPointsContributedThisStream;
        UserTotalContributed = message.Data.Contribution.UserPointsContributedTotal;
        // The test flag comes from the caller, not from the message.
        IsTest = isTest;
    }

    /// <summary>
    /// Math.Round with no mode rounds midpoints to the nearest even integer, which is why 2.5
    /// becomes 2 rather than 3.
    /// </summary>
    internal static double RoundToWholeNumber(double value) => Math.Round(value);
}

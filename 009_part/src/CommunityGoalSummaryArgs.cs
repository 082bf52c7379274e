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

    public CommunityGoalSummaryArgs() { }

    public CommunityGoalSummaryArgs(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data._hrQccuwcZD7YYlj7FcrKHBeB9dM;
        ChannelId = message.Data.CommunityGoal._rFyBUetAYFUALLpZY4gvK2cLtUnA;
        Id = message.Data.CommunityGoal._JS4a1IhbTmUA4U4eYhL450xfzz9;
        Title = message.Data.CommunityGoal._4ekw4jkCoWlBj1FYFpVHpPJVgTI;
        Description = message.Data.CommunityGoal._01971a8ebYR6OsIS49Ozl3t3oHf;
        IsInStock = message.Data.CommunityGoal._naqcvya4CPpOsCr2y1yORiANEOd;
        Amount = message.Data.CommunityGoal._WJ09SFXrdPGH25Aa4oWPWBhrqtW;
        Contributed = message.Data.CommunityGoal._QQGyFed5iXs7rUCvHlxY4pFOCaj;
        Duration = message.Data.CommunityGoal._4IUcNukBp2yujowF3hAHyXgj0df;
        IsTest = isTest;
    }
}

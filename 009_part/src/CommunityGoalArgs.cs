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

    public CommunityGoalArgs() { }

    public CommunityGoalArgs(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data._hrQccuwcZD7YYlj7FcrKHBeB9dM;
        ChannelId = message.Data._ztvC3AiDATICdViFmil26urUhTo._4kxcwFQ557Gix17Y7QNotMFEjWC;
        Id = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._4q6zvRih1cF8fRu7xnYj9R0LnTA;
        Title = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._HmxcYSDF6Fu3ZvgEVNU2TjIjO90;
        Description = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._uENqdgJLLIrIluO3ueWcjMPAlNs;
        IsInStock = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._gUydko6az0fVVhd45r5QH0nZKTg;
        Amount = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._B5xhEoQCh1ccym6DN0Ny6sayWsMA;
        Contributed = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._Lwcht7zgoZXfe7Q2HxAoXMjhIMH;
        Duration = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._dvt0HandvG698QaN4ZR77o4KlHk;
        StartedAt = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._cgPoW0LwcABiVRXCVBBQt6VYgct;
        EndsAt = message.Data._ztvC3AiDATICdViFmil26urUhTo._pBgcD94rhxWNjnwdpPjjqWHjWtX._E5jIR9Tq73UdDifWVbn0cEJqhG;
        var timeLeft = EndsAt - DateTime.Now;
        DaysLeft = (int)RoundToWholeNumber(timeLeft.TotalDays);
        UserId = message.Data._ztvC3AiDATICdViFmil26urUhTo._yn4tSTFbhK3lsIqjVjJBGSjFaAnA._uYZzhzA0jA1n2R10NgdBR9fcMUq;
        UserName = message.Data._ztvC3AiDATICdViFmil26urUhTo._yn4tSTFbhK3lsIqjVjJBGSjFaAnA._NcHfoHrrtfqCbN0yaCkBZPJMCl1;
        DisplayName = message.Data._ztvC3AiDATICdViFmil26urUhTo._yn4tSTFbhK3lsIqjVjJBGSjFaAnA._bdLyyYPods3WbWveu8I7xlu7dlr;
        UserContributed = message.Data._ztvC3AiDATICdViFmil26urUhTo._iHG8KpNiFq18epTbv1B7mdOkhyb;
        UserStreamContributed = message.Data._ztvC3AiDATICdViFmil26urUhTo._CTLJDUrA6ElmCMwuq0pS6bAPJnI;
        UserTotalContributed = message.Data._ztvC3AiDATICdViFmil26urUhTo._0mmKDV96MA2cNeQzURvG0G9uXHc;
        IsTest = isTest;
    }

    internal static double RoundToWholeNumber(double value) => Math.Round(value);
}

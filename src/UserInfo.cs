/*
 * Records one user's contribution to a community goal, combining the goal fields it inherits from
 * CommunityGoalSummaryArgs with the contributing user's id, login and display name under the JSON
 * keys userId, userName and displayName.
 */
using Newtonsoft.Json;

public class UserInfo : CommunityGoalSummaryArgs
{
    private string _userId;

    private string _userName;

    private string _displayName;

    [JsonProperty("userId")]
    public string UserId
    {
        get
        {
            return _userId;
        }
        set
        {
            _userId = value;
        }
    }

    [JsonProperty("userName")]
    public string UserName
    {
        get
        {
            return _userName;
        }
        set
        {
            _userName = value;
        }
    }

    [JsonProperty("displayName")]
    public string DisplayName
    {
        get
        {
            return _displayName;
        }
        set
        {
            _displayName = value;
        }
    }

    public UserInfo()
    {
    }

    /// <summary>
    /// Everything is read under message.Data.Contribution, so Contribution, its CommunityGoal and
    /// its User must all be non-null, or a NullReferenceException results.
    /// </summary>
    public UserInfo(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data.Timestamp;
        // The channel is taken from the contribution itself, not from its nested goal.
        ChannelId = message.Data.Contribution.ChannelId;
        Id = message.Data.Contribution.CommunityGoal.Id;
        Title = message.Data.Contribution.CommunityGoal.Title;
        Description = message.Data.Contribution.CommunityGoal.Description;
        IsInStock = message.Data.Contribution.CommunityGoal.IsInStock;
        Amount = message.Data.Contribution.CommunityGoal.GoalAmount;
        Contributed = message.Data.Contribution.CommunityGoal.PointsContributed;
        Duration = message.Data.Contribution.CommunityGoal.DurationDays;
        UserId = message.Data.Contribution.User.Id;
        // The user's Login becomes UserName.
        UserName = message.Data.Contribution.User.Login;
        DisplayName = message.Data.Contribution.User.DisplayName;
        IsTest = isTest;
    }
}

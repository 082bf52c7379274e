/*
 * Flattens one community goal's state from a RewardUpdateMessage into a record that serializes to
 * JSON and can also be passed as event arguments. The message constructor copies the timestamp
 * from message.Data and every goal field from message.Data.CommunityGoal, while the test flag
 * comes from the caller. The parameterless constructor leaves everything at its defaults so a JSON
 * deserializer can fill the properties through their setters.
 */
using System;
using Newtonsoft.Json;

public class CampaignSnapshot : EventArgs
{
    private DateTime _timestamp;

    private string _channelId;

    private string _id;

    private string _title;

    private string _description;

    private bool _inStock;

    private int _amount;

    private int _contributed;

    private int _duration;

    private bool _isTest;

    /// <summary>
    /// Each JsonProperty string sets the JSON key, so renaming a C# property keeps serialized data
    /// compatible but changing an attribute string does not.
    /// </summary>
    [JsonProperty("dateTime")]
    public DateTime Timestamp
    {
        get
        {
            return _timestamp;
        }
        set
        {
            _timestamp = value;
        }
    }

    [JsonProperty("channelId")]
    public string ChannelId
    {
        get
        {
            return _channelId;
        }
        set
        {
            _channelId = value;
        }
    }

    [JsonProperty("id")]
    public string Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    [JsonProperty("title")]
    public string Title
    {
        get
        {
            return _title;
        }
        set
        {
            _title = value;
        }
    }

    [JsonProperty("description")]
    public string Description
    {
        get
        {
            return _description;
        }
        set
        {
            _description = value;
        }
    }

    [JsonProperty("inStock")]
    public bool InStock
    {
        get
        {
            return _inStock;
        }
        set
        {
            _inStock = value;
        }
    }

    [JsonProperty("amount")]
    public int Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value;
        }
    }

    [JsonProperty("contributed")]
    public int Contributed
    {
        get
        {
            return _contributed;
        }
        set
        {
            _contributed = value;
        }
    }

    [JsonProperty("duration")]
    public int Duration
    {
        get
        {
            return _duration;
        }
        set
        {
            _duration = value;
        }
    }

    [JsonProperty("isTest")]
    public bool IsTest
    {
        get
        {
            return _isTest;
        }
        set
        {
            _isTest = value;
        }
    }

    /// <summary>
    /// Every field stays at its default (null strings, zero counts, false flags) until a
    /// deserializer or caller sets it.
    /// </summary>
    public CampaignSnapshot()
    {
    }

    /// <summary>
    /// Nothing on the path message.Data.CommunityGoal is checked, so a null at any step throws
    /// NullReferenceException.
    /// </summary>
    public CampaignSnapshot(RewardUpdateMessage message, bool isTest)
    {
        Timestamp = message.Data.Timestamp;
        ChannelId = message.Data.CommunityGoal.ChannelId;
        Id = message.Data.CommunityGoal.Id;
        Title = message.Data.CommunityGoal.Title;
        Description = message.Data.CommunityGoal.Description;
        // The source's IsInStock becomes InStock here and is serialized as inStock.
        InStock = message.Data.CommunityGoal.IsInStock;
        // GoalAmount and PointsContributed are copied unchanged, with no clamping or comparison
        // between them.
        Amount = message.Data.CommunityGoal.GoalAmount;
        Contributed = message.Data.CommunityGoal.PointsContributed;
        // The DurationDays value is copied without conversion.
        Duration = message.Data.CommunityGoal.DurationDays;
        // The test flag is never read from the message; the caller supplies it.
        IsTest = isTest;
    }
}

/*
 * Carries a chat user's id, login name, display name and test flag as JSON-serializable event
 * arguments, filled either field by field from a ChatUserSource or by a deserializer through the
 * parameterless constructor.
 */
using System;
using Newtonsoft.Json;

public class ChatUser : EventArgs
{
    private string _userId;

    private string _userName;

    private string _displayName;

    private bool _isTest;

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

    public ChatUser()
    {
    }

    /// <summary>
    /// Unlike the campaign snapshots, the test flag comes from the source itself; a null source
    /// throws NullReferenceException on the first read.
    /// </summary>
    public ChatUser(ChatUserSource source)
    {
        UserId = source.UserId;
        UserName = source.UserName;
        DisplayName = source.DisplayName;
        IsTest = source.IsTest;
    }
}

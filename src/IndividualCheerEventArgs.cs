using System;
using Newtonsoft.Json;

/// <summary>
/// Indicates when a user cheers in a channel.
/// </summary>
public class IndividualCheerEventArgs : EventArgs
{
    /// <summary>
    /// Time of the cheer.
    /// </summary>
    [JsonProperty("dataTime")]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// The ID of the user that sent the message.
    /// </summary>
    [JsonProperty("userId")]
    public string UserId { get; set; }

    /// <summary>
    /// The username of the user that sent the message.
    /// </summary>
    [JsonProperty("userName")]
    public string Username { get; set; }

    /// <summary>
    /// Is the user identified as anonymous.
    /// </summary>
    [JsonProperty("anonymous")]
    public bool Anonymous { get; set; }

    /// <summary>
    /// The ID of the channel this was sent to.
    /// </summary>
    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    /// <summary>
    /// The name of the channel this was sent to.
    /// </summary>
    [JsonProperty("channelName")]
    public string ChannelName { get; set; }

    /// <summary>
    /// The context the user cheered in.
    /// </summary>
    [JsonProperty("context")]
    public string Context { get; set; }

    /// <summary>
    /// The sum total of the users cheer.
    /// </summary>
    [JsonProperty("bits")]
    public int BitCount { get; set; }

    /// <summary>
    /// Total amount of Bits given to the channel from this user.
    /// </summary>
    [JsonProperty("totalBits")]
    public int TotalBitCount { get; set; }

    /// <summary>
    /// The chat message sent with the cheer.
    /// </summary>
    [JsonProperty("message")]
    public string Message { get; set; }

    public IndividualCheerEventArgs()
    {
    }

    public IndividualCheerEventArgs(
        BitsEnvelope envelope)
    {
        var cheer = envelope.Data;
        Timestamp = cheer.Time;
        UserId = cheer.UserId;
        Username = cheer.UserName;
        Anonymous = cheer.IsAnonymous;
        ChannelId = cheer.ChannelID;
        ChannelName = cheer.ChannelName;
        Context = cheer.Context;
        BitCount = cheer.BitsUsed;
        TotalBitCount = cheer.TotalBitsUsed;
        Message = cheer.ChatMessage;
    }
}

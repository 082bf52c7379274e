using System;
using Newtonsoft.Json;

/// <summary>
/// Indicates when a channel's status or game is updated.
/// </summary>
public class ChannelStatusEventArgs : EventArgs
{
    /// <summary>
    /// The ID of the channel the event happened.
    /// </summary>
    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    /// <summary>
    /// The name of the channel the event happened.
    /// </summary>
    [JsonProperty("channel")]
    public string Channel { get; set; }

    /// <summary>
    /// Status of the channel.
    /// </summary>
    [JsonProperty("status")]
    public string StreamStatus { get; set; }

    /// <summary>
    /// The old status of the channel.
    /// </summary>
    [JsonProperty("oldStatus")]
    public string PreviousStatus { get; set; }

    /// <summary>
    /// The old game being played on the channel.
    /// </summary>
    [JsonProperty("oldGame")]
    public GameInfo PreviousGame { get; set; }

    /// <summary>
    /// The game being played on the channel.
    /// </summary>
    [JsonProperty("game")]
    public GameInfo CurrentGame { get; set; }

    public ChannelStatusEventArgs()
    {
    }

    public ChannelStatusEventArgs(ChannelUpdate update)
    {
        ChannelId = update.ChannelId;
        Channel = update.Channel;
        StreamStatus = update.Status;
        PreviousStatus = update.OldStatus;
        PreviousGame = new GameInfo
        {
            GameId = update.OldGameId,
            GameName = update.OldGame
        };
        CurrentGame = new GameInfo
        {
            GameId = update.GameId,
            GameName = update.Game
        };
    }
}

/*
 * Carries a channel change read from JSON, pairing the current status, game and game id with their
 * old values.
 */
using Newtonsoft.Json;

public class ChannelUpdate : IMessage
{
    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("type")]
    public string EventType { get; set; }

    [JsonProperty("channel")]
    public string Channel { get; set; }

    [JsonProperty("old_status")]
    public string OldStatus { get; set; }

    /// <summary>
    /// Status is a public field, not a property, and Json.NET still maps it through the attribute.
    /// </summary>
    [JsonProperty("status")]
    public string Status;

    [JsonProperty("game")]
    public string Game { get; set; }

    [JsonProperty("old_game")]
    public string OldGame { get; set; }

    [JsonProperty("game_id")]
    public string GameId { get; set; }

    [JsonProperty("old_game_id")]
    public string OldGameId { get; set; }
}

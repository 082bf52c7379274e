/*
 * Describes one user event in a channel, read from snake_case JSON keys, with Bits counts and an
 * anonymity flag beside the chat text.
 */
using System;
using Newtonsoft.Json;

public class EventMessage
{
    [JsonProperty("user_name")]
    public string UserName { get; set; }

    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelID { get; set; }

    [JsonProperty("channel_name")]
    public string ChannelName { get; set; }

    /// <summary>
    /// Json.NET parses the time string into a DateTime; a missing key leaves DateTime.MinValue.
    /// </summary>
    [JsonProperty("time")]
    public DateTime Time { get; set; }

    [JsonProperty("chat_message")]
    public string ChatMessage { get; set; }

    [JsonProperty("bits_used")]
    public int BitsUsed { get; set; }

    [JsonProperty("total_bits_used")]
    public int TotalBitsUsed { get; set; }

    [JsonProperty("is_anonymous")]
    public bool IsAnonymous { get; set; }

    [JsonProperty("context")]
    public string Context { get; set; }
}

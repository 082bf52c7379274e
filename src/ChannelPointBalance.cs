using Newtonsoft.Json;

/// <summary>
/// Maps the "channel_points" field; it stays 0 when the JSON omits it.
/// </summary>
public class ChannelPointBalance
{
    /// <summary>
    /// The amount of channel points.
    /// </summary>
    [JsonProperty("channel_points")]
    public int ChannelPoints { get; set; }
}

/*
 * Holds one user's channel points totals, filled from snake_case JSON keys through Newtonsoft.Json
 * property attributes.
 */
using Newtonsoft.Json;

public class ChannelPointsUserInfo
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("user_login")]
    public string UserLogin { get; set; }

    [JsonProperty("user_name")]
    public string UserName { get; set; }

    /// <summary>
    /// Points used and won are separate counts; nothing here derives a net value.
    /// </summary>
    [JsonProperty("channel_points_used")]
    public int ChannelPointsUsed { get; set; }

    [JsonProperty("channel_points_won")]
    public int ChannelPointsWon { get; set; }
}

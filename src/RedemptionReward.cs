/*
 * Json.NET maps the snake_case keys of a reward redemption onto these properties through their
 * JsonProperty attributes. A RedemptionReward holds the CustomReward that was redeemed, and a
 * CustomReward may hold a Cooldown. The JSON key decides the match, not the property name: "type"
 * fills Kind, "cost" fills BitRewardPrice and "is_user_input_required" fills IncludeUserInput. A
 * key missing from the JSON leaves the property at its default, such as null, 0 or false.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// A redemption of a custom reward, and the reward itself.
/// </summary>
public class RedemptionReward
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("user")]
    public Common.User User { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    /// <summary>
    /// Json.NET parses the date text into a DateTime. A missing key leaves it at DateTime.MinValue.
    /// </summary>
    [JsonProperty("redeemed_at")]
    public DateTime RedeemedAt { get; set; }

    [JsonProperty("reward")]
    public CustomReward Reward { get; set; }

    /// <summary>
    /// The text the user typed. It is only meaningful when the reward's is_user_input_required flag
    /// is true.
    /// </summary>
    [JsonProperty("user_input")]
    public string UserInput { get; set; }
}

public class CustomReward
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("type")]
    public string Kind { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("prompt")]
    public string Prompt { get; set; }

    /// <summary>
    /// The value comes from the JSON "cost" key, whatever the property is called.
    /// </summary>
    [JsonProperty("cost")]
    public int BitRewardPrice { get; set; }

    [JsonProperty("is_user_input_required")]
    public bool IncludeUserInput { get; set; }

    [JsonProperty("background_color")]
    public string BackgroundColor { get; set; }

    [JsonProperty("is_enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("is_paused")]
    public bool Paused { get; set; }

    [JsonProperty("is_sub_only")]
    public bool SubscriptionRequired { get; set; }

    /// <summary>
    /// Null when the reward has no cooldown.
    /// </summary>
    [JsonProperty("global_cooldown")]
    public Cooldown GlobalCooldownRequired { get; set; }

    public class Cooldown
    {
        /// <summary>
        /// The seconds sit one level down, inside the global_cooldown object. For example,
        /// {"global_cooldown":{"global_cooldown_seconds":30}} gives Duration 30.
        /// </summary>
        [JsonProperty("global_cooldown_seconds")]
        public int Duration { get; set; }
    }
}

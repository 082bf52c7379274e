/*
 * Maps a moderation JSON message: the raw "type" string is turned into an event kind, and the
 * "data" object is bound to ModerationData, which carries the channel, target user, acting user,
 * action and its arguments.
 */
using Newtonsoft.Json;

public class ModerationMessage : IMessage
{
    /// <summary>
    /// Computed again on each read and left out of serialization; the four names are tested in
    /// order by exact, case-sensitive match, so null or any other string gives Unknown.
    /// </summary>
    [JsonIgnore]
    public ModerationEventKind Kind
    {
        get
        {
            if (MatchesAction(TypeName, "moderation_action"))
                return ModerationEventKind.ModerationAction;
            if (MatchesAction(TypeName, "chat_channel_moderation"))
                return ModerationEventKind.ChatChannelModeration;
            if (MatchesAction(TypeName, "vip_added"))
                return ModerationEventKind.VipAdded;
            if (MatchesAction(TypeName, "moderator_added"))
                return ModerationEventKind.ModeratorAdded;
            return ModerationEventKind.Unknown;
        }
    }

    [JsonProperty("type")]
    public string TypeName { get; set; }

    [JsonProperty("data")]
    public ModerationData ModerationActionProperties { get; set; }

    internal static bool MatchesAction(string value, string expected)
    {
        return value == expected;
    }
}

public class ModerationData
{
    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("target_user_id")]
    public string TargetUserId { get; set; }

    [JsonProperty("target_user_login")]
    public string TargetUserLogin { get; set; }

    /// <summary>
    /// Nullable, so a JSON null created_at is accepted and an absent one stays null.
    /// </summary>
    [JsonProperty("created_at")]
    public System.DateTime? CreatedAt { get; set; }

    [JsonProperty("created_by_user_id")]
    public string CreatedByUserId { get; set; }

    [JsonProperty("created_by")]
    public string CreatedBy { get; set; }

    [JsonProperty("moderation_action")]
    public string ModerationAction { get; set; }

    [JsonProperty("args")]
    public System.Collections.Generic.List<string> Arguments { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}

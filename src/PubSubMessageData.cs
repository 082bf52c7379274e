using System;
using Newtonsoft.Json;

/// <summary>
/// The classes a PubSub message's text is read into, one per topic (see ChannelMessage), with the
/// members that the client reads. A kind is the enum member whose name matches the "type" text,
/// case aside; any other text gives Unknown.
/// </summary>
public class TypedMessageData : IMessage
{
    [JsonProperty("type")]
    public string MessageType { get; set; }
}

public class ReplyMessageData : IMessage
{
    [JsonProperty("type")]
    public string KindName { get; set; }

    [JsonIgnore]
    public CreateOrUpdateKind Kind =>
        Enum.TryParse(KindName, true, out CreateOrUpdateKind kind) ? kind : CreateOrUpdateKind.Unknown;
}

public class DeleteMessageData : IMessage
{
    [JsonProperty("type")]
    public string ActionName { get; set; }

    [JsonProperty("data")]
    public Prediction Prediction { get; set; }

    [JsonIgnore]
    public ActionKind Action =>
        Enum.TryParse(ActionName, true, out ActionKind kind) ? kind : ActionKind.Unknown;
}

public class LocationMessageData : IMessage
{
    [JsonProperty("length")]
    public int EventLength { get; set; }

    [JsonProperty("scheduled")]
    public bool Scheduled { get; set; }
}

public class ContactMessageData : IMessage
{
}

public class FileMessageData : IMessage
{
}

public class ReactionMessageData : IMessage
{
}

public class ChatUserSource : IMessage
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("user_name")]
    public string UserName { get; set; }

    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    [JsonProperty("is_test")]
    public bool IsTest { get; set; }
}

/// <summary>
/// A level state: its type and the context it carries (the user, the level and its progress, the
/// listener).
/// </summary>
public class ContextState : IMessage
{
    [JsonProperty("type")]
    public string StateType { get; set; }

    [JsonProperty("data")]
    public StateContext Context { get; set; }

    public class StateContext
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("user_login")]
        public string UserLogin { get; set; }

        [JsonProperty("user_display_name")]
        public string UserDisplayName { get; set; }

        [JsonProperty("level")]
        public LevelState Level { get; set; }

        [JsonProperty("listener")]
        public Common.User Listener { get; set; }
    }

    public class LevelState
    {
        [JsonProperty("value")]
        public int Value { get; set; }

        [JsonProperty("goal")]
        public int Goal { get; set; }

        [JsonProperty("remaining")]
        public int Remaining { get; set; }

        [JsonProperty("progress")]
        public ProgressState Progress { get; set; }
    }

    public class ProgressState
    {
        [JsonProperty("value")]
        public int Value { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}

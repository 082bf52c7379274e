/*
 * Turns one message frame's JSON into a topic, a channel id and a typed payload. The constructor
 * reads the "topic" and "message" fields, splits the topic at dots, parses the message text as its
 * own JSON object, and picks the payload class by comparing a lower-cased copy of the topic
 * against each branch's value in turn. The static helpers wrap these single steps. When no branch
 * matches, MessageData stays null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class ChannelMessage
{
    private string topic;
    private string channelId;
    private IMessage messageData;

    [JsonProperty("topic")]
    public string Topic
    {
        get { return topic; }
        set { topic = value; }
    }

    [JsonProperty("channelId")]
    public string ChannelId
    {
        get { return channelId; }
        set { channelId = value; }
    }

    [JsonProperty("messageData")]
    public IMessage MessageData
    {
        get { return messageData; }
        set { messageData = value; }
    }

    /// <summary>
    /// Reads a MESSAGE frame's data: the topic's first dot part is the topic, the rest the channel,
    /// and the "message" text is read into the class that ProcessEvent expects for that topic.
    /// </summary>
    public ChannelMessage(JToken data)
    {
        // A missing "topic" makes SelectJsonToken return null, and ToText then throws. For "a.b.c"
        // the parts are ["a","b","c"], so ChannelId is "b.c". With no dot, Join takes zero parts
        // and ChannelId is empty.
        var parts = SplitParts(ToText(SelectJsonToken(data, "topic")), new[] { '.' });
        Topic = parts[0];
        ChannelId = string.Join(".", parts, 1, parts.Length - 1);
        // The "message" value holds JSON as text, so it is parsed a second time. Parsing throws if
        // that text is not a JSON object.
        var message = ParseObject(ToText(SelectJsonToken(data, "message")));
        // This local hides the field of the same name. Topic itself keeps its original case.
        var topic = ToLowerText(Topic);
        // The first match wins, and later branches are not tried.
        if (IsEqual(topic, Module.r<string>(1233495885)))
            MessageData = message.ToObject<TypedMessageData>();
        else if (IsEqual(topic, Module.p<string>(-600136902)))
            MessageData = message.ToObject<ModerationMessage>();
        else if (IsEqual(topic, Module.s<string>(1827555222)))
            MessageData = message.ToObject<ReplyMessageData>();
        else if (IsEqual(topic, Module.p<string>(1571168497)))
            MessageData = message.ToObject<DonationInfo>();
        else if (IsEqual(topic, Module.o<string>(24325688)))
            MessageData = message.ToObject<FileMessageData>();
        else if (IsEqual(topic, Module.r<string>(472944609)))
            MessageData = message.ToObject<RewardUpdateMessage>();
        else if (IsEqual(topic, Module.o<string>(1222840268)))
            MessageData = message.ToObject<ContextState>();
        else if (IsEqual(topic, Module.s<string>(1309366449)))
            // A message with a length is the countdown's; any other is a contact.
            MessageData = message.ContainsKey("length") ? message.ToObject<LocationMessageData>() : message.ToObject<ContactMessageData>();
        else if (IsEqual(topic, Module.p<string>(-1695994825)))
            MessageData = message.ToObject<PubSubMessage>();
        else if (IsEqual(topic, Module.p<string>(1986372176)))
            MessageData = message.ToObject<ChannelState>();
        else if (IsEqual(topic, Module.o<string>(-1873612448)))
            MessageData = message.ToObject<ChatUserSource>();
        else if (IsEqual(topic, Module.o<string>(-724890950)))
            MessageData = message.ToObject<DeleteMessageData>();
        else if (IsEqual(topic, Module.o<string>(2046746529)))
            MessageData = message.ToObject<ChannelUpdate>();
        else if (IsEqual(topic, Module.o<string>(148808393)))
            MessageData = message.ToObject<ReactionMessageData>();
        else if (IsEqual(topic, Module.s<string>(1407108609)))
            MessageData = message.ToObject<BitsEnvelope>();
    }

    internal static JToken SelectJsonToken(JToken token, string path)
    {
        // SelectToken returns null when the path is absent.
        return token.SelectToken(path);
    }

    internal static string ToText(object value)
    {
        // A null value throws here.
        return value.ToString();
    }

    internal static string[] SplitParts(string text, char[] separators)
    {
        // Empty entries are kept, so "a..b" yields ["a","","b"].
        return text.Split(separators);
    }

    internal static string ToLowerText(string text)
    {
        // Invariant casing keeps the result the same under any current culture.
        return text.ToLowerInvariant();
    }

    internal static bool IsEqual(string left, string right)
    {
        // The == operator compares ordinally and case-sensitively, which is why the topic is
        // lowered first.
        return left == right;
    }

    internal static JObject ParseObject(string json)
    {
        return JObject.Parse(json);
    }
}

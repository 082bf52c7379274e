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

    internal static JToken SelectJsonToken(JToken token, string path)
    {
        return token.SelectToken(path);
    }

    internal static string ToText(object value)
    {
        return value.ToString();
    }

    internal static string[] SplitParts(string text, char[] separators)
    {
        return text.Split(separators);
    }

    internal static string ToLowerText(string text)
    {
        return text.ToLowerInvariant();
    }

    internal static bool IsEqual(string left, string right)
    {
        return left == right;
    }

    internal static JObject ParseObject(string json)
    {
        return JObject.Parse(json);
    }
}

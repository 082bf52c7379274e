using Newtonsoft.Json;

public class PubSubMessage : IMessage
{
    [JsonProperty("type")]
    public string MessageType { get; set; }

    [JsonProperty("data")]
    public AdConfig Payload { get; set; }
}

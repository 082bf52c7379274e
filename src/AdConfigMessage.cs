/*
 * JSON message mapping its type string and AdConfig data onto IMessage.
 */
using Newtonsoft.Json;

public class AdConfigMessage : IMessage
{
    [JsonProperty("type")]
    public string MessageType { get; set; }

    [JsonProperty("data")]
    public AdConfig Payload { get; set; }
}

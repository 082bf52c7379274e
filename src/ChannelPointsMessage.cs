/*
 * Models a JSON message whose "data" object holds a timestamp and a redemption, mapped by
 * Newtonsoft.Json property names.
 */
using Newtonsoft.Json;

public class PubSubMessage : IMessage
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("data")]
    public RedemptionEnvelope Data { get; set; }
}

public class RedemptionEnvelope
{
    [JsonProperty("timestamp")]
    public System.DateTime Timestamp { get; set; }

    [JsonProperty("redemption")]
    public RedemptionReward Redemption { get; set; }
}

/*
 * Wraps a JSON payload whose event sits under the "data" key.
 */
using Newtonsoft.Json;

public class BitsEnvelope : IMessage
{
    [JsonProperty("data")]
    public EventMessage Data { get; set; }
}

using System;
using Newtonsoft.Json;

public class PredictionEventData
{
    /// <summary>
    /// Timestamp of when the event occurred.
    /// </summary>
    [JsonProperty("timeStamp")]
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// The prediction itself; null when the JSON has no "event" field.
    /// </summary>
    [JsonProperty("event")]
    public Prediction Payload { get; set; }
}

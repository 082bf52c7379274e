using Newtonsoft.Json;

public class PredictionActor
{
    /// <summary>
    /// The type of the actor.
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }
    
    /// <summary>
    /// Kept as text, not parsed; null when the field is absent.
    /// </summary>
    [JsonProperty("user_id")]
    public string UserId { get; set; }
    
    /// <summary>
    /// The display name of the user.
    /// </summary>
    [JsonProperty("user_display_name")]
    public string UserDisplayName { get; set; }
}

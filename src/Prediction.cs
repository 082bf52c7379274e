using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Status is kept as raw text here, and ChannelState.Status maps it to a ModerationStatus. The
/// nullable times and the actors stay null when they are absent or null in the JSON.
/// </summary>
public class Prediction
{
    /// <summary>
    /// The unique identifier for this event.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id { get; set; }
    
    /// <summary>
    /// The channel where this event occurred.
    /// </summary>
    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }
    
    /// <summary>
    /// The time when this event was created.
    /// </summary>
    [JsonProperty("created_at")]
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// The user who created this event.
    /// </summary>
    [JsonProperty("created_by")]
    public PredictionActor CreatedBy { get; set; }
    
    /// <summary>
    /// The time at which this event reached a resolved or canceled state.
    /// </summary>
    [JsonProperty("ended_at")]
    public DateTime? EndedAt { get; set; }
    
    /// <summary>
    /// The user who resolved or canceled the event.
    /// </summary>
    [JsonProperty("ended_by")]
    public PredictionActor EndedBy { get; set; }
    
    /// <summary>
    /// The timestamp for when the event was locked. If an event is not locked, this will be null.
    /// </summary>
    [JsonProperty("locked_at")]
    public DateTime? LockedAt { get; set; }
    
    /// <summary>
    /// The user who locked the event. If an event is not locked, this will be null.
    /// </summary>
    [JsonProperty("locked_by")]
    public PredictionActor LockedBy { get; set; }
    
    /// <summary>
    /// An ordered list of the outcomes of this event.
    /// </summary>
    [JsonProperty("outcomes")]
    public List<PredictionOutcome> Outcomes { get; set; }
    
    /// <summary>
    /// The amount of time in seconds that this event has to accept predictions.
    /// </summary>
    [JsonProperty("prediction_window_seconds")]
    public int PredictionWindowSeconds { get; set; }
    
    /// <summary>
    /// Can be “ACTIVE”, “CANCEL_PENDING”, “CANCELED”, “LOCKED”, 
    /// “RESOLVE_PENDING”, “RESOLVED”
    ///
    /// (Exceptions are possible if Twitch adds new states.) 
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }
    
    /// <summary>
    /// The text title of this event.
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; }
    
    /// <summary>
    /// The outcome ID of the winning outcome. If the event is not yet resolved, this will be null.
    /// </summary>
    [JsonProperty("winning_outcome_id")]
    public Guid? WinningOutcomeId { get; set; }

    /// <summary>
    /// Returns the first outcome whose Id equals WinningOutcomeId. It is null when Outcomes is null
    /// or no outcome matches. It is also null when WinningOutcomeId is null, because a Guid never
    /// equals a null Guid?. A null entry in Outcomes throws.
    /// </summary>
    [JsonIgnore]
    public PredictionOutcome WinningOutcome =>
        Outcomes?.FirstOrDefault(b => b.Id ==
                                      WinningOutcomeId);
}

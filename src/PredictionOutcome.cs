using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Id is what Prediction.WinningOutcome matches against. Color and Title are raw text and are not
/// checked. The counts default to 0 and TopPredictors stays null when the JSON omits them.
/// </summary>
public class PredictionOutcome
{
    /// <summary>
    /// The unique identifier of this outcome.
    /// </summary>
    [JsonProperty("id")] 
    public Guid Id { get; set; }
    
    /// <summary>
    /// The color of this outcome, either “BLUE” or “PINK”.
    /// </summary>
    [JsonProperty("color")]
    public string Color { get; set; }
    
    /// <summary>
    /// The text title of this outcome.
    /// </summary>
    [JsonProperty("title")] 
    public string Title { get; set; }
    
    /// <summary>
    /// The total number of Channel Points used with predictions to this outcome.
    /// </summary>
    [JsonProperty("total_points")]
    public int TotalPoints { get; set; }
    
    /// <summary>
    /// The number of unique users that used Channel Points with predictions to this outcome.
    /// </summary>
    [JsonProperty("total_users")]
    public int TotalUsers { get; set; }
    
    /// <summary>
    /// A list of top predictors for this outcome.
    /// </summary>
    [JsonProperty("top_predictors")]
    public List<ChannelPointsUserInfo> TopPredictors { get; set; }
}

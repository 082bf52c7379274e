using System;
using Newtonsoft.Json;

/// <summary>
/// A single choice with its vote tally. Votes and Tokens stay null when the JSON omits them, and
/// TotalVoters reads as 0 when it is omitted.
/// </summary>
public class PredictionChoice
{
    /// <summary>
    /// The id of the choice.
    /// </summary>
    [JsonProperty("choice_id")]
    public Guid ChoiceId { get; set; }
    
    /// <summary>
    /// The title of the choice.
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; }
    
    /// <summary>
    /// The vote tally.
    /// </summary>
    [JsonProperty("votes")]
    public VoteTotals Votes { get; set; }
    
    /// <summary>
    /// The tokens that were used for this choice.
    /// </summary>
    [JsonProperty("tokens")]
    public ChannelPointBalance Tokens { get; set; }
    
    /// <summary>
    /// The number of unique users that voted for this choice.
    /// </summary>
    [JsonProperty("total_voters")]
    public int TotalVoters { get; set; }
}

/*
 * Event data for an ended prediction. The base constructor fills the shared prediction fields, and
 * this class then adds the end time and the winning outcome.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

public class PredictionEndedEvent : PredictionEventArgs
{
	private DateTime _EndedAt;
	private PredictionOutcome _WinningChoice;

	[JsonProperty("endedAt")]
	public DateTime EndedAt
	{
		get { return _EndedAt; }
		set { _EndedAt = value; }
	}
	[JsonProperty("winningChoice")]
	public PredictionOutcome WinningChoice
	{
		get { return _WinningChoice; }
		set { _WinningChoice = value; }
	}

	public PredictionEndedEvent()
	{
	}

	public PredictionEndedEvent(DeleteMessageData response) : base(response)
	{
		// When the data has no end time, the local time at construction is used instead.
		EndedAt = response.Prediction.EndedAt ?? DateTime.Now;
		WinningChoice = response.Prediction.WinningOutcome;
	}
}

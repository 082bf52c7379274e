/// <summary>
/// Locked prediction event type with no members; its constructor passes the DeleteMessageData
/// response to PredictionEventArgs.
/// </summary>
public class PredictionLockedEvent : PredictionEventArgs
{
	public PredictionLockedEvent()
	{
	}

	public PredictionLockedEvent(DeleteMessageData response) : base(response)
	{
	}
}

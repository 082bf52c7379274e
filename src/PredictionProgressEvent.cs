/// <summary>
/// Progress prediction event type adding nothing; the response constructor hands its
/// DeleteMessageData argument to the base.
/// </summary>
public class PredictionProgressEvent : PredictionEventArgs {
    public PredictionProgressEvent() {
    }
    public PredictionProgressEvent(DeleteMessageData response) : base(response) {
    }
}

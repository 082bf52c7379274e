/// <summary>
/// Timeout event type adding no state; the message constructor defers entirely to the base.
/// </summary>
public class ModerationTimeoutEvent : ModerationEventArgs {
    public ModerationTimeoutEvent() {
    }
    public ModerationTimeoutEvent(ModerationMessage message) : base(message) {
    }
}

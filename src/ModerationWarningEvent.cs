/// <summary>
/// Warning event type adding nothing; the message constructor only forwards to the base
/// constructor.
/// </summary>
public class ModerationWarningEvent : ModerationEventArgs {
    public ModerationWarningEvent() {
    }
    public ModerationWarningEvent(ModerationMessage message) : base(message) {
    }
}

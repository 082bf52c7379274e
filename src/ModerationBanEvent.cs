/// <summary>
/// Ban event type adding no members; the message constructor passes its argument to
/// ModerationEventArgs.
/// </summary>
public class ModerationBanEvent : ModerationEventArgs {
    public ModerationBanEvent() {
    }
    public ModerationBanEvent(ModerationMessage message) : base(message) {
    }
}

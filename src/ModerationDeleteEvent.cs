/// <summary>
/// Delete event type adding nothing; the message constructor forwards its ModerationMessage to the
/// base.
/// </summary>
public class ModerationDeleteEvent : ModerationEventArgs {
    public ModerationDeleteEvent() {
    }
    public ModerationDeleteEvent(ModerationMessage message) : base(message) {
    }
}

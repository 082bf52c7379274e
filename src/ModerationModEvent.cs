/// <summary>
/// Mod event type with no members; its message constructor passes straight to ModerationEventArgs.
/// </summary>
public class ModerationModEvent : ModerationEventArgs {
    public ModerationModEvent() {
    }
    public ModerationModEvent(ModerationMessage message) : base(message) {
    }
}

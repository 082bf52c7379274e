/// <summary>
/// Unban event type with no members; the ModerationMessage argument goes unchanged to
/// ModerationEventArgs.
/// </summary>
public class ModerationUnbanEvent : ModerationEventArgs {
    public ModerationUnbanEvent() {
    }
    public ModerationUnbanEvent(ModerationMessage message) : base(message) {
    }
}

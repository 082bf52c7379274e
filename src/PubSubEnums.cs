/// <summary>
/// The kinds the PubSub data classes read from their "type" and "status" texts.
/// </summary>
public enum ChannelEventKind
{
    Unknown,
    Created,
    Updated
}

public enum ModerationStatus
{
    Unknown,
    Active,
    Locked,
    ResolvePending,
    Resolved,
    CancelPending,
    Canceled
}

public enum ModerationEventKind
{
    Unknown,
    ModerationAction,
    ChatChannelModeration,
    VipAdded,
    ModeratorAdded
}

public enum DonationKind
{
    Unknown,
    Donation
}

public enum ActionKind
{
    Unknown,
    Create,
    Update,
    Terminate,
    Complete,
    Archive
}

public enum CreateOrUpdateKind
{
    Unknown,
    Create,
    Update
}

public enum ConnectionState
{
}

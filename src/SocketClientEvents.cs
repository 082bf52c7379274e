using System;

/// <summary>
/// A donation received by the <see cref="SocketClient"/>.
/// </summary>
public class EventReceivedArgs : EventArgs
{
    public EventReceivedArgs(EventPayload payload) =>
        Payload = payload;

    public EventPayload Payload { get; }
}

/// <summary>
/// A merch purchase received by the <see cref="SocketClient"/>.
/// </summary>
public class ItemReceivedArgs : EventArgs
{
    public ItemReceivedArgs(ItemPayload payload) =>
        Payload = payload;

    public ItemPayload Payload { get; }
}

/// <summary>
/// A follow received by the <see cref="SocketClient"/>.
/// </summary>
public class AckReceivedArgs : EventArgs
{
    public AckReceivedArgs(AckPayload payload) =>
        Payload = payload;

    public AckPayload Payload { get; }
}

/// <summary>
/// A merch purchase.
/// </summary>
public class ItemPayload
{
    public string Name { get; set; }

    public string Product { get; set; }

    public string Message { get; set; }
}

/// <summary>
/// A follow.
/// </summary>
public class AckPayload
{
    public string Id { get; set; }

    public string Name { get; set; }
}

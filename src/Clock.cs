using System;

/// <summary>
/// The time the PubSub client stamps and compares; both readings are UTC, as the stamps set from
/// DateTime.UtcNow that they are compared with.
/// </summary>
internal static class Clock
{
    public static DateTime UtcNow() => DateTime.UtcNow;

    public static DateTime Now() => DateTime.UtcNow;
}

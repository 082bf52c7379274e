/*
 * Turns the raw event-type and status strings of a deserialized prediction message into enums, so
 * callers can branch on kinds instead of text. Action reads EventType, while Status reads the
 * nested Data.Payload.Status. Both fall back to Unknown when no literal matches, including when
 * the string is null.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class ChannelState : IMessage
{
    /// <summary>
    /// The type of event, either event-created or event-updated.
    /// </summary>
    [JsonProperty("type")]
    public string EventType { get; set; }

    /// <summary>
    /// The payload of the event.
    /// </summary>
    [JsonProperty("data")]
    public PredictionEventData Data { get; set; }
    
    [JsonIgnore]
    public ChannelEventKind Action
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            var type = EventType;

            // The match is exact and case-sensitive, so "Event-Created" yields Unknown.
            if (TextEquals(type, "event-created"))
                return ChannelEventKind.Created;

            if (TextEquals(type, "event-updated"))
                return ChannelEventKind.Updated;

            return ChannelEventKind.Unknown;
        }
    }
    
    [JsonIgnore]
    public ModerationStatus Status
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // The null-conditional chain turns a missing Data or Payload into a null status, which
            // matches no literal and ends at Unknown.
            var status = Data?.Payload?.Status;

            if (TextEquals(status, "ACTIVE"))
                return ModerationStatus.Active;

            if (TextEquals(status, "CANCEL_PENDING"))
                return ModerationStatus.CancelPending;

            if (TextEquals(status, "CANCELED"))
                return ModerationStatus.Canceled;

            if (TextEquals(status, "LOCKED"))
                return ModerationStatus.Locked;

            if (TextEquals(status, "RESOLVE_PENDING"))
                return ModerationStatus.ResolvePending;

            if (TextEquals(status, "RESOLVED"))
                return ModerationStatus.Resolved;

            return ModerationStatus.Unknown;
        }
    }

    /// <summary>
    /// Unlike Status, this reads Data directly, so a message without data throws
    /// NullReferenceException instead of returning null.
    /// </summary>
    [JsonIgnore]
    public Prediction CurrentPrediction =>
        Data.Payload;

    /// <summary>
    /// Uses string ==, an ordinal comparison, so null equals only null.
    /// </summary>
    internal static bool TextEquals(string left, string right)
    {
        return left == right;
    }
}

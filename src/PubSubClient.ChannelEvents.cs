using System;
using System.Threading;
using PongMessage = CountdownEventArgs;
using ClosedEventArgs = TypedMessageEventArgs;
using TopicUpdate = ReplyEventArgs;
using ChannelPointsEvent = DonationProgressEventArgs;
using WhisperEvent = DonationGoalEventArgs;
using SubscriptionEvent = RewardRedemptionEventArgs;
using BitsEvent = IndividualCheerEventArgs;
using ModerationEvent = RewardUpdateEventArgs;
using StreamStateEvent = FileEventArgs;
using ReconnectInfo = ResponseBase;

public partial class PubSubClient
{
    #region Events
    /// <summary>
    /// Handlers can be attached from several threads at once, so each accessor swaps the handler
    /// field with CompareExchange instead of taking a lock. A plain read-combine-write could let
    /// two concurrent adds overwrite each other and silently drop one handler.
    /// </summary>
    public event EventHandler<PongMessage> Opened4
    {
        add
        {
            // A stale snapshot does no harm. CompareExchange sees that the field has moved on, and
            // the loop tries again.
            EventHandler<PongMessage> current = openedHandler;
            EventHandler<PongMessage> original;
            do
            {
                original = current;
                // The new delegate is built from the snapshot alone. openedHandler is written only
                // by the CompareExchange below, so a failed attempt leaves the field untouched.
                var combined = (EventHandler<PongMessage>)CombineDelegates(original, value);
                // This stores combined only if openedHandler still holds the snapshot. Either way
                // it returns what the field held, and that value seeds the next pass, so no
                // separate re-read is needed.
                current = Interlocked.CompareExchange(ref openedHandler, combined, original);
            }
            while (current != original);
        }
        // Removal uses the same retry loop, so a remove racing an add on another thread works from
        // the list that already includes the add, and neither change is lost.
        remove
        {
            EventHandler<PongMessage> current = openedHandler;
            EventHandler<PongMessage> original;
            do
            {
                original = current;
                // This is rebuilt on every pass from the latest snapshot, so handlers added by
                // other threads in the meantime stay attached.
                var remaining = (EventHandler<PongMessage>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref openedHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to closedHandler.
    /// </summary>
    public event EventHandler<ClosedEventArgs> Closed6
    {
        add
        {
            EventHandler<ClosedEventArgs> current = closedHandler;
            EventHandler<ClosedEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<ClosedEventArgs>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref closedHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ClosedEventArgs> current = closedHandler;
            EventHandler<ClosedEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<ClosedEventArgs>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref closedHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to topicUpdateHandler.
    /// </summary>
    public event EventHandler<TopicUpdate> Updated
    {
        add
        {
            EventHandler<TopicUpdate> current = topicUpdateHandler;
            EventHandler<TopicUpdate> original;
            do
            {
                original = current;
                var combined = (EventHandler<TopicUpdate>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref topicUpdateHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<TopicUpdate> current = topicUpdateHandler;
            EventHandler<TopicUpdate> original;
            do
            {
                original = current;
                var remaining = (EventHandler<TopicUpdate>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref topicUpdateHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to channelPointsHandler.
    /// </summary>
    public event EventHandler<ChannelPointsEvent> Refreshed2
    {
        add
        {
            EventHandler<ChannelPointsEvent> current = channelPointsHandler;
            EventHandler<ChannelPointsEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<ChannelPointsEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref channelPointsHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ChannelPointsEvent> current = channelPointsHandler;
            EventHandler<ChannelPointsEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<ChannelPointsEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref channelPointsHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to expiredHandler.
    /// </summary>
    public event EventHandler<WhisperEvent> Expired2
    {
        add
        {
            EventHandler<WhisperEvent> current = expiredHandler;
            EventHandler<WhisperEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<WhisperEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref expiredHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<WhisperEvent> current = expiredHandler;
            EventHandler<WhisperEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<WhisperEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref expiredHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to subscriptionHandler.
    /// </summary>
    public event EventHandler<SubscriptionEvent> Validated
    {
        add
        {
            EventHandler<SubscriptionEvent> current = subscriptionHandler;
            EventHandler<SubscriptionEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<SubscriptionEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref subscriptionHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<SubscriptionEvent> current = subscriptionHandler;
            EventHandler<SubscriptionEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<SubscriptionEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref subscriptionHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to bitsHandler.
    /// </summary>
    public event EventHandler<BitsEvent> Flushed3
    {
        add
        {
            EventHandler<BitsEvent> current = bitsHandler;
            EventHandler<BitsEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<BitsEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref bitsHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<BitsEvent> current = bitsHandler;
            EventHandler<BitsEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<BitsEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref bitsHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to evictedHandler.
    /// </summary>
    public event EventHandler<ModerationEvent> Evicted
    {
        add
        {
            EventHandler<ModerationEvent> current = evictedHandler;
            EventHandler<ModerationEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<ModerationEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref evictedHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ModerationEvent> current = evictedHandler;
            EventHandler<ModerationEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<ModerationEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref evictedHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to loadedHandler.
    /// </summary>
    public event EventHandler<StreamStateEvent> Loaded3
    {
        add
        {
            EventHandler<StreamStateEvent> current = loadedHandler;
            EventHandler<StreamStateEvent> original;
            do
            {
                original = current;
                var combined = (EventHandler<StreamStateEvent>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref loadedHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<StreamStateEvent> current = loadedHandler;
            EventHandler<StreamStateEvent> original;
            do
            {
                original = current;
                var remaining = (EventHandler<StreamStateEvent>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref loadedHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to reconnectInfoHandler.
    /// </summary>
    public event EventHandler<ReconnectInfo> Saved3
    {
        add
        {
            EventHandler<ReconnectInfo> current = reconnectInfoHandler;
            EventHandler<ReconnectInfo> original;
            do
            {
                original = current;
                var combined = (EventHandler<ReconnectInfo>)CombineDelegates(original, value);
                current = Interlocked.CompareExchange(ref reconnectInfoHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ReconnectInfo> current = reconnectInfoHandler;
            EventHandler<ReconnectInfo> original;
            do
            {
                original = current;
                var remaining = (EventHandler<ReconnectInfo>)RemoveDelegate(original, value);
                current = Interlocked.CompareExchange(ref reconnectInfoHandler, remaining, original);
            }
            while (current != original);
        }
    }
    #endregion Events
}

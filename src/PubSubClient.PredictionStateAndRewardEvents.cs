/*
 * Ten public events each keep their subscribers in a private delegate field of their own,
 * replacing the default accessors with a lock-free loop. Every add and remove reads its field once
 * and builds a new delegate from that snapshot with Delegate.Combine or Delegate.Remove. It then
 * publishes the result with Interlocked.CompareExchange, retrying from the returned value until
 * that value equals the snapshot. No lock is taken, so several threads can subscribe and
 * unsubscribe at once. Three events share ChannelStateChangedArgs and two share
 * ChannelStateCancelArgs, yet each accessor pair writes only its own field.
 */
using System;

public partial class PubSubClient
{
    /// <summary>
    /// Opened3 keeps its subscribers in predictionLockedHandler. Its accessor bodies are the
    /// template that the other nine events repeat over their own fields, so a change to the loop
    /// here belongs in every copy.
    /// </summary>
    public event EventHandler<PredictionLockedEvent> Opened3
    {
        // Example: with the field null, Delegate.Combine(null, value) yields value itself, so the
        // first subscriber's delegate goes straight into the field. A second subscriber produces a
        // new two-entry invocation list, and the old single delegate is left as it was.
        add
        {
            // The field is read directly only here. Each later pass starts from what
            // CompareExchange returned, which is the field's value at the moment of that call, so
            // the loop needs no separate reread.
            var comparand = this.predictionLockedHandler;
            // The loop has no pass limit. It keeps retrying for as long as other threads change
            // the field between the snapshot and the exchange.
            while (true)
            {
                EventHandler<PredictionLockedEvent> previous = comparand;
                // The new value comes from the snapshot alone, so the field stays untouched until
                // the exchange below succeeds. A failed pass just discards combined. If the cast
                // throws, the field is likewise left as it was.
                EventHandler<PredictionLockedEvent> combined = (EventHandler<PredictionLockedEvent>)Delegate.Combine(previous, value);
                // CompareExchange writes combined only when the field still equals the snapshot, and
                // always returns what the field held before the call. Example: the snapshot holds
                // handler A and another thread adds B first. The call then returns the value
                // holding B, nothing is written, and the next pass combines onto that value.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.predictionLockedHandler, combined, previous);
                // The loop leaves once the returned value compares equal to the snapshot.
                // Otherwise comparand already holds the newer field value for the next pass.
                if (comparand == previous)
                    break;
            }
        }
        // Removal mirrors add: a new delegate is built from the snapshot and swapped in only if
        // the field still holds that snapshot.
        remove
        {
            var comparand = this.predictionLockedHandler;
            while (true)
            {
                EventHandler<PredictionLockedEvent> previous = comparand;
                // Delegate.Remove takes out the last occurrence of value's invocation list.
                // Example: with A, B, A subscribed, removing A leaves A, B. If value is null or
                // not in the list, the snapshot comes back unchanged, and removing the only
                // handler yields null.
                EventHandler<PredictionLockedEvent> remaining = (EventHandler<PredictionLockedEvent>)Delegate.Remove(previous, value);
                // On success the field can become null, which is how an event with no subscribers
                // is represented.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.predictionLockedHandler, remaining, previous);
                if (comparand == previous)
                    break;
            }
        }
    }

    /// <summary>
    /// Same lock-free pattern as Opened3, applied to channelStateCreatedHandler.
    /// </summary>
    public event EventHandler<ChannelStateCreatedArgs> Closed3
    {
        // Adding the same handler twice puts it in the list twice, and a single remove takes out
        // only one copy.
        add
        {
            var comparand = this.channelStateCreatedHandler;
            while (true)
            {
                EventHandler<ChannelStateCreatedArgs> previous = comparand;
                // Combine and Remove return the base Delegate type, so the cast is needed to store
                // the result. Both operands share this one delegate type, so the result matches
                // it.
                EventHandler<ChannelStateCreatedArgs> combined = (EventHandler<ChannelStateCreatedArgs>)Delegate.Combine(previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.channelStateCreatedHandler, combined, previous);
                if (comparand == previous)
                    break;
            }
        }
        // Unsubscribing a handler that was never added still runs one exchange, which writes the
        // unchanged snapshot back into channelStateCreatedHandler.
        remove
        {
            var comparand = this.channelStateCreatedHandler;
            while (true)
            {
                EventHandler<ChannelStateCreatedArgs> previous = comparand;
                EventHandler<ChannelStateCreatedArgs> remaining = (EventHandler<ChannelStateCreatedArgs>)Delegate.Remove(previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.channelStateCreatedHandler, remaining, previous);
                if (comparand == previous)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern. Raising Faulted must read channelStateActiveHandler into a local before invoking it,
    /// since the field can be swapped at any time.
    /// </summary>
    public event EventHandler<ChannelStateActiveArgs> Faulted
    {
        // Nothing here checks value. Delegate.Combine with a null value returns the snapshot
        // itself, so the exchange writes back what the field already held.
        add
        {
            var comparand = this.channelStateActiveHandler;
            while (true)
            {
                EventHandler<ChannelStateActiveArgs> previous = comparand;
                EventHandler<ChannelStateActiveArgs> combined = (EventHandler<ChannelStateActiveArgs>)Delegate.Combine(previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.channelStateActiveHandler, combined, previous);
                if (comparand == previous)
                    break;
            }
        }
        remove
        {
            var comparand = this.channelStateActiveHandler;
            while (true)
            {
                EventHandler<ChannelStateActiveArgs> previous = comparand;
                EventHandler<ChannelStateActiveArgs> remaining = (EventHandler<ChannelStateActiveArgs>)Delegate.Remove(previous, value);
                // The field is only ever written through this exchange, never assigned directly,
                // so the snapshot test covers every change made through these accessors.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.channelStateActiveHandler, remaining, previous);
                if (comparand == previous)
                    break;
            }
        }
    }

    /// <summary>
    /// Flushed stores its subscribers in lockedHandler, one of three fields typed
    /// EventHandler&lt;ChannelStateChangedArgs&gt;. The accessors must keep naming lockedHandler in
    /// all four places, because pointing one at a sibling field would mix Flushed's subscribers
    /// with another event's.
    /// </summary>
    public event EventHandler<ChannelStateChangedArgs> Flushed
    {
        add
        {
            // As in every accessor, the snapshot and the field named in the exchange must be the
            // same field, or the comparison would test the wrong value.
            var comparand = this.lockedHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> combined = (EventHandler<ChannelStateChangedArgs>)Delegate.Combine(previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.lockedHandler, combined, previous);
                if (comparand == previous)
                    break;
            }
        }
        remove
        {
            var comparand = this.lockedHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> remaining = (EventHandler<ChannelStateChangedArgs>)Delegate.Remove(previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.lockedHandler, remaining, previous);
                if (comparand == previous)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over resolvePendingHandler, kept apart from the field behind Flushed even though both
    /// carry ChannelStateChangedArgs.
    /// </summary>
    public event EventHandler<ChannelStateChangedArgs> Evicted2
    {
        add
        {
            var comparand = this.resolvePendingHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> combined = (EventHandler<ChannelStateChangedArgs>)Delegate.Combine(previous, value);
                // Only resolvePendingHandler is written here, so a handler added through Evicted2
                // does not appear in the lists behind Flushed or Refreshed.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.resolvePendingHandler, combined, previous);
                if (comparand == previous)
                    break;
            }
        }
        remove
        {
            var comparand = this.resolvePendingHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> remaining = (EventHandler<ChannelStateChangedArgs>)Delegate.Remove(previous, value);
                // Example: if resolvePendingHandler holds handlers D and E and value is E,
                // remaining holds only D. It replaces the field only when the field still equals
                // that two-entry snapshot.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.resolvePendingHandler, remaining, previous);
                if (comparand == previous)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over resolvedHandler, the third ChannelStateChangedArgs event with its own field.
    /// </summary>
    public event EventHandler<ChannelStateChangedArgs> Refreshed
    {
        add
        {
            var comparand = this.resolvedHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> combined = (EventHandler<ChannelStateChangedArgs>)Delegate.Combine(previous, value);
                // Refreshed's subscribers go into resolvedHandler through the same
                // combine-then-exchange step.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.resolvedHandler, combined, previous);
                if (comparand == previous)
                    break;
            }
        }
        remove
        {
            var comparand = this.resolvedHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> previous = comparand;
                EventHandler<ChannelStateChangedArgs> remaining =
                    (EventHandler<ChannelStateChangedArgs>)
                    Delegate.Remove(previous, value);
                // When value is the last handler, resolvedHandler becomes null once this exchange
                // succeeds.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.resolvedHandler, remaining, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Loaded stores its subscribers in cancelPendingHandler, one of two ChannelStateCancelArgs
    /// fields. The other field backs Saved4, and each event reads and writes only its own.
    /// </summary>
    public event EventHandler<ChannelStateCancelArgs> Loaded
    {
        add
        {
            var comparand = this.cancelPendingHandler;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> previous = comparand;
                EventHandler<ChannelStateCancelArgs> combined =
                    (EventHandler<ChannelStateCancelArgs>)Delegate.Combine(
                        previous, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.cancelPendingHandler, combined, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.cancelPendingHandler;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> previous = comparand;
                EventHandler<ChannelStateCancelArgs> remaining =
                    (EventHandler<ChannelStateCancelArgs>)Delegate.Remove(
                        previous, value);
                // Example: if the snapshot holds only handler C and value is C, remaining is null.
                // The exchange writes null only if cancelPendingHandler still holds that snapshot.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.cancelPendingHandler, remaining, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over canceledHandler.
    /// </summary>
    public event EventHandler<ChannelStateCancelArgs> Saved4
    {
        add
        {
            var comparand = this.canceledHandler;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> previous = comparand;
                EventHandler<ChannelStateCancelArgs> combined =
                    (EventHandler<ChannelStateCancelArgs>)Delegate.Combine(
                        previous, value);
                // Although Saved4 and Loaded carry the same argument type, this exchange touches
                // only canceledHandler, so their subscriber lists never merge.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.canceledHandler, combined, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.canceledHandler;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> previous = comparand;
                EventHandler<ChannelStateCancelArgs> remaining =
                    (EventHandler<ChannelStateCancelArgs>)Delegate.Remove(
                        previous, value);
                // Removing from an empty canceledHandler passes null to Delegate.Remove, which
                // returns null, so the field stays null.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.canceledHandler, remaining, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over rewardNotificationHandler.
    /// </summary>
    public event EventHandler<RewardNotificationEventArgs> Cleared2
    {
        add
        {
            var comparand = this.rewardNotificationHandler;
            while (true)
            {
                EventHandler<RewardNotificationEventArgs> previous = comparand;
                EventHandler<RewardNotificationEventArgs> combined =
                    (EventHandler<RewardNotificationEventArgs>)Delegate.Combine(
                        previous, value);
                // rewardNotificationHandler receives the combined list only when no other thread
                // changed it since the snapshot; otherwise the pass repeats with the newer value.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.rewardNotificationHandler, combined, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.rewardNotificationHandler;
            while (true)
            {
                EventHandler<RewardNotificationEventArgs> previous = comparand;
                EventHandler<RewardNotificationEventArgs> remaining =
                    (EventHandler<RewardNotificationEventArgs>)Delegate.Remove(
                        previous, value);
                // A handler subscribed twice to Cleared2 needs two removals before it leaves
                // rewardNotificationHandler.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.rewardNotificationHandler, remaining, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over rewardRemovedHandler. Every accessor in this class must keep the
    /// snapshot-and-exchange order, because a plain assignment here could silently drop a handler
    /// added concurrently.
    /// </summary>
    public event EventHandler<RewardRemovedEventArgs> Expired
    {
        add
        {
            var comparand = this.rewardRemovedHandler;
            while (true)
            {
                EventHandler<RewardRemovedEventArgs> previous = comparand;
                EventHandler<RewardRemovedEventArgs> combined =
                    (EventHandler<RewardRemovedEventArgs>)Delegate.Combine(
                        previous, value);
                // The combined list for Expired is written into rewardRemovedHandler and nowhere
                // else.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.rewardRemovedHandler, combined, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.rewardRemovedHandler;
            while (true)
            {
                EventHandler<RewardRemovedEventArgs> previous = comparand;
                EventHandler<RewardRemovedEventArgs> remaining =
                    (EventHandler<RewardRemovedEventArgs>)Delegate.Remove(
                        previous, value);
                // Once this exchange returns the snapshot, rewardRemovedHandler holds the reduced
                // list, or null if value was its only handler.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.rewardRemovedHandler, remaining, previous);
                if (comparand == previous)
                {
                    break;
                }
            }
        }
    }
}

using System;
using CloseEventArgs = ChannelStateCreatedArgs;
using FaultEventArgs = ChannelStateActiveArgs;
using EntryEventArgs = ChannelStateChangedArgs;
using LoadEventArgs = ChannelStateCancelArgs;
using ClearEventArgs = RewardNotificationEventArgs;
using ExpiryEventArgs = RewardRemovedEventArgs;

public partial class PubSubClient
{
    /// <summary>
    /// Each event below keeps its handlers in one field and updates it without a lock. It reads the
    /// field, builds a new value from that snapshot, and publishes it with
    /// Interlocked.CompareExchange only if the field still holds the snapshot. Subscriptions from
    /// several threads at once therefore never overwrite each other.
    /// </summary>
    public event EventHandler<PredictionLockedEvent> Opened3
    {
        add
        {
            // The field is read only once. Later passes take their snapshot from what
            // CompareExchange returns rather than reading the field again.
            var comparand = this.openedHandler2;
            while (true)
            {
                EventHandler<PredictionLockedEvent> eventHandler = comparand;
                // The new value comes from the snapshot alone, so the field stays untouched until
                // the exchange below succeeds. A failed pass just discards value2. If the cast
                // throws, the field is likewise left as it was.
                EventHandler<PredictionLockedEvent> value2 = (EventHandler<PredictionLockedEvent>)CombineDelegates(eventHandler, value);
                // CompareExchange writes value2 only when the field still equals the snapshot, and
                // always returns what the field held before the call. Example: the snapshot holds
                // handler A and another thread adds B first. The call then returns the value
                // holding B, nothing is written, and the next pass combines onto that value.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.openedHandler2, value2, eventHandler);
                // A match means the write took effect. Otherwise the returned value becomes the
                // new snapshot and the loop runs again, with no bound on the number of passes
                // under contention.
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            // Removal mirrors the add accessor, with the same snapshot, exchange and retry. A
            // handler added by another thread while this removal runs is therefore kept.
            var comparand = this.openedHandler2;
            while (true)
            {
                EventHandler<PredictionLockedEvent> eventHandler = comparand;
                EventHandler<PredictionLockedEvent> value2 = (EventHandler<PredictionLockedEvent>)RemoveDelegate(eventHandler, value);
                // Nothing is written unless the field still equals the snapshot the removal was
                // computed from.
                comparand = System.Threading.Interlocked.CompareExchange(ref this.openedHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same lock-free pattern as Opened3, applied to closedHandler2.
    /// </summary>
    public event EventHandler<CloseEventArgs> Closed3
    {
        add
        {
            var comparand = this.closedHandler2;
            while (true)
            {
                EventHandler<CloseEventArgs> eventHandler = comparand;
                EventHandler<CloseEventArgs> value2 = (EventHandler<CloseEventArgs>)CombineDelegates(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.closedHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            var comparand = this.closedHandler2;
            while (true)
            {
                EventHandler<CloseEventArgs> eventHandler = comparand;
                EventHandler<CloseEventArgs> value2 = (EventHandler<CloseEventArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.closedHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern. Raising Faulted must read faultedHandler into a local before invoking it,
    /// since the field can be swapped at any time.
    /// </summary>
    public event EventHandler<FaultEventArgs> Faulted
    {
        add
        {
            var comparand = this.faultedHandler;
            while (true)
            {
                EventHandler<FaultEventArgs> eventHandler = comparand;
                EventHandler<FaultEventArgs> value2 = (EventHandler<FaultEventArgs>)CombineDelegates(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.faultedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            var comparand = this.faultedHandler;
            while (true)
            {
                EventHandler<FaultEventArgs> eventHandler = comparand;
                EventHandler<FaultEventArgs> value2 = (EventHandler<FaultEventArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.faultedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Each event must keep a field of its own. If two events shared one, each event's subscribers
    /// would be called for the other.
    /// </summary>
    public event EventHandler<EntryEventArgs> Flushed
    {
        add
        {
            var comparand = this.chatHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 = (EventHandler<EntryEventArgs>)CombineDelegates(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            var comparand = this.chatHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 = (EventHandler<EntryEventArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over chatRoomHandler, kept apart from the field behind Flushed even though both
    /// carry EntryEventArgs.
    /// </summary>
    public event EventHandler<EntryEventArgs> Evicted2
    {
        add
        {
            var comparand = this.chatRoomHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 = (EventHandler<EntryEventArgs>)CombineDelegates(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatRoomHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            var comparand = this.chatRoomHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 = (EventHandler<EntryEventArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatRoomHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over chatStateHandler, the third EntryEventArgs event with its own field.
    /// </summary>
    public event EventHandler<EntryEventArgs> Refreshed
    {
        add
        {
            var comparand = this.chatStateHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 = (EventHandler<EntryEventArgs>)CombineDelegates(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatStateHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
        remove
        {
            var comparand = this.chatStateHandler;
            while (true)
            {
                EventHandler<EntryEventArgs> eventHandler = comparand;
                EventHandler<EntryEventArgs> value2 =
                    (EventHandler<EntryEventArgs>)
                    RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatStateHandler, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Loaded and Saved4 share the argument type but not the field, so subscribing to one never
    /// subscribes to the other.
    /// </summary>
    public event EventHandler<LoadEventArgs> Loaded
    {
        add
        {
            var comparand = this.loadedHandler2;
            while (true)
            {
                EventHandler<LoadEventArgs> eventHandler = comparand;
                EventHandler<LoadEventArgs> value2 =
                    (EventHandler<LoadEventArgs>)CombineDelegates(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.loadedHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.loadedHandler2;
            while (true)
            {
                EventHandler<LoadEventArgs> eventHandler = comparand;
                EventHandler<LoadEventArgs> value2 =
                    (EventHandler<LoadEventArgs>)RemoveDelegate(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.loadedHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over savedHandler.
    /// </summary>
    public event EventHandler<LoadEventArgs> Saved4
    {
        add
        {
            var comparand = this.savedHandler;
            while (true)
            {
                EventHandler<LoadEventArgs> eventHandler = comparand;
                EventHandler<LoadEventArgs> value2 =
                    (EventHandler<LoadEventArgs>)CombineDelegates(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.savedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.savedHandler;
            while (true)
            {
                EventHandler<LoadEventArgs> eventHandler = comparand;
                EventHandler<LoadEventArgs> value2 =
                    (EventHandler<LoadEventArgs>)RemoveDelegate(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.savedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over clearedHandler.
    /// </summary>
    public event EventHandler<ClearEventArgs> Cleared2
    {
        add
        {
            var comparand = this.clearedHandler;
            while (true)
            {
                EventHandler<ClearEventArgs> eventHandler = comparand;
                EventHandler<ClearEventArgs> value2 =
                    (EventHandler<ClearEventArgs>)CombineDelegates(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.clearedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.clearedHandler;
            while (true)
            {
                EventHandler<ClearEventArgs> eventHandler = comparand;
                EventHandler<ClearEventArgs> value2 =
                    (EventHandler<ClearEventArgs>)RemoveDelegate(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.clearedHandler, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern over expiredHandler2. Every accessor in this class must keep the
    /// snapshot-and-exchange order, because a plain assignment here could silently drop a handler
    /// added concurrently.
    /// </summary>
    public event EventHandler<ExpiryEventArgs> Expired
    {
        add
        {
            var comparand = this.expiredHandler2;
            while (true)
            {
                EventHandler<ExpiryEventArgs> eventHandler = comparand;
                EventHandler<ExpiryEventArgs> value2 =
                    (EventHandler<ExpiryEventArgs>)CombineDelegates(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.expiredHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
        remove
        {
            var comparand = this.expiredHandler2;
            while (true)
            {
                EventHandler<ExpiryEventArgs> eventHandler = comparand;
                EventHandler<ExpiryEventArgs> value2 =
                    (EventHandler<ExpiryEventArgs>)RemoveDelegate(
                        eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.expiredHandler2, value2, eventHandler);
                if (comparand == eventHandler)
                {
                    break;
                }
            }
        }
    }
}

using System;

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
    public event EventHandler<ChannelStateCreatedArgs> Closed3
    {
        add
        {
            var comparand = this.closedHandler2;
            while (true)
            {
                EventHandler<ChannelStateCreatedArgs> eventHandler = comparand;
                EventHandler<ChannelStateCreatedArgs> value2 = (EventHandler<ChannelStateCreatedArgs>)CombineDelegates(eventHandler, value);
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
                EventHandler<ChannelStateCreatedArgs> eventHandler = comparand;
                EventHandler<ChannelStateCreatedArgs> value2 = (EventHandler<ChannelStateCreatedArgs>)RemoveDelegate(eventHandler, value);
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
    public event EventHandler<ChannelStateActiveArgs> Faulted
    {
        add
        {
            var comparand = this.faultedHandler;
            while (true)
            {
                EventHandler<ChannelStateActiveArgs> eventHandler = comparand;
                EventHandler<ChannelStateActiveArgs> value2 = (EventHandler<ChannelStateActiveArgs>)CombineDelegates(eventHandler, value);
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
                EventHandler<ChannelStateActiveArgs> eventHandler = comparand;
                EventHandler<ChannelStateActiveArgs> value2 = (EventHandler<ChannelStateActiveArgs>)RemoveDelegate(eventHandler, value);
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
    public event EventHandler<ChannelStateChangedArgs> Flushed
    {
        add
        {
            var comparand = this.chatHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 = (EventHandler<ChannelStateChangedArgs>)CombineDelegates(eventHandler, value);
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
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 = (EventHandler<ChannelStateChangedArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over chatRoomHandler, kept apart from the field behind Flushed even though both
    /// carry ChannelStateChangedArgs.
    /// </summary>
    public event EventHandler<ChannelStateChangedArgs> Evicted2
    {
        add
        {
            var comparand = this.chatRoomHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 = (EventHandler<ChannelStateChangedArgs>)CombineDelegates(eventHandler, value);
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
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 = (EventHandler<ChannelStateChangedArgs>)RemoveDelegate(eventHandler, value);
                comparand = System.Threading.Interlocked.CompareExchange(ref this.chatRoomHandler, value2, eventHandler);
                if (comparand == eventHandler)
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern over chatStateHandler, the third ChannelStateChangedArgs event with its own field.
    /// </summary>
    public event EventHandler<ChannelStateChangedArgs> Refreshed
    {
        add
        {
            var comparand = this.chatStateHandler;
            while (true)
            {
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 = (EventHandler<ChannelStateChangedArgs>)CombineDelegates(eventHandler, value);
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
                EventHandler<ChannelStateChangedArgs> eventHandler = comparand;
                EventHandler<ChannelStateChangedArgs> value2 =
                    (EventHandler<ChannelStateChangedArgs>)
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
    public event EventHandler<ChannelStateCancelArgs> Loaded
    {
        add
        {
            var comparand = this.loadedHandler2;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> eventHandler = comparand;
                EventHandler<ChannelStateCancelArgs> value2 =
                    (EventHandler<ChannelStateCancelArgs>)CombineDelegates(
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
                EventHandler<ChannelStateCancelArgs> eventHandler = comparand;
                EventHandler<ChannelStateCancelArgs> value2 =
                    (EventHandler<ChannelStateCancelArgs>)RemoveDelegate(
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
    public event EventHandler<ChannelStateCancelArgs> Saved4
    {
        add
        {
            var comparand = this.savedHandler;
            while (true)
            {
                EventHandler<ChannelStateCancelArgs> eventHandler = comparand;
                EventHandler<ChannelStateCancelArgs> value2 =
                    (EventHandler<ChannelStateCancelArgs>)CombineDelegates(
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
                EventHandler<ChannelStateCancelArgs> eventHandler = comparand;
                EventHandler<ChannelStateCancelArgs> value2 =
                    (EventHandler<ChannelStateCancelArgs>)RemoveDelegate(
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
    public event EventHandler<RewardNotificationEventArgs> Cleared2
    {
        add
        {
            var comparand = this.clearedHandler;
            while (true)
            {
                EventHandler<RewardNotificationEventArgs> eventHandler = comparand;
                EventHandler<RewardNotificationEventArgs> value2 =
                    (EventHandler<RewardNotificationEventArgs>)CombineDelegates(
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
                EventHandler<RewardNotificationEventArgs> eventHandler = comparand;
                EventHandler<RewardNotificationEventArgs> value2 =
                    (EventHandler<RewardNotificationEventArgs>)RemoveDelegate(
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
    public event EventHandler<RewardRemovedEventArgs> Expired
    {
        add
        {
            var comparand = this.expiredHandler2;
            while (true)
            {
                EventHandler<RewardRemovedEventArgs> eventHandler = comparand;
                EventHandler<RewardRemovedEventArgs> value2 =
                    (EventHandler<RewardRemovedEventArgs>)CombineDelegates(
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
                EventHandler<RewardRemovedEventArgs> eventHandler = comparand;
                EventHandler<RewardRemovedEventArgs> value2 =
                    (EventHandler<RewardRemovedEventArgs>)RemoveDelegate(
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

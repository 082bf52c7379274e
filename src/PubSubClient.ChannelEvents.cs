/*
 * Declares ten events on PubSubClient whose add and remove accessors update their backing delegate
 * fields without taking a lock. Every accessor follows one pattern. It reads the field once and
 * builds a new invocation list from that snapshot with Delegate.Combine or Delegate.Remove. It
 * then publishes the list with Interlocked.CompareExchange, retrying until no other thread changed
 * the field in between. Each event has its own field, and a subscriber list is always replaced as
 * a whole rather than modified in place.
 */
using System;
using System.Threading;

public partial class PubSubClient
{
    #region Events
    /// <summary>
    /// Opened4 keeps its subscribers in countdownHandler, and these accessors are the pattern the
    /// other events refer back to; editing them here changes nothing elsewhere, since each event
    /// repeats the loop with its own field.
    /// </summary>
    public event EventHandler<CountdownEventArgs> Opened4
    {
        add
        {
            // Only this first read touches the field directly; every later pass reuses the value
            // CompareExchange returned, which is at least as fresh.
            EventHandler<CountdownEventArgs> current = countdownHandler;
            EventHandler<CountdownEventArgs> original;
            // Worked case: thread A snapshots null, then thread B publishes h1. A's exchange finds
            // h1 instead of null and returns it, so A loops, combines h1 with its own handler and
            // tries again.
            do
            {
                original = current;
                // The new delegate is built from the snapshot alone. countdownHandler is written only
                // by the CompareExchange below, so a failed attempt leaves the field untouched.
                var combined = (EventHandler<CountdownEventArgs>)Delegate.Combine(original, value);
                // This stores combined only if countdownHandler still holds the snapshot. Either way
                // it returns what the field held, and that value seeds the next pass, so no
                // separate re-read is needed.
                current = Interlocked.CompareExchange(ref countdownHandler, combined, original);
            }
            while (current != original);
        }
        // Removal mirrors add, so a handler removed while another thread is adding is neither lost
        // nor brought back; the exchange only lands on the exact list that Remove was computed
        // from.
        remove
        {
            EventHandler<CountdownEventArgs> current = countdownHandler;
            EventHandler<CountdownEventArgs> original;
            do
            {
                original = current;
                // Delegate.Remove drops the last matching occurrence of value and returns null
                // when that was the only handler. When value is absent or null it returns the same
                // list, and the exchange then writes back the unchanged snapshot.
                var remaining = (EventHandler<CountdownEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref countdownHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to typedMessageHandler.
    /// </summary>
    public event EventHandler<TypedMessageEventArgs> Closed6
    {
        // A handler added twice is combined twice and appears twice in typedMessageHandler's
        // invocation list; one remove then takes out only one copy.
        add
        {
            EventHandler<TypedMessageEventArgs> current = typedMessageHandler;
            EventHandler<TypedMessageEventArgs> original;
            do
            {
                original = current;
                // Combining with a null value returns the snapshot itself, so subscribing null
                // leaves typedMessageHandler as it was.
                var combined = (EventHandler<TypedMessageEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref typedMessageHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<TypedMessageEventArgs> current = typedMessageHandler;
            EventHandler<TypedMessageEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<TypedMessageEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref typedMessageHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to replyHandler.
    /// </summary>
    public event EventHandler<ReplyEventArgs> Updated
    {
        add
        {
            EventHandler<ReplyEventArgs> current = replyHandler;
            EventHandler<ReplyEventArgs> original;
            do
            {
                original = current;
                // When nobody is subscribed the snapshot is null, and Combine treats it as empty,
                // returning value alone as the new replyHandler.
                var combined = (EventHandler<ReplyEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref replyHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ReplyEventArgs> current = replyHandler;
            EventHandler<ReplyEventArgs> original;
            do
            {
                original = current;
                // The cast holds because Remove returns either null or a delegate of the same type
                // as its operands.
                var remaining = (EventHandler<ReplyEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref replyHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to donationProgressHandler.
    /// </summary>
    public event EventHandler<DonationProgressEventArgs> Refreshed2
    {
        add
        {
            EventHandler<DonationProgressEventArgs> current = donationProgressHandler;
            EventHandler<DonationProgressEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<DonationProgressEventArgs>)Delegate.Combine(original, value);
                // Each failed pass throws away its combined delegate; the loop has no retry limit
                // and ends on the first pass during which no other thread wrote
                // donationProgressHandler.
                current = Interlocked.CompareExchange(ref donationProgressHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<DonationProgressEventArgs> current = donationProgressHandler;
            EventHandler<DonationProgressEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<DonationProgressEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref donationProgressHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to donationGoalHandler.
    /// </summary>
    public event EventHandler<DonationGoalEventArgs> Expired2
    {
        add
        {
            EventHandler<DonationGoalEventArgs> current = donationGoalHandler;
            EventHandler<DonationGoalEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<DonationGoalEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref donationGoalHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<DonationGoalEventArgs> current = donationGoalHandler;
            EventHandler<DonationGoalEventArgs> original;
            do
            {
                original = current;
                // If two threads remove the same handler at once from a list holding it once, one
                // exchange succeeds. The other retries on the new list, where value is gone, so
                // Remove returns it unchanged and the second remove has no effect.
                var remaining = (EventHandler<DonationGoalEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref donationGoalHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to rewardRedemptionHandler.
    /// </summary>
    public event EventHandler<RewardRedemptionEventArgs> Validated
    {
        add
        {
            EventHandler<RewardRedemptionEventArgs> current = rewardRedemptionHandler;
            EventHandler<RewardRedemptionEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<RewardRedemptionEventArgs>)Delegate.Combine(original, value);
                // The third argument must be the snapshot that combined was built from; comparing
                // against a fresh read instead could overwrite a change another thread made to
                // rewardRedemptionHandler in the meantime.
                current = Interlocked.CompareExchange(ref rewardRedemptionHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<RewardRedemptionEventArgs> current = rewardRedemptionHandler;
            EventHandler<RewardRedemptionEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<RewardRedemptionEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref rewardRedemptionHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// Flushed3 keeps its subscribers in bitsHandler and adds or removes IndividualCheerEventArgs
    /// handlers with the same compare-and-swap loop as Opened4.
    /// </summary>
    public event EventHandler<IndividualCheerEventArgs> Flushed3
    {
        add
        {
            EventHandler<IndividualCheerEventArgs> current = bitsHandler;
            EventHandler<IndividualCheerEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<IndividualCheerEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref bitsHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<IndividualCheerEventArgs> current = bitsHandler;
            EventHandler<IndividualCheerEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<IndividualCheerEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref bitsHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to rewardUpdateHandler.
    /// </summary>
    public event EventHandler<RewardUpdateEventArgs> Evicted
    {
        add
        {
            EventHandler<RewardUpdateEventArgs> current = rewardUpdateHandler;
            EventHandler<RewardUpdateEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<RewardUpdateEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref rewardUpdateHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            // Remove reads rewardUpdateHandler without a lock, so a handler added on another
            // thread after this read is only seen through the retry that follows a failed
            // exchange.
            EventHandler<RewardUpdateEventArgs> current = rewardUpdateHandler;
            EventHandler<RewardUpdateEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<RewardUpdateEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref rewardUpdateHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to fileHandler.
    /// </summary>
    public event EventHandler<FileEventArgs> Loaded3
    {
        add
        {
            EventHandler<FileEventArgs> current = fileHandler;
            EventHandler<FileEventArgs> original;
            do
            {
                original = current;
                var combined = (EventHandler<FileEventArgs>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref fileHandler, combined, original);
            }
            while (current != original);
        }
        // Adding and then removing the same handler restores fileHandler to a list equal to the
        // starting one, or to null if it started empty.
        remove
        {
            EventHandler<FileEventArgs> current = fileHandler;
            EventHandler<FileEventArgs> original;
            do
            {
                original = current;
                var remaining = (EventHandler<FileEventArgs>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref fileHandler, remaining, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// This uses the same compare-and-swap loop as Opened4, applied to levelProgressHandler.
    /// </summary>
    public event EventHandler<ResponseBase> Saved3
    {
        // Saved3 passes ResponseBase arguments and keeps its handlers in levelProgressHandler.
        // That field must stay typed EventHandler<ResponseBase>, because the ref argument to
        // CompareExchange has to match the inferred type exactly.
        add
        {
            EventHandler<ResponseBase> current = levelProgressHandler;
            EventHandler<ResponseBase> original;
            do
            {
                original = current;
                var combined = (EventHandler<ResponseBase>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref levelProgressHandler, combined, original);
            }
            while (current != original);
        }
        remove
        {
            EventHandler<ResponseBase> current = levelProgressHandler;
            EventHandler<ResponseBase> original;
            do
            {
                original = current;
                var remaining = (EventHandler<ResponseBase>)Delegate.Remove(original, value);
                // Once the last Saved3 handler is removed, levelProgressHandler holds null again,
                // the same state as before any subscription.
                current = Interlocked.CompareExchange(ref levelProgressHandler, remaining, original);
            }
            while (current != original);
        }
    }
    #endregion Events
}

/*
 * Exposes ten public events, each backed by its own delegate field, and gives every add and remove
 * accessor the same lock-free update. Each accessor reads the field, builds a new delegate with
 * Delegate.Combine or Delegate.Remove, and publishes it with Interlocked.CompareExchange, retrying
 * if another thread changed the field first. Delegates are immutable, so each successful exchange
 * swaps in a whole new invocation list and concurrent subscribers never drop each other's
 * handlers. No event is raised in this code.
 */
using System;
using System.Threading;

public partial class PubSubClient {

	/// <summary>
	/// Add and remove both target communityGoalUpdateHandler; they must keep naming the same field,
	/// or removes would miss handlers added here.
	/// </summary>
	public event EventHandler<CommunityGoalUpdateArgs>? Opened2 {
		add {
			// Snapshot of the field; a result is only published if it was built from this exact
			// instance.
			EventHandler<CommunityGoalUpdateArgs> current = communityGoalUpdateHandler;
			EventHandler<CommunityGoalUpdateArgs> previous;
			// The cast to object in the loop test makes it a reference comparison, matching the
			// identity check CompareExchange performs rather than delegate value equality.
			do {
				previous = current;
				// Combine returns a new delegate and leaves previous unchanged; with previous null
				// it yields value itself, and with value null it yields previous.
				EventHandler<CommunityGoalUpdateArgs> combined = (EventHandler<CommunityGoalUpdateArgs>)Delegate.Combine(previous, value);
				// CompareExchange writes combined only if the field still holds previous, and
				// returns whatever the field held. Example: threads adding A and B to an empty
				// field both read null; A's exchange succeeds, B's returns A, so B loops with
				// previous A and publishes A+B.
				current = Interlocked.CompareExchange(ref communityGoalUpdateHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<CommunityGoalUpdateArgs> current = communityGoalUpdateHandler;
			EventHandler<CommunityGoalUpdateArgs> previous;
			do {
				previous = current;
				// Remove takes out the last occurrence of value's invocation list; if value is not
				// subscribed it returns previous, and removing the only handler yields null.
				EventHandler<CommunityGoalUpdateArgs> remaining = (EventHandler<CommunityGoalUpdateArgs>)Delegate.Remove(previous, value);
				// On a lost race the returned newer list becomes the next previous, so a handler
				// added concurrently is kept.
				current = Interlocked.CompareExchange(ref communityGoalUpdateHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same compare-exchange retry as Opened2, here on partialCampaignHandler.
	/// </summary>
	public event EventHandler<PartialCampaignSnapshot>? Closed5 {
		// Subscribing the same handler twice stores two entries, so it runs twice per invocation
		// and needs two removes to clear.
		add {
			EventHandler<PartialCampaignSnapshot> current = partialCampaignHandler;
			EventHandler<PartialCampaignSnapshot> previous;
			do {
				previous = current;
				EventHandler<PartialCampaignSnapshot> combined = (EventHandler<PartialCampaignSnapshot>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref partialCampaignHandler, combined, previous);
			} while ((object)current != previous);
		}
		// A remove that races an add retries against the list that holds the new handler rather
		// than overwriting it.
		remove {
			EventHandler<PartialCampaignSnapshot> current = partialCampaignHandler;
			EventHandler<PartialCampaignSnapshot> previous;
			do {
				previous = current;
				EventHandler<PartialCampaignSnapshot> remaining = (EventHandler<PartialCampaignSnapshot>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref partialCampaignHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same compare-exchange retry, on campaignSnapshotHandler; add and remove share that field.
	/// </summary>
	public event EventHandler<CampaignSnapshotArgs>? Changed {
		// Passing null as the handler leaves the list unchanged, though the loop still exchanges
		// the field with its own value once.
		add {
			EventHandler<CampaignSnapshotArgs> current = campaignSnapshotHandler;
			EventHandler<CampaignSnapshotArgs> previous;
			do {
				previous = current;
				EventHandler<CampaignSnapshotArgs> combined = (EventHandler<CampaignSnapshotArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref campaignSnapshotHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<CampaignSnapshotArgs> current = campaignSnapshotHandler;
			EventHandler<CampaignSnapshotArgs> previous;
			do {
				previous = current;
				EventHandler<CampaignSnapshotArgs> remaining = (EventHandler<CampaignSnapshotArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref campaignSnapshotHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Retries are bounded only by contention; each pass may allocate a new delegate that is
	/// discarded when the exchange fails.
	/// </summary>
	public event EventHandler<FullCampaignSnapshot>? Updated2 {
		add {
			EventHandler<FullCampaignSnapshot> current = fullCampaignHandler;
			EventHandler<FullCampaignSnapshot> previous;
			do {
				previous = current;
				EventHandler<FullCampaignSnapshot> combined = (EventHandler<FullCampaignSnapshot>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref fullCampaignHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<FullCampaignSnapshot> current = fullCampaignHandler;
			EventHandler<FullCampaignSnapshot> previous;
			do {
				previous = current;
				EventHandler<FullCampaignSnapshot> remaining = (EventHandler<FullCampaignSnapshot>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref fullCampaignHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same retry on communityGoalHandler, a field used by this event alone in this code.
	/// </summary>
	public event EventHandler<CommunityGoalArgs>? Started {
		add {
			EventHandler<CommunityGoalArgs> current = communityGoalHandler;
			EventHandler<CommunityGoalArgs> previous;
			do {
				previous = current;
				EventHandler<CommunityGoalArgs> combined = (EventHandler<CommunityGoalArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref communityGoalHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<CommunityGoalArgs> current = communityGoalHandler;
			EventHandler<CommunityGoalArgs> previous;
			do {
				previous = current;
				EventHandler<CommunityGoalArgs> remaining = (EventHandler<CommunityGoalArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref communityGoalHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// The backing field here is stoppedHandler, which does not follow the naming of the other
	/// fields; both accessors must keep using it.
	/// </summary>
	public event EventHandler<CommunityGoalSummaryArgs>? Stopped {
		add {
			EventHandler<CommunityGoalSummaryArgs> current = stoppedHandler;
			EventHandler<CommunityGoalSummaryArgs> previous;
			do {
				previous = current;
				EventHandler<CommunityGoalSummaryArgs> combined = (EventHandler<CommunityGoalSummaryArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref stoppedHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<CommunityGoalSummaryArgs> current = stoppedHandler;
			EventHandler<CommunityGoalSummaryArgs> previous;
			do {
				previous = current;
				EventHandler<CommunityGoalSummaryArgs> remaining = (EventHandler<CommunityGoalSummaryArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref stoppedHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// No thread blocks here as it would on a lock; a thread whose exchange fails just rebuilds
	/// from the newer list.
	/// </summary>
	public event EventHandler<PredictionProgressEvent>? Saved2 {
		add {
			EventHandler<PredictionProgressEvent> current = predictionProgressHandler;
			EventHandler<PredictionProgressEvent> previous;
			do {
				previous = current;
				EventHandler<PredictionProgressEvent> combined = (EventHandler<PredictionProgressEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref predictionProgressHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<PredictionProgressEvent> current = predictionProgressHandler;
			EventHandler<PredictionProgressEvent> previous;
			do {
				previous = current;
				EventHandler<PredictionProgressEvent> remaining = (EventHandler<PredictionProgressEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref predictionProgressHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same retry on actionUpdatedHandler; a remove run before any add sees null and leaves the
	/// field null.
	/// </summary>
	public event EventHandler<ActionUpdatedEvent>? Loaded2 {
		add {
			EventHandler<ActionUpdatedEvent> current = actionUpdatedHandler;
			EventHandler<ActionUpdatedEvent> previous;
			do {
				previous = current;
				EventHandler<ActionUpdatedEvent> combined = (EventHandler<ActionUpdatedEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref actionUpdatedHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<ActionUpdatedEvent> current = actionUpdatedHandler;
			EventHandler<ActionUpdatedEvent> previous;
			do {
				previous = current;
				EventHandler<ActionUpdatedEvent> remaining = (EventHandler<ActionUpdatedEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref actionUpdatedHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same retry on actionTerminatedHandler, with Combine appending the new handler after those
	/// already stored.
	/// </summary>
	public event EventHandler<ActionTerminatedEvent>? Failed2 {
		add {
			EventHandler<ActionTerminatedEvent> current = actionTerminatedHandler;
			EventHandler<ActionTerminatedEvent> previous;
			do {
				previous = current;
				EventHandler<ActionTerminatedEvent> combined = (EventHandler<ActionTerminatedEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref actionTerminatedHandler, combined, previous);
			} while ((object)current != previous);
		}
		remove {
			EventHandler<ActionTerminatedEvent> current = actionTerminatedHandler;
			EventHandler<ActionTerminatedEvent> previous;
			do {
				previous = current;
				EventHandler<ActionTerminatedEvent> remaining = (EventHandler<ActionTerminatedEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref actionTerminatedHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}

	/// <summary>
	/// Same compare-exchange retry, on predictionEndedHandler.
	/// </summary>
	public event EventHandler<PredictionEndedEvent>? Reset {
		// The loop ends on the first pass when no other thread has touched predictionEndedHandler
		// since the snapshot.
		add {
			EventHandler<PredictionEndedEvent> current = predictionEndedHandler;
			EventHandler<PredictionEndedEvent> previous;
			do {
				previous = current;
				EventHandler<PredictionEndedEvent> combined = (EventHandler<PredictionEndedEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref predictionEndedHandler, combined, previous);
			} while ((object)current != previous);
		}
		// Unsubscribing a handler that was never added completes without error, since Remove hands
		// back the same list and the exchange stores it unchanged.
		remove {
			EventHandler<PredictionEndedEvent> current = predictionEndedHandler;
			EventHandler<PredictionEndedEvent> previous;
			do {
				previous = current;
				EventHandler<PredictionEndedEvent> remaining = (EventHandler<PredictionEndedEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref predictionEndedHandler, remaining, previous);
			} while ((object)current != previous);
		}
	}
}

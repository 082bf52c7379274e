/*
 * Keeps the subscriber lists of eight events in private delegate fields and changes them without
 * locks. It also builds a PING message on each timer tick and appends topic names to
 * Subscriptions. Every event accessor runs the same compare-and-swap loop over its own field, so
 * handlers added or removed from several threads at once are not lost. The topic methods only
 * record strings of the form prefix.channelId. OnTimerElapsed is the only member here that calls
 * SendJson.
 */
using System;
using System.Threading;
using System.Timers;
using Newtonsoft.Json.Linq;

public partial class PubSubClient
{
	/// <summary>
	/// Handlers go into contactHandler. Subscribing and unsubscribing retry instead of taking a
	/// lock, so callers never block; the other seven events repeat this pattern on their own
	/// fields.
	/// </summary>
	public event EventHandler<ContactEventArgs> Loaded4
	{
		add
		{
			// This is a snapshot of the field; each failed swap below replaces it with the newer
			// value another thread stored.
			EventHandler<ContactEventArgs> current = contactHandler;
			EventHandler<ContactEventArgs> previous;
			do
			{
				previous = current;
				// Delegate.Combine returns a new invocation list and leaves previous intact, so a
				// reader holding the old list still sees a complete one. When the field is null
				// the result is just value.
				EventHandler<ContactEventArgs> combined = (EventHandler<ContactEventArgs>)Delegate.Combine(previous, value);
				// The swap succeeds only if the field still holds previous, and it returns what it
				// found. Example: the field holds A, this thread adds B while another adds C;
				// whichever swap loses sees A+C or A+B, retries, and the field ends holding all
				// three.
				current = Interlocked.CompareExchange(ref contactHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ContactEventArgs> current = contactHandler;
			EventHandler<ContactEventArgs> previous;
			do
			{
				previous = current;
				// Delegate.Remove drops the last occurrence of value. If value was never added, it
				// returns previous unchanged, the swap writes the same list back and the loop ends
				// after one pass. Removing the only handler leaves null.
				EventHandler<ContactEventArgs> remaining = (EventHandler<ContactEventArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref contactHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by timeoutHandler; add and remove mirror the Loaded4 accessors.
	/// </summary>
	public event EventHandler<ModerationTimeoutEvent> Saved
	{
		add
		{
			EventHandler<ModerationTimeoutEvent> current = timeoutHandler;
			EventHandler<ModerationTimeoutEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationTimeoutEvent> combined = (EventHandler<ModerationTimeoutEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref timeoutHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationTimeoutEvent> current = timeoutHandler;
			EventHandler<ModerationTimeoutEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationTimeoutEvent> remaining = (EventHandler<ModerationTimeoutEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref timeoutHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by banHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ModerationBanEvent> Cleared
	{
		add
		{
			EventHandler<ModerationBanEvent> current = banHandler;
			EventHandler<ModerationBanEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationBanEvent> combined = (EventHandler<ModerationBanEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref banHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationBanEvent> current = banHandler;
			EventHandler<ModerationBanEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationBanEvent> remaining = (EventHandler<ModerationBanEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref banHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by unbanHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ModerationUnbanEvent> Resized
	{
		add
		{
			EventHandler<ModerationUnbanEvent> current = unbanHandler;
			EventHandler<ModerationUnbanEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationUnbanEvent> combined = (EventHandler<ModerationUnbanEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref unbanHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationUnbanEvent> current = unbanHandler;
			EventHandler<ModerationUnbanEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationUnbanEvent> remaining = (EventHandler<ModerationUnbanEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref unbanHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by deleteHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ModerationDeleteEvent> Flushed2
	{
		add
		{
			EventHandler<ModerationDeleteEvent> current = deleteHandler;
			EventHandler<ModerationDeleteEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationDeleteEvent> combined = (EventHandler<ModerationDeleteEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref deleteHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationDeleteEvent> current = deleteHandler;
			EventHandler<ModerationDeleteEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationDeleteEvent> remaining = (EventHandler<ModerationDeleteEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref deleteHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by modHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ModerationModEvent> Failed
	{
		add
		{
			EventHandler<ModerationModEvent> current = modHandler;
			EventHandler<ModerationModEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationModEvent> combined = (EventHandler<ModerationModEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref modHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationModEvent> current = modHandler;
			EventHandler<ModerationModEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationModEvent> remaining = (EventHandler<ModerationModEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref modHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by warningHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ModerationWarningEvent> Warned
	{
		add
		{
			EventHandler<ModerationWarningEvent> current = warningHandler;
			EventHandler<ModerationWarningEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationWarningEvent> combined = (EventHandler<ModerationWarningEvent>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref warningHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ModerationWarningEvent> current = warningHandler;
			EventHandler<ModerationWarningEvent> previous;
			do
			{
				previous = current;
				EventHandler<ModerationWarningEvent> remaining = (EventHandler<ModerationWarningEvent>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref warningHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Backed by reactionHandler, with the same retry loop.
	/// </summary>
	public event EventHandler<ReactionEventArgs> Closed4
	{
		add
		{
			EventHandler<ReactionEventArgs> current = reactionHandler;
			EventHandler<ReactionEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ReactionEventArgs> combined = (EventHandler<ReactionEventArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref reactionHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ReactionEventArgs> current = reactionHandler;
			EventHandler<ReactionEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ReactionEventArgs> remaining = (EventHandler<ReactionEventArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref reactionHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// The signature fits the System.Timers Elapsed event. Each tick builds a fresh JObject, so no
	/// message state carries over between ticks.
	/// </summary>
	private void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		JObject jObject = new JObject();
		// The keep-alive message is a PING, serialized as {"type":"PING","nonce":"text"}.
		jObject.Add("type", "PING");
		// The nonce is the same literal on every tick.
		jObject.Add("nonce", "text");
		// The finished object is passed to SendJson as is; nothing here waits for an answer.
		SendJson(jObject);
	}

	/// <summary>
	/// A topic name is a fixed prefix and the argument joined by a dot. For channelId = "12345" this adds
	/// "whispers.12345". Every Add method below builds its topic the same way, each with its own
	/// prefix.
	/// </summary>
	public void AddHeaderLine(string channelId)
	{
		Subscriptions.Add($"whispers.{channelId}");
	}

	/// <summary>
	/// The topic is built with the "chat_moderator_actions" prefix, so for channelId = "12345" it is
	/// "chat_moderator_actions.12345".
	/// </summary>
	public void AddModerationLine(string channelId)
	{
		Subscriptions.Add($"chat_moderator_actions.{channelId}");
		Subscriptions.Add($"chat_moderator_actions.{channelId}");
	}

	/// <summary>
	/// channelId is inserted unchanged: null and an empty string both give "video-playback." with
	/// nothing after the dot.
	/// </summary>
	public void AddFooterLine(string channelId)
	{
		Subscriptions.Add($"video-playback.{channelId}");
	}

	/// <summary>
	/// For channelId = "67890" this adds "channel-bits-events-v1.67890"; the "-v1" is part of the
	/// prefix, not of the id.
	/// </summary>
	public void AddBitsLine(string channelId)
	{
		Subscriptions.Add($"channel-bits-events-v1.{channelId}");
	}

	/// <summary>
	/// For channelId = "12345" the topic is "community-moments-channel-v1.12345".
	/// </summary>
	public void AddTitleLine(string channelId)
	{
		Subscriptions.Add($"community-moments-channel-v1.{channelId}");
	}

	/// <summary>
	/// For channelId = "12345" the topic is "channel-ad-property.12345".
	/// </summary>
	public void AddNoteLine(string channelId)
	{
		Subscriptions.Add($"channel-ad-property.{channelId}");
	}

	/// <summary>
	/// For channelId = "12345" the topic is "pinned-chat-updates-v1.12345".
	/// </summary>
	public void AddWarningLine(string channelId)
	{
		Subscriptions.Add($"pinned-chat-updates-v1.{channelId}");
	}

	/// <summary>
	/// For channelId = "12345" the topic is "chat-rooms-channel-v1.12345".
	/// </summary>
	public void AddErrorLine(string channelId)
	{
		Subscriptions.Add($"chat-rooms-channel-v1.{channelId}");
	}

	/// <summary>
	/// The shortest prefix here; for channelId = "12345" the topic is "polls.12345".
	/// </summary>
	public void AddInfoLine(string channelId)
	{
		Subscriptions.Add($"polls.{channelId}");
	}

	/// <summary>
	/// For channelId = "12345" the topic is "predictions-channel-v1.12345".
	/// </summary>
	public void AddDebugLine(string channelId)
	{
		Subscriptions.Add($"predictions-channel-v1.{channelId}");
	}
}

using System;
using System.Threading;
using System.Timers;
using Newtonsoft.Json.Linq;

public partial class PubSubClient
{
	/// <summary>
	/// Every event in this class uses this same lock-free add and remove pattern, each on its own
	/// backing field.
	/// </summary>
	public event EventHandler<ContactEventArgs> Loaded4
	{
		add
		{
			// The field is read once to get the snapshot that the exchange below compares against.
			EventHandler<ContactEventArgs> eventHandler = hypeTrainHandler;
			EventHandler<ContactEventArgs> eventHandler2;
			do
			{
				// Delegates are immutable, so Combine builds a new invocation list from this
				// snapshot. It never alters a list another thread may be invoking at the same
				// time.
				eventHandler2 = eventHandler;
				EventHandler<ContactEventArgs> value2 = (EventHandler<ContactEventArgs>)Delegate.Combine(eventHandler2, value);
				// CompareExchange stores the new list only if the field still holds the snapshot
				// taken before Combine. If another thread added or removed a handler in the
				// meantime, it returns that newer list instead, and the loop retries from it. This
				// way no concurrent subscription is lost, and no lock is taken.
				eventHandler = Interlocked.CompareExchange(ref hypeTrainHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ContactEventArgs> eventHandler = hypeTrainHandler;
			EventHandler<ContactEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				// Removing a handler that was never added leaves the list unchanged. Removing the
				// last handler yields null, so the backing field can be null after this.
				EventHandler<ContactEventArgs> value2 = (EventHandler<ContactEventArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref hypeTrainHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationTimeoutEvent> Saved
	{
		add
		{
			EventHandler<ModerationTimeoutEvent> eventHandler = banHandler;
			EventHandler<ModerationTimeoutEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationTimeoutEvent> value2 = (EventHandler<ModerationTimeoutEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref banHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationTimeoutEvent> eventHandler = banHandler;
			EventHandler<ModerationTimeoutEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationTimeoutEvent> value2 = (EventHandler<ModerationTimeoutEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref banHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationBanEvent> Cleared
	{
		add
		{
			EventHandler<ModerationBanEvent> eventHandler = clearHandler;
			EventHandler<ModerationBanEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationBanEvent> value2 = (EventHandler<ModerationBanEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref clearHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationBanEvent> eventHandler = clearHandler;
			EventHandler<ModerationBanEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationBanEvent> value2 = (EventHandler<ModerationBanEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref clearHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationUnbanEvent> Resized
	{
		add
		{
			EventHandler<ModerationUnbanEvent> eventHandler = pointsHandler;
			EventHandler<ModerationUnbanEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationUnbanEvent> value2 = (EventHandler<ModerationUnbanEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref pointsHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationUnbanEvent> eventHandler = pointsHandler;
			EventHandler<ModerationUnbanEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationUnbanEvent> value2 = (EventHandler<ModerationUnbanEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref pointsHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationDeleteEvent> Flushed2
	{
		add
		{
			EventHandler<ModerationDeleteEvent> eventHandler = cheerHandler;
			EventHandler<ModerationDeleteEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationDeleteEvent> value2 = (EventHandler<ModerationDeleteEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref cheerHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationDeleteEvent> eventHandler = cheerHandler;
			EventHandler<ModerationDeleteEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationDeleteEvent> value2 = (EventHandler<ModerationDeleteEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref cheerHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationModEvent> Failed
	{
		add
		{
			EventHandler<ModerationModEvent> eventHandler = failHandler;
			EventHandler<ModerationModEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationModEvent> value2 = (EventHandler<ModerationModEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref failHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationModEvent> eventHandler = failHandler;
			EventHandler<ModerationModEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationModEvent> value2 = (EventHandler<ModerationModEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref failHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ModerationWarningEvent> Warned
	{
		add
		{
			EventHandler<ModerationWarningEvent> eventHandler = readHandler;
			EventHandler<ModerationWarningEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationWarningEvent> value2 = (EventHandler<ModerationWarningEvent>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref readHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ModerationWarningEvent> eventHandler = readHandler;
			EventHandler<ModerationWarningEvent> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModerationWarningEvent> value2 = (EventHandler<ModerationWarningEvent>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref readHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	public event EventHandler<ReactionEventArgs> Closed4
	{
		add
		{
			EventHandler<ReactionEventArgs> eventHandler = announcementHandler;
			EventHandler<ReactionEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ReactionEventArgs> value2 = (EventHandler<ReactionEventArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref announcementHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler<ReactionEventArgs> eventHandler = announcementHandler;
			EventHandler<ReactionEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ReactionEventArgs> value2 = (EventHandler<ReactionEventArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref announcementHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}

	/// <summary>
	/// Unless the timer has a SynchronizingObject, Elapsed is raised on a thread-pool thread. This
	/// handler can therefore overlap with sends made from other threads.
	/// </summary>
	private void OnTimerElapsed(object b, ElapsedEventArgs e)
	{
		JObject jObject = new JObject();
		// The keep-alive message is a PING, serialized as {"type":"PING","nonce":"text"}.
		jObject.Add("type", "PING");
		jObject.Add("nonce", "text");
		JObject jsonObj = jObject;
		SendJson(jsonObj);
	}

	/// <summary>
	/// A topic name is a fixed prefix and the argument joined by a dot. For b = "12345" this adds
	/// "whispers.12345". Every Add method below builds its topic the same way, each with its own
	/// prefix.
	/// </summary>
	public void AddHeaderLine(string b)
	{
		Subscriptions.Add($"whispers.{b}");
	}

	/// <summary>
	/// The topic is built with the "chat_moderator_actions" prefix, so for b = "12345" it is
	/// "chat_moderator_actions.12345".
	/// </summary>
	public void AddModerationLine(string b)
	{
		Subscriptions.Add($"chat_moderator_actions.{b}");
		Subscriptions.Add($"chat_moderator_actions.{b}");
	}

	public void AddFooterLine(string b)
	{
		Subscriptions.Add($"video-playback.{b}");
	}

	public void AddBitsLine(string b)
	{
		Subscriptions.Add($"channel-bits-events-v1.{b}");
	}

	public void AddTitleLine(string b)
	{
		Subscriptions.Add($"community-moments-channel-v1.{b}");
	}

	public void AddNoteLine(string b)
	{
		Subscriptions.Add($"channel-ad-property.{b}");
	}

	public void AddWarningLine(string b)
	{
		Subscriptions.Add($"pinned-chat-updates-v1.{b}");
	}

	public void AddErrorLine(string b)
	{
		Subscriptions.Add($"chat-rooms-channel-v1.{b}");
	}

	/// <summary>
	/// The prefix here has no version suffix, unlike the bits, moments, pinned-chat, chat-rooms and
	/// predictions topics.
	/// </summary>
	public void AddInfoLine(string b)
	{
		Subscriptions.Add($"polls.{b}");
	}

	public void AddDebugLine(string b)
	{
		Subscriptions.Add($"predictions-channel-v1.{b}");
	}
}

/*
 * Exposes a socket client's connection state and a set of events that callers can subscribe to.
 * Each public event keeps its subscribers in a private delegate field and updates it with a
 * compare-and-swap loop, so handlers can be added or removed from several threads without a lock.
 * IsSocketOpen reads the socket field once and hands that reference to IsSocketAlive, which counts
 * only the Open ready state as alive. The plain properties pass values straight to and from their
 * backing fields, with no checks.
 */
using System;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;

/// <summary>   A client of the Twitch PubSub socket. </summary>
public partial class PubSubClient
{
	/// <summary>
	/// Initial value of Url. Assigning Url replaces only the property value; this constant itself
	/// never changes.
	/// </summary>
	private const string DefaultEndpointUrl = "wss://pubsub-edge.twitch.tv:443";

	/// <summary>
	/// Backing field for IsListening. It starts false, and only this class or a derived type can
	/// change it through the protected setter.
	/// </summary>
	private bool isListening;

	/// <summary>
	/// Backing field for RetryCount. Reads and writes are plain int accesses with no locking or
	/// Interlocked calls.
	/// </summary>
	private int retryCount;

	private EventHandler<object> MessageReceived;

	private EventHandler<object> MessageSent;

	/// <summary>
	/// The socket that IsSocketOpen inspects. While it is null, IsSocketOpen reports false instead
	/// of throwing.
	/// </summary>
	private WebSocketSharp.WebSocket socket;

	private CancellationTokenSource cancellation;

	private Channel<ChannelMessage> messageChannel;

	private EventHandler Opened;

	private EventHandler<WebSocketCloseStatus> Closed;

	private EventHandler Reconnected;

	private EventHandler<Exception> ErrorOccurred;

	private EventHandler<ChatUser> pubSubMessageHandler;

	private EventHandler<ChannelStatusEventArgs> channelStatusHandler;

	private EventHandler<CountdownEventArgs> countdownHandler;

	private EventHandler<TypedMessageEventArgs> typedMessageHandler;

	private EventHandler<ReplyEventArgs> replyHandler;

	private EventHandler<DonationProgressEventArgs> donationProgressHandler;

	private EventHandler<DonationGoalEventArgs> donationGoalHandler;

	private EventHandler<RewardRedemptionEventArgs> rewardRedemptionHandler;

	private EventHandler<IndividualCheerEventArgs> bitsHandler;

	private EventHandler<RewardUpdateEventArgs> rewardUpdateHandler;

	private EventHandler<FileEventArgs> fileHandler;

	private EventHandler<ResponseBase> levelProgressHandler;

	private EventHandler<CommunityGoalUpdateArgs> communityGoalUpdateHandler;

	private EventHandler<PartialCampaignSnapshot> partialCampaignHandler;

	private EventHandler<CampaignSnapshotArgs> campaignSnapshotHandler;

	private EventHandler<FullCampaignSnapshot> fullCampaignHandler;

	private EventHandler<CommunityGoalArgs> communityGoalHandler;

	private EventHandler<CommunityGoalSummaryArgs> stoppedHandler;

	private EventHandler<PredictionProgressEvent> predictionProgressHandler;

	private EventHandler<ActionUpdatedEvent> actionUpdatedHandler;

	private EventHandler<ActionTerminatedEvent> actionTerminatedHandler;

	private EventHandler<PredictionEndedEvent> predictionEndedHandler;

	private EventHandler<PredictionLockedEvent> predictionLockedHandler;

	private EventHandler<ChannelStateCreatedArgs> channelStateCreatedHandler;

	private EventHandler<ChannelStateActiveArgs> channelStateActiveHandler;

	private EventHandler<ChannelStateChangedArgs> lockedHandler;

	private EventHandler<ChannelStateChangedArgs> resolvePendingHandler;

	private EventHandler<ChannelStateChangedArgs> resolvedHandler;

	private EventHandler<ChannelStateCancelArgs> cancelPendingHandler;

	private EventHandler<ChannelStateCancelArgs> canceledHandler;

	private EventHandler<RewardNotificationEventArgs> rewardNotificationHandler;

	private EventHandler<RewardRemovedEventArgs> rewardRemovedHandler;

	private EventHandler<ContactEventArgs> contactHandler;

	private EventHandler<ModerationTimeoutEvent> timeoutHandler;

	private EventHandler<ModerationBanEvent> banHandler;

	private EventHandler<ModerationUnbanEvent> unbanHandler;

	private EventHandler<ModerationDeleteEvent> deleteHandler;

	private EventHandler<ModerationModEvent> modHandler;

	private EventHandler<ModerationWarningEvent> warningHandler;

	private EventHandler<ReactionEventArgs> reactionHandler;

	private TaskCompletionSource<bool> pongSource;

	private DateTime lastOpenedAt;

	private DateTime lastMessageAt;

	private int sequenceNumber;

	private ConnectionState connectionState;

	private int maxRetries;

	private int reconnectDelay;

	private int topicCount;

	private int pendingRequestCount;

	/// <summary>
	/// The only flag here with an explicit initializer, so it starts true while every other bool
	/// field starts false.
	/// </summary>
	private bool pingEnabled = true;

	private bool Stale;

	private int _progressValue;

	private int _levelGoal;

	private int _levelValue;

	private int _progressTotal;

	private int _levelRemaining;

	private Common.User _currentListener;

	/// <summary>	The address of the PubSub socket that Connect opens. </summary>
	public string Url { get; set; } = DefaultEndpointUrl;

	/// <summary>	The HTTP status and message that Connect sets. </summary>
	public int ResponseError { get; private set; }

	public string ResponseMessage { get; private set; }

	/// <summary>	The logger. </summary>
	protected static ILogger Log
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Serilog.Log.ForContext("", "", false);
		}
	}

	public string Endpoint
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return "";
		}
	}

	/// <summary>
	/// Gives false both when no socket exists and when the socket exists but is connecting, closing
	/// or closed.
	/// </summary>
	public bool IsSocketOpen
	{
		get
		{
			// The field is copied to a local once, so the null check and the ReadyState read use
			// the same object. If another thread sets socket to null between the two steps, the
			// result is unaffected.
			WebSocketSharp.WebSocket currentSocket = socket;
			if (currentSocket == null)
			{
				return false;
			}
			return IsSocketAlive(currentSocket);
		}
	}

	public bool IsListening
	{
		get
		{
			return isListening;
		}
		// Protected, so outside code can read the listening flag but cannot change it.
		protected set
		{
			isListening = value;
		}
	}

	public int RetryCount
	{
		get
		{
			return retryCount;
		}
		// Stores any value as given, including zero or a negative number, because there is no
		// range check.
		set
		{
			retryCount = value;
		}
	}

	/// <summary>
	/// Passes the token through to its backing field unchanged. Null or empty values are stored as
	/// they are.
	/// </summary>
	public string AuthToken
	{
		get
		{
			return authToken;
		}
		set
		{
			authToken = value;
		}
	}

	/// <summary>
	/// Subscribers to this event are stored in the MessageReceived delegate field, which this add
	/// and remove pair updates.
	/// </summary>
	public event EventHandler<object> MessageReceived2
	{
		add
		{
			// Takes a snapshot of the current invocation list. The loop below builds on it and
			// retries if the snapshot becomes stale.
			EventHandler<object> current = MessageReceived;
			EventHandler<object> previous;
			do
			{
				previous = current;
				// Delegate.Combine returns value alone when previous is null, and returns previous
				// when value is null. So the first subscriber, or a null handler, needs no special
				// case.
				EventHandler<object> combined = (EventHandler<object>)Delegate.Combine(previous, value);
				// CompareExchange writes combined only if the field still holds previous, and it
				// always returns the value it found. Delegates are immutable, so a lost race
				// leaves the field untouched.
				current = Interlocked.CompareExchange(ref MessageReceived, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<object> current = MessageReceived;
			EventHandler<object> previous;
			do
			{
				previous = current;
				// Delegate.Remove drops the last matching entry, returns null once the list
				// becomes empty, and leaves the list unchanged if the handler was never added.
				EventHandler<object> remaining = (EventHandler<object>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref MessageReceived, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	public event EventHandler<object> ConnectionOpened
	{
		add
		{
			EventHandler<object> current = MessageSent;
			EventHandler<object> previous;
			do
			{
				previous = current;
				EventHandler<object> combined = (EventHandler<object>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref MessageSent, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<object> current = MessageSent;
			EventHandler<object> previous;
			do
			{
				previous = current;
				EventHandler<object> remaining = (EventHandler<object>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref MessageSent, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	public event EventHandler Heartbeat
	{
		add
		{
			EventHandler current = Opened;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref Opened, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler current = Opened;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref Opened, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// Follows the same lock-free pattern, applied to the Closed field. Handlers receive a
	/// WebSocketCloseStatus value as the event argument.
	/// </summary>
	public event EventHandler<WebSocketCloseStatus> Closed2
	{
		add
		{
			EventHandler<WebSocketCloseStatus> current = Closed;
			EventHandler<WebSocketCloseStatus> previous;
			do
			{
				previous = current;
				EventHandler<WebSocketCloseStatus> combined = (EventHandler<WebSocketCloseStatus>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref Closed, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<WebSocketCloseStatus> current = Closed;
			EventHandler<WebSocketCloseStatus> previous;
			do
			{
				previous = current;
				EventHandler<WebSocketCloseStatus> remaining = (EventHandler<WebSocketCloseStatus>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref Closed, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// Follows the same compare-and-swap pattern, applied to the Reconnected field.
	/// </summary>
	public event EventHandler Reconnecting
	{
		add
		{
			EventHandler current = Reconnected;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref Reconnected, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler current = Reconnected;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref Reconnected, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// Follows the same lock-free pattern, applied to the ErrorOccurred field. Handlers receive the
	/// Exception as the event argument.
	/// </summary>
	public event EventHandler<Exception> ErrorOccurred2
	{
		add
		{
			EventHandler<Exception> current = ErrorOccurred;
			EventHandler<Exception> previous;
			do
			{
				previous = current;
				EventHandler<Exception> combined = (EventHandler<Exception>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref ErrorOccurred, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<Exception> current = ErrorOccurred;
			EventHandler<Exception> previous;
			do
			{
				previous = current;
				EventHandler<Exception> remaining = (EventHandler<Exception>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref ErrorOccurred, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// Subscribers to this event are kept in pubSubMessageHandler, and handlers receive a ChatUser
	/// argument.
	/// </summary>
	public event EventHandler<ChatUser> PubSubMessageReceived
	{
		add
		{
			EventHandler<ChatUser> current = pubSubMessageHandler;
			EventHandler<ChatUser> previous;
			do
			{
				previous = current;
				EventHandler<ChatUser> combined = (EventHandler<ChatUser>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref pubSubMessageHandler, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<ChatUser> current = pubSubMessageHandler;
			EventHandler<ChatUser> previous;
			do
			{
				previous = current;
				EventHandler<ChatUser> remaining = (EventHandler<ChatUser>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref pubSubMessageHandler, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// ChannelStatusReceived subscribers are held in channelStatusHandler, so raising channelStatusHandler is
	/// what reaches them.
	/// </summary>
	public event EventHandler<ChannelStatusEventArgs> ChannelStatusReceived
	{
		// Example: two threads add A and B at once while the field is null. One CompareExchange
		// stores A. The other finds A instead of null, loops with previous = A, and stores the
		// combined list A then B, so neither handler is lost.
		add
		{
			EventHandler<ChannelStatusEventArgs> current = channelStatusHandler;
			EventHandler<ChannelStatusEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ChannelStatusEventArgs> combined = (EventHandler<ChannelStatusEventArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref channelStatusHandler, combined, previous);
			}
			while ((object)current != previous);
		}
		remove
		{
			EventHandler<ChannelStatusEventArgs> current = channelStatusHandler;
			EventHandler<ChannelStatusEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ChannelStatusEventArgs> remaining = (EventHandler<ChannelStatusEventArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref channelStatusHandler, remaining, previous);
			}
			while ((object)current != previous);
		}
	}

	/// <summary>
	/// Static and reads only the socket it is given, so callers decide which socket reference to
	/// check.
	/// </summary>
	private static bool IsSocketAlive(WebSocketSharp.WebSocket webSocket)
	{
		// Only Open gives true. A socket that is still connecting, or that is closing or closed,
		// counts as not alive.
		return webSocket.ReadyState == WebSocketSharp.WebSocketState.Open;
	}
}

/*
 * Keeps a client connected to the StreamElements realtime socket.io endpoint: ConnectAsync first
 * gets or renews an OAuth token through ApiClient, then opens a WebSocketSharp socket. Incoming
 * frames are split into lines and queued on a channel, and a single background loop drains that
 * channel into HandlePacketAsync. HandlePacketAsync starts the ping timer, tracks connection
 * status and turns provider events into the public events. Outgoing text goes through SendAsync,
 * which sends one message at a time. On close, the timer, the channel and the socket handlers are
 * torn down so a later ConnectAsync can build them fresh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocketSharp;
using Timer = System.Timers.Timer;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

public partial class StreamElementsClient
{
	/// <summary>
	/// ConnectAsync opens its socket on this URL, and the value is also passed to StatusChanged
	/// when the server reports it is connected.
	/// </summary>
	public static string RealtimeSocketUrl =
		"wss://realtime.streamelements.com/socket.io/?EIO=3&transport=websocket";

	private const string DefaultBaseUrl = "http://localhost:8113/";

	private readonly string name;

	private readonly ApiClient apiClient;

	/// <summary>
	/// Passed to ApiClient through ConnectionOptions when the client is built.
	/// </summary>
	protected readonly List<string> scopes;

	/// <summary>
	/// Replaced by FetchTokenAsync and RenewTokenAsync, so a failed renewal that returns null
	/// leaves this field null.
	/// </summary>
	protected OAuthToken token;

	/// <summary>
	/// A new channel is created on each connect and completed in OnSocketClose, which ends the
	/// receive loop for that connection.
	/// </summary>
	private Channel<string> messageChannel;

	/// <summary>
	/// Set to null once the socket closes or fails to open, so IsConnected reports false.
	/// </summary>
	private WebSocket socket;

	/// <summary>
	/// Created when the open packet arrives and stopped and cleared whenever the socket closes or a
	/// connect attempt fails.
	/// </summary>
	private Timer pingTimer;

	/// <summary>
	/// Lets only one socket.Send run at a time, even when ping ticks and callers send together.
	/// </summary>
	private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);

	/// <summary>
	/// Lets only one ConnectAsync run at a time, so parallel calls cannot build two sockets.
	/// </summary>
	private readonly SemaphoreSlim connectLock = new SemaphoreSlim(1);

	private readonly object syncRoot = new object();

	public event EventHandler<OAuthToken> TokenChanged;

	public event EventHandler<ErrorNotice> ErrorNotified;

	public event EventHandler<string> TextMessageReceived;

	public event EventHandler<object> MessageSent;

	public event EventHandler<string> StatusChanged;

	public event EventHandler Opened;

	public event EventHandler Authenticated;

	public event EventHandler Unauthorized;

	public event EventHandler<WebSocketCloseStatus> ClosedWithStatus;

	public event EventHandler SocketOpened;

	public event EventHandler SocketError;

	public event EventHandler<EventReceivedEventArgs> EventReceived;

	public event EventHandler<DataReceivedEventArgs> DataReceived;

	public event EventHandler<AckReceivedEventArgs> AckReceived;

	public bool IsConnected => socket?.IsAlive ?? false;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public StreamElementsClient(string name, List<string> scopes, OAuthToken token,
		string baseUrl = DefaultBaseUrl)
	{
		// The token must not be null, because its fields are read below to fill the ApiClient
		// options.
		this.name = name;
		this.scopes = scopes;
		this.token = token;
		ConnectionOptions options = new ConnectionOptions();
		options.ClientName = "StreamElements";
		options.AccessToken = this.token.AccessToken;
		options.RefreshToken = this.token.RefreshToken;
		options.BaseUrl = baseUrl;
		options.UserAgent = "2.0.2";
		options.Protocol = "com.example.streamelements";
		options.Origin = "Streamelements";
		options.Platform = "1.0.0";
		options.Scopes = this.scopes;
		apiClient = new ApiClient(options);
	}

	private async void OnPingTimerElapsed(object sender, ElapsedEventArgs e)
	{
		// Runs on a timer thread each interval and sends the literal "2". If the socket is down,
		// SendAsync only logs it.
		await SendAsync("2");
	}

	public async Task AuthenticateAsync()
	{
		JObject payload = new JObject();
		payload["method"] = "oauth2";
		// The access token is sent with logText set to false, so the token never appears in the
		// verbose log.
		payload["token"] = token.AccessTokenText;
		await EmitAsync("authenticate", payload, false);
	}

	private async Task EmitAsync(string eventName, JObject payload, bool logText = true)
	{
		// For example, "authenticate" with {"method":"oauth2","token":"t"} is sent as
		// 42["authenticate",{"method":"oauth2","token":"t"}].
		await SendAsync(string.Concat("42[\"", eventName, "\",", payload.ToString(Formatting.None), "]"), logText);
	}

	public async Task SendAsync(string text, bool logText = true)
	{
		if (!IsConnected)
		{
			// When logText is false, only "[redacted]" is logged.
			string logged = logText ? text : "[redacted]";
			Log.Error("Unable to send - not connected: " + logged, logged);
			return;
		}

		if (logText)
		{
			Log.Verbose("Sending: " + text);
		}

		await sendLock.WaitAsync();
		try
		{
			// The socket can close and be set to null between the IsConnected check and this line,
			// and the NullReferenceException handler below covers that case.
			socket.Send(text);
			// Raised only after a send that did not throw.
			MessageSent?.Invoke(this, text);
		}
		catch (NullReferenceException)
		{
			Log.Debug("Unable to send - not connected");
		}
		catch (Exception ex) when (ex is WebSocketException || ex is InvalidOperationException)
		{
			Log.Debug("Error sending message: " + ex.Message);
		}
		finally
		{
			sendLock.Release();
		}
	}

	public async Task<bool> FetchTokenAsync()
	{
		try
		{
			// A successful request replaces the stored token and raises TokenChanged. A null
			// result or a caught exception raises ErrorNotified instead and returns false.
			token = await apiClient.RequestTokenAsync(null, true, null);
			if (token != null)
			{
				TokenChanged?.Invoke(this, token);
				return true;
			}

			ErrorNotified?.Invoke(this, new ErrorNotice("StreamElements", "", true));
		}
		catch (ApiException ex)
		{
			ErrorNotified?.Invoke(this, new ErrorNotice("Connection error: ", ex.Message, true));
		}
		catch (TimeoutException ex)
		{
			ErrorNotified?.Invoke(this, new ErrorNotice("Connection error: ", ex.Message, true));
		}

		return false;
	}

	public async Task<bool> RenewTokenAsync()
	{
		try
		{
			// Any exception other than TransportException reaches the caller.
			token = await apiClient.RefreshTokenAsync(token);
		}
		catch (TransportException ex)
		{
			Log.Error(ex, "Error refreshing token: " + ex.Message);
			ErrorNotified?.Invoke(this, new ErrorNotice("StreamElements", "Unable to refresh the token", true));
			return false;
		}

		if (token == null)
		{
			ErrorNotified?.Invoke(this, new ErrorNotice("StreamElements", "No token was returned", true));
			return false;
		}

		TokenChanged?.Invoke(this, token);
		return true;
	}

	internal async Task<OAuthToken> GetTokenAsync(bool refreshIfExpired = true)
	{
		// A failed renewal is not reported here, so the caller gets whatever token is stored after
		// the attempt, which may be null.
		if (refreshIfExpired && token.ExpiresAt < DateTimeOffset.Now)
		{
			await RenewTokenAsync();
		}

		return token;
	}

	public void ClearTokenState()
	{
		if (token != null)
		{
			// The object is cleared in place, so any code holding the same token object sees the
			// cleared values too.
			token.AccessToken = null;
			token.RefreshToken = null;
			token.ExpiresIn = 0L;
		}
	}

	public async Task<bool> ConnectAsync(bool isReconnect = false)
	{
		await connectLock.WaitAsync();
		try
		{
			if (IsConnected)
			{
				return true;
			}

			// A stored token string leads to a renewal. Without one, a reconnect gives up, while a
			// first connect requests a new token.
			if (token != null && !string.IsNullOrEmpty(token.TokenString))
			{
				if (!await RenewTokenAsync())
				{
					return false;
				}
			}
			else
			{
				if (isReconnect)
				{
					Log.Debug("No token available for reconnect");
					return false;
				}

				if (!await FetchTokenAsync())
				{
					return false;
				}
			}

			// Raised once a token is in hand, before the socket is even created.
			Opened?.Invoke(this, EventArgs.Empty);
			Log.Debug("Connect");
			messageChannel = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
			{
				SingleReader = true
			});
			socket = new WebSocket(RealtimeSocketUrl);
			socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
			socket.OnOpen += OnSocketOpen;
			socket.OnClose += OnSocketClose;
			socket.OnError += OnSocketError;
			socket.OnMessage += OnSocketMessage;
			// WebSocketSharp's Connect blocks until the handshake ends, so IsConnected can be
			// checked right after it.
			socket.Connect();
			if (IsConnected)
			{
				// Started without being awaited. It runs until OnSocketClose completes this
				// connection's channel.
				Task.Run(() => ReceiveLoopAsync());
				return true;
			}

			(socket as IDisposable)?.Dispose();
			socket = null;
			return false;
		}
		catch (WebSocketException)
		{
			// Clears whatever is left of a timer from an earlier connection before the failed
			// socket is thrown away.
			if (pingTimer != null)
			{
				pingTimer.Elapsed -= OnPingTimerElapsed;
				pingTimer.Stop();
				pingTimer = null;
			}

			(socket as IDisposable)?.Dispose();
			socket = null;
			SocketError?.Invoke(this, EventArgs.Empty);
			return false;
		}
		finally
		{
			connectLock.Release();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Disconnect()
	{
		if (socket != null)
		{
			try
			{
				// Closing raises OnSocketClose, which does the cleanup. Any exception from closing
				// or disposing is swallowed.
				socket.Close(CloseStatusCode.Normal, "");
				(socket as IDisposable)?.Dispose();
			}
			catch
			{
			}
		}
	}

	private void OnSocketOpen(object sender, EventArgs e)
	{
		SocketOpened?.Invoke(this, EventArgs.Empty);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSocketClose(object sender, CloseEventArgs e)
	{
		if (pingTimer != null)
		{
			pingTimer.Elapsed -= OnPingTimerElapsed;
			pingTimer.Stop();
			pingTimer = null;
		}

		// Completing the writer lets ReceiveLoopAsync finish once it has read the messages already
		// queued.
		messageChannel.Writer.Complete();
		socket.OnOpen -= OnSocketOpen;
		socket.OnClose -= OnSocketClose;
		socket.OnError -= OnSocketError;
		socket.OnMessage -= OnSocketMessage;
		socket = null;
		Log.Debug("Close");
		// A clean close maps to NormalClosure. Any other close is reported as InternalServerError.
		OnClosedWithStatus(e.WasClean
			? WebSocketCloseStatus.NormalClosure
			: WebSocketCloseStatus.InternalServerError);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSocketError(object sender, ErrorEventArgs e)
	{
		Log.Debug("Error: " + e.Message + "\n");
		SocketError?.Invoke(this, EventArgs.Empty);
	}

	private void OnSocketMessage(object sender, MessageEventArgs e)
	{
		string text = string.Empty;
		if (e.IsText)
		{
			text = e.Data;
		}
		else if (e.IsBinary)
		{
			// Binary frames are decoded as UTF-8 so they follow the same text path as text frames.
			text = Encoding.UTF8.GetString(e.RawData);
		}

		// One frame may hold several packets separated by Environment.NewLine, and each non-empty
		// line is queued on its own. TryWrite on the unbounded channel fails only after the
		// channel has been completed.
		string[] lines = text.Split(new string[1] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			if (line.Length > 0)
			{
				messageChannel.Writer.TryWrite(line);
			}
		}
	}

	public void EnqueueMessage(string message)
	{
		// Lets callers inject a packet as if it came from the socket. It throws if no connection
		// has created the channel yet.
		messageChannel.Writer.TryWrite(message);
	}

	private async Task ReceiveLoopAsync()
	{
		while (await messageChannel.Reader.WaitToReadAsync())
		{
			while (messageChannel.Reader.TryRead(out string message))
			{
				Log.Verbose("Received: " + message);
				try
				{
					// Any exception from a single packet, such as a parse failure, is logged here
					// so the loop keeps running.
					await HandlePacketAsync(message);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error handling packet: " + message);
				}
			}
		}
	}

	public async Task HandlePacketAsync(string message)
	{
		// The first character is read as the engine packet type. A non-digit throws
		// FormatException, which ReceiveLoopAsync catches.
		EnginePacketType packetType = (EnginePacketType)Convert.ToInt32(message.Substring(0, 1));
		switch (packetType)
		{
			case EnginePacketType.Open:
			{
				JObject data = JObject.Parse(message.Substring(1));
				pingTimer = new Timer();
				pingTimer.Elapsed += OnPingTimerElapsed;
				// A missing pingInterval falls back to 25000 milliseconds.
				pingTimer.Interval = data?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
				pingTimer.Start();
				break;
			}
			case EnginePacketType.Message:
			{
				// For message packets, the second character gives the socket packet type, and any
				// event payload starts at index 2.
				SocketPacketType socketPacketType = (SocketPacketType)Convert.ToInt32(message.Substring(1, 1));
				switch (socketPacketType)
				{
					case SocketPacketType.Connected:
						StatusChanged?.Invoke(this, RealtimeSocketUrl);
						break;
					case SocketPacketType.Disconnected:
						Disconnect();
						break;
					case SocketPacketType.Event:
					{
						string payload = message.Substring(2);
						TextMessageReceived?.Invoke(this, payload);
						// The payload must be a JSON array with at least two elements, the event
						// name and its data.
						JArray array = JArray.Parse(payload);
						JToken nameToken = array[0];
						JToken dataToken = array[1];
						if (JsonHelper.IsNullOrEmpty(nameToken) || JsonHelper.IsNullOrEmpty(dataToken))
						{
							break;
						}

						string eventName = nameToken.Value<string>().ToLowerInvariant();
						if (eventName == "authenticated")
						{
							Authenticated?.Invoke(this, EventArgs.Empty);
						}
						else if (eventName == "unauthorized")
						{
							Unauthorized?.Invoke(this, EventArgs.Empty);
						}
						else if (eventName == "event")
						{
							JToken providerToken = dataToken["provider"];
							JToken typeToken = dataToken["type"];
							JToken eventData = dataToken["data"];
							if (JsonHelper.IsNullOrEmpty(typeToken))
							{
								break;
							}

							// A missing provider gives null, which is neither "youtube", "twitch"
							// nor "facebook", so it goes to HandleProviderEvent. Facebook events
							// are dropped without notice.
							string provider = providerToken?.Value<string>()?.ToLowerInvariant();
							string eventType = typeToken.Value<string>().ToLowerInvariant();
							if (provider == "youtube")
							{
								HandleYouTubeEvent(eventType, eventData);
							}
							else if (provider == "twitch")
							{
								HandleTwitchEvent(eventType, eventData);
							}
							else if (provider != "facebook")
							{
								HandleProviderEvent(eventType, eventData);
							}
						}
						else if (eventName == "ack")
						{
							HandleAck(dataToken);
						}
						else if (eventName != "event:update")
						{
							Console.WriteLine("Unknown event: " + eventName);
						}

						break;
					}
				}

				break;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleYouTubeEvent(string eventType, JToken data)
	{
		if (eventType == "test")
		{
			EventReceived?.Invoke(this,
				new EventReceivedEventArgs(data.ToObject<EventPayload>(), "test"));
		}
		else if (eventType == "tiplike")
		{
			// The "tiplike" type is reported as DataReceived with the tag "TIPLIKE", while "test"
			// goes to EventReceived.
			DataReceived?.Invoke(this,
				new DataReceivedEventArgs(data.ToObject<EventData>(), "TIPLIKE"));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleProviderEvent(string eventType, JToken data)
	{
		if (eventType == "test")
		{
			EventReceived?.Invoke(this,
				new EventReceivedEventArgs(data.ToObject<EventPayload>(), "subscriber"));
		}
		else if (eventType == "tiplike")
		{
			DataReceived?.Invoke(this,
				new DataReceivedEventArgs(data.ToObject<EventData>(), "subscriber"));
		}
		else if (eventType == "anonsubscriber")
		{
			// "anonsubscriber" events go out as AckReceived, unlike the other two types, which use
			// EventReceived and DataReceived.
			AckReceived?.Invoke(this,
				new AckReceivedEventArgs(data.ToObject<AckData>()));
		}
		else
		{
			Log.Debug("Unknown message: " + eventType + "\n" +
			          data.ToString(Formatting.None) + "\n");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleTwitchEvent(string eventType, JToken data)
	{
		if (eventType == "tip")
		{
			EventReceived?.Invoke(this,
				new EventReceivedEventArgs(data.ToObject<EventPayload>(), "tip"));
		}
		else if (eventType == "cheer")
		{
			// Cheers are reported through DataReceived with the same "tip" tag that tips use on
			// EventReceived.
			DataReceived?.Invoke(this,
				new DataReceivedEventArgs(data.ToObject<EventData>(), "tip"));
		}
		else
		{
			Log.Debug("Unknown message: " + eventType + "\n" +
			          data.ToString(Formatting.None) + "\n");
		}
	}

	private void HandleAck(JToken data)
	{
		// The ack data is deserialized into AckData, and the result is not used.
		data.ToObject<AckData>();
	}

	public void NotifyStatus(string status)
	{
		StatusChanged?.Invoke(this, status);
	}

	private void OnClosedWithStatus(WebSocketCloseStatus? status)
	{
		// A null status becomes the default WebSocketCloseStatus value.
		ClosedWithStatus?.Invoke(this, status.GetValueOrDefault());
	}
}

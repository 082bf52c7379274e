#region Using Directives

using System;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Serilog;

using WebSocketSharp;

#endregion

/// <summary>
/// A PubSub client.
/// </summary>
public partial class PubSubClient
{
	#region Public method(s)

	/// <summary>
	/// Adds the PubSub topic for the given channel to the subscriptions.
	/// </summary>
	/// <param name="channelId">The identifier of the channel.</param>
	public void AddBitsTopic(String channelId)
	{
		this.Subscriptions.Add($@"channel-bits-events-v1.{channelId}");
	} // AddBitsTopic

	/// <summary>
	/// Adds the PubSub topic for the given identifier to the subscriptions.
	/// </summary>
	/// <param name="subscriptionObjectId">The identifier used in the topic.</param>
	public void AddSubscribeTopic(String subscriptionObjectId)
	{
		this.Subscriptions.Add($@"channel-subscribe-events-v1.{subscriptionObjectId}");
	} // AddSubscribeTopic

	/// <summary>
	/// Adds the PubSub topic for the given channel to the subscriptions.
	/// </summary>
	/// <param name="channelId">The identifier of the channel.</param>
	public void AddValue(String channelId)
	{
		this.Subscriptions.Add($@"channel-points-channel-v1.{channelId}");
	} // AddValue

	/// <summary>
	/// Adds the PubSub topic for the given identifier, used twice, to the subscriptions.
	/// </summary>
	/// <param name="channelId">The identifier used in the topic.</param>
	public void AddPair(String channelId)
	{
		this.Subscriptions.Add($@"chat_moderator_actions.{channelId}.{channelId}");
	} // AddPair

	/// <summary>
	/// Adds the PubSub topic for the given channel to the subscriptions.
	/// </summary>
	/// <param name="channelId">The identifier of the channel.</param>
	public void AddText(String channelId)
	{
		this.Subscriptions.Add($@"community-points-channel-v1.{channelId}");
	} // AddText

	/// <summary>
	/// Sends a PubSub listen request for all subscribed topics.
	/// </summary>
	/// <param name="accessToken">The OAuth access token scoped to the subscribed topics.</param>
	public void BuildPayload(String accessToken)
	{
		Log.Debug(String.Format(@"{0}", this.Subscriptions.Count));
		var data =
			new JObject
			{ // data = {
				[@"topics"] = // topics = [ ... ],
					JToken.FromObject(this.Subscriptions)
				,
				[@"auth_token"] =
					accessToken
			}; // }
		var message =
			new JObject
			{ // {
				[@"type"] = // type = "LISTEN",
					"LISTEN",
				[@"unreadable_key"] =
					@"unreadable_value"
			}; // }
		message[@"data"] = data;
		this.SendJson(message);
	} // BuildPayload

	/// <summary>
	/// Sends the given message over the socket.
	/// </summary>
	public void SendJson(JObject message)
	{
		if (!this.IsSocketOpen)
		{
			Log.Error(@"_4pVd8I0P9c65tWOxSWveOE7PaMi");

			return;
		} // if

		try
		{
			this.socket.Send
			(
				data: message.ToString(Formatting.None)
			);
			this.OnMessageSent(message);
		} // try
		catch (WebSocketException webSocketException)
		{
			Log.Debug(@"The connection has closed abnormally: " + webSocketException.Message);
		} // catch
	} // SendJson

	/// <summary>
	/// Closes and disposes the socket.
	/// </summary>
	public void CloseSocket()
	{
		if (this.socket != null)
		{
			try
			{
				this.socket.Close
				(
					code: CloseStatusCode.Normal,
					reason: @"Disposing instance of PubSub client."
				);
				(this.socket as IDisposable)?.Dispose();
			} // try
			catch
			{
			} // catch
		} // if
	} // CloseSocket

	/// <summary>
	/// Parses the given text and queues it for processing.
	/// </summary>
	/// <param name="message">The JSON text of the message.</param>
	public void ProcessMessage(String message)
	{
		using (var stringReader = new System.IO.StringReader(message))
		using (var jsonReader = new JsonTextReader(stringReader))
		{
			var json = (JObject)JToken.ReadFrom(jsonReader);
			this.messageChannel.Writer.TryWrite(new ChannelMessage(json));
		} // using
	} // ProcessMessage

	#endregion

	#region Event listener(s)

	private void HandleOpen(Object sender, EventArgs arguments)
	{
		this.lastMessageAt =
			DateTime.UtcNow;
		this.lastOpenedAt =
			DateTime.UtcNow;
		_ = Task.Run(this.HeartbeatLoop);
		this.OnReconnected();
	} // HandleOpen

	private void HandleClose(Object sender, CloseEventArgs arguments)
	{
		this.cancellation.Cancel();
		this.messageChannel.Writer.Complete();
		this.socket.OnOpen -= this.HandleOpen;
		this.socket.OnClose -= this.HandleClose;
		this.socket.OnError -= this.HandleError;
		this.socket.OnMessage -= this.HandleMessage;
		this.socket = null;
		Log.Debug("WebSocket connection closed.");
		this.OnClosed(arguments.WasClean ? System.Net.WebSockets.WebSocketCloseStatus.NormalClosure : System.Net.WebSockets.WebSocketCloseStatus.InternalServerError);
	} // HandleClose

	private void HandleError(Object sender, ErrorEventArgs arguments)
	{
		Log.Error
		(
			arguments.Exception,
			@"A PubSub error has been raised: " + (arguments.Exception?.Message ?? arguments.Message) + @"."
		);
		this.RaiseOnError(arguments.Exception);
	} // HandleError
	/// <summary>
	/// Queues every incoming PubSub message for processing.
	/// </summary>
	/// <param name="sender">The socket that received the message.</param>
	/// <param name="arguments">The data of this event.</param>
	void HandleMessage
		( Object   sender
		, MessageEventArgs arguments
		)
	{
		String message = string.Empty;
		if (arguments.IsText)
		{
			message = arguments.Data;
		}
		else if (arguments.IsBinary)
		{
			message = Encoding.UTF8.GetString(arguments.RawData);
		}
		this.lastMessageAt =
			DateTime.UtcNow;
		try
		{
			this.messageChannel.Writer.TryWrite(new ChannelMessage((JObject)JToken.Parse(message)));
		} // try
		catch (JsonReaderException)
		{
		} // catch
	} // HandleMessage
	#endregion
} // PubSubClient

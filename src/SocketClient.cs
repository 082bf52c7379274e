/*
 * Keeps a websocket connection to the Streamlabs socket endpoint and turns the text it receives
 * into typed .NET events. ConnectAsync creates a new channel and socket, attaches the socket
 * callbacks, connects, and then starts HandlePackets as the channel's only reader.
 * Socket_OnMessage splits each frame into packets and writes them to the channel. HandlePackets
 * drains the channel into ProcessMessageAsync, which starts the ping timer on the open packet and
 * routes event packets by their "for" target to handlers that deserialize payload lists and raise
 * events. Socket_OnClose stops the timer, completes the channel so the reader loop ends, detaches
 * the callbacks and raises Disconnected.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp;


/// <summary>
/// StreamLabs websocket client which only relays events.
/// </summary>
public class SocketClient
{
    #region Client Variables  

    /// <summary>
    /// STREAMLABS ENDPOINT
    /// </summary>
    public static string ServerUrl = "wss://sockets.streamlabs.com/socket.io/";

    /// <summary>
    /// Replaced on every ConnectAsync call. Completing its writer is the only thing that ends the
    /// HandlePackets loop, so each connection gets its own channel and reader.
    /// </summary>
    private Channel<string> SocketEventChannel;

    /// <summary>
    /// Lets only one SendAsync call reach socket.Send at a time, so ping sends from the timer and
    /// caller sends never overlap.
    /// </summary>
    private readonly SemaphoreSlim _sendMessageSemaphore = new SemaphoreSlim(1);

    /// <summary>
    /// Held for the whole of ConnectAsync, so two concurrent connect attempts cannot both build and
    /// wire a socket.
    /// </summary>
    private readonly SemaphoreSlim _socketSemaphore = new SemaphoreSlim(1);

    private readonly object _disposeLock = new object();

    /// <summary>
    /// Created when the open packet arrives and torn down on close or on a failed connect. It is
    /// null while no session is open.
    /// </summary>
    private System.Timers.Timer _pingTimer;

    #endregion

    #region Client Properties
    /// <summary>
    /// The path and query appended to ServerUrl.
    /// </summary>
    private string _endpointPath;

    /// <summary>
    /// Gets the endpoint with socket token.
    /// </summary>
    private string Endpoint
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => ServerUrl + _endpointPath;
    }

    /// <summary>
    /// socket object.
    /// </summary>
    internal WebSocketSharp.WebSocket _socket;

    /// <summary>
    /// Gets the state of the <see cref="_socket"/>.
    /// </summary>
    public bool IsAlive =>
    _socket?.IsAlive == true;


    #endregion

    #region Client Events  
    /* Thoose Events and EventHandlers will be exposed to the user
     * 
     * 
     * 
     * 
     * 
     * 
     * */


    /// <summary>
    /// Event fires when the raw event have been recieved.
    /// </summary>
    public event EventHandler<string> RawEventReceived;

    /// <summary>
    /// Event fires when a message has been sent.
    /// </summary>
    public event EventHandler<object> MessageSent;

    /// <summary>
    /// Event fires when the socket is connected.
    /// </summary>
    public event EventHandler<string> Connected;

    /// <summary>
    /// Event fires when the socket is disconnected.
    /// </summary>
    public event EventHandler<WebSocketCloseStatus> Disconnected;

    /// <summary>
    /// Event fires when the socket is opened.
    /// </summary>
    public event EventHandler Opened;

    /// <summary>
    /// Event fires when an Error is thrown.
    /// </summary>
    public event EventHandler ErrorOccurred;

    /// <summary>
    /// Event fires when an event is received.
    /// </summary>
    public event EventHandler<EventReceivedArgs> EventReceived;

    /// <summary>
    /// Event fires when an item is received.
    /// </summary>
    public event EventHandler<ItemReceivedArgs> ItemReceived;

    /// <summary>
    /// Event fires when a follow is received.
    /// </summary>
    public event EventHandler<AckReceivedArgs> AckReceived;
    #endregion

    #region Client methods
    /// <summary>
    /// Sets the path and query appended to ServerUrl.
    /// </summary>
    /// <param name="endpointPath">Path and query, with the token.</param>
    public void SetEndpointPath(string endpointPath) =>
    _endpointPath = endpointPath;

    /// <summary>
    /// Fires every ping interval and sends the fixed text "2". SendAsync logs and returns when the
    /// socket is not alive, so a tick after a disconnect sends nothing.
    /// </summary>
    private async void OnPingTimerElapsed(object stateInfo, System.Timers.ElapsedEventArgs e)
    {
        await SendAsync("2");
    }

    /// <summary>
    /// Connects to StreamLabs eventing services.
    /// </summary>
    public async Task<bool> ConnectAsync()
    {
        // Stays false unless the socket is alive after Connect and the reader task has been
        // started.
        bool result = false;

        await _socketSemaphore.WaitAsync();
        try
        {
            // Returns false without reconnecting when a live socket already exists. The semaphore
            // is still released by the finally block.
            if ( IsAlive )
                return false;

            try
            {
                Log.Debug("Connecting to Streamlabs.");
                // A fresh channel is needed because any previous one was completed by
                // Socket_OnClose and can no longer be written to.
                SocketEventChannel = Channel.CreateUnbounded<string>( new UnboundedChannelOptions()
                { SingleReader = true } );

                (_socket as IDisposable)?.Dispose();
                _socket = null;

                // Endpoint is read here, so SetEndpointPath has to be called before connecting.
                // Otherwise only ServerUrl is used.
                _socket = new WebSocketSharp.WebSocket( Endpoint );
                _socket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                _socket.OnOpen += Socket_OnOpen;
                _socket.OnClose += Socket_OnClose;
                _socket.OnError += Socket_OnError;
                _socket.OnMessage += Socket_OnMessage;
                // Connect in WebSocketSharp is synchronous: it returns after the handshake either
                // succeeds or fails.
                _socket.Connect();

                if ( !IsAlive )
                    return false;

                // Not awaited. The reader runs in the background until the channel is completed,
                // and it starts only once the socket is alive.
                Task.Run(HandlePackets);
                result = true;
            }
            catch ( WebSocketSharp.WebSocketException ex)
            {
                // Only socket errors that wrap a WebException are handled here. Any other
                // WebSocketException is rethrown after the finally block releases the semaphore.
                var wex =  ex.InnerException as WebException;
                if (wex == null)
                    throw;

                if (_pingTimer != null)
                {
                    _pingTimer.Elapsed -= OnPingTimerElapsed;
                    _pingTimer.Stop();
                    _pingTimer = null;
                }
                (_socket as IDisposable)?.Dispose();
                _socket = null;
                // Completes the new channel so that later writes to it are refused.
                SocketEventChannel.Writer.Complete();
                var resp = (HttpWebResponse)wex.Response;
                // Callers learn about the failed connect both from this event and from the false
                // return value.
                ErrorOccurred?.Invoke(this, System.EventArgs.Empty);

                return false;
            }
        }
        finally
        {
            _socketSemaphore.Release();
        }

        return result;
    }

    /// <summary>
    /// Closes the socket.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect()
    {
        // Closes and disposes the socket but leaves _socket set. Clearing the field and the
        // callbacks happens in Socket_OnClose. Any exception from closing or disposing is ignored.
        if (_socket != null)
        {
            try
            {
                _socket.Close(CloseStatusCode.Normal, "Client disconnect.");
                (_socket as IDisposable)?.Dispose();
            }
            catch
            {
            }
        }
    }

    private void Socket_OnOpen(object sender, System.EventArgs e)
    {
        Opened?.Invoke(this, System.EventArgs.Empty);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Socket_OnClose(object sender, CloseEventArgs e)
    {
        // Stops pinging before the channel and socket are released, so no further "2" messages are
        // attempted.
        if(_pingTimer != null)
        {
            _pingTimer.Elapsed -= OnPingTimerElapsed;
            _pingTimer.Stop();
            _pingTimer = null;
        }

        // HandlePackets still drains any packets already buffered and then exits, because
        // WaitToReadAsync returns false once the channel is completed and empty.
        SocketEventChannel.Writer.Complete();

        // Detaches the callbacks so the closed socket no longer calls into this client before the
        // field is cleared.
        _socket.OnOpen -= Socket_OnOpen;
        _socket.OnClose -= Socket_OnClose;
        _socket.OnError -= Socket_OnError;
        _socket.OnMessage -= Socket_OnMessage;
        _socket = null;

        // setup logging
        Log.Debug("Disconnected from Streamlabs.");

        // Dispatch
        RaiseDisconnected(e.WasClean ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Socket_OnError(object sender, ErrorEventArgs e)
    {
        // Logging
        Log.Debug("Socket Error! " + e.Message + ".");

        // Dispatch
        ErrorOccurred?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Text frames are used as they are and binary frames are decoded as UTF-8. Any other frame
    /// leaves the text empty and so produces no packets.
    /// </summary>
    private void Socket_OnMessage(object sender, MessageEventArgs e)
    {
        string text = string.Empty;
        if ( e.IsText )
            text = e.Data;
        else if ( e.IsBinary )
            text = Encoding.UTF8.GetString(e.RawData);

        // For example, "a" + NewLine + "b" gives two packets. Empty pieces are dropped. Writes to
        // this unbounded channel succeed unless it has been completed, in which case the packet is
        // silently dropped.
        string[] packets = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        for ( int i = 0; i < packets.Length; i++ )
        {
            var packet = packets[ i ];

            // Validate
            if ( packet.Length <= 0 )
                continue;

            // Write to reader
            SocketEventChannel.Writer.TryWrite(packet);
        }
    }

    #endregion

    /// <summary>
    /// Queues a packet to be handled as if it had been received.
    /// </summary>
    /// <param name="data">Message data.</param>
    public void EnqueueMessage(string data) => 
        SocketEventChannel.Writer.TryWrite(data);

    #region Packet Internal
    /// <summary>
    /// Sends a text message.
    /// </summary>
    /// <param name="message">Message data.</param>
    public async Task SendAsync(string message)
    {
        // Takes a local copy so that Socket_OnClose clearing _socket partway through does not
        // change which socket is checked and used.
        var socket = _socket;
        if (socket?.IsAlive != true)
        {
            // Returns without throwing, so callers cannot tell from the task that nothing was
            // sent.
            Log.Error("Cannot send message, socket is not connected: " + message, message);
            return;
        }

        Log.Verbose("Sending: " + message);

        await _sendMessageSemaphore.WaitAsync();
        try
        {
            // MessageSent is raised only when Send returned without throwing.
            socket.Send(message);
            MessageSent?.Invoke(this, message);
        }
        catch ( Exception ex ) when ( ex is WebSocketSharp.WebSocketException || ex is InvalidOperationException )
        {
            Log.Debug("Error sending message to StreamLabs: " + ex.Message);
        }
        finally
        {
            _sendMessageSemaphore.Release();
        }
    }

    private async Task HandlePackets()
    {
        string data;
        // The outer wait yields once data is available or the channel is finished. The inner loop
        // drains everything buffered before waiting again.
        while (await SocketEventChannel.Reader.WaitToReadAsync())
            while ( SocketEventChannel.Reader.TryRead(out data) )
            {
                Log.Verbose("Received: " + data);
                try
                {
                    // Packets are handled one at a time, in the order they arrived. An exception
                    // is logged with the packet text and the loop moves on to the next packet.
                    await ProcessMessageAsync(data).ConfigureAwait(false);
                }
                catch ( Exception ex )
                {
                    Log.Error(ex, "Error handling packet: " + data);
                }
            }
    }

    /// <summary>
    /// Handles a single socket packet.
    /// </summary>
    /// <param name="message">Packet data.</param>
    public async Task ProcessMessageAsync(string message)
    {
        // The first character must be a digit. A non-numeric character throws a FormatException,
        // which HandlePackets logs. For "42[...]", the 4 selects the engine type here and the 2 is
        // read below as the socket type.
        EnginePacketType packetType = (EnginePacketType)Convert.ToInt32(message.Substring(0, 1));
        switch ( packetType )
        {
            // OPEN
            case EnginePacketType.Open:
                // The text after the first character is parsed as a JSON object. Its pingInterval
                // sets the timer period in milliseconds, and 25000 is used when it is absent.
                JObject json = JObject.Parse(message.Substring(1));
                _pingTimer = new System.Timers.Timer();
                _pingTimer.Elapsed += OnPingTimerElapsed;
                _pingTimer.Interval = json?.SelectToken("pingInterval")?.Value<int>() ?? 25000;
                _pingTimer.Start();
                break;
            // MESSAGE
            case EnginePacketType.Message:
                // The second character chooses the socket packet type, so a message packet must be
                // at least two characters long.
                SocketPacketType eventType = (SocketPacketType)Convert.ToInt32( message.Substring( 1, 1 ) );
                switch ( eventType )
                {
                    case SocketPacketType.Connected:
                        Connected?.Invoke(this, "1000");
                        break;
                    case SocketPacketType.Disconnected:
                        // A disconnect packet from the server closes the socket. Cleanup then
                        // follows from Socket_OnClose.
                        Disconnect();
                        break;
                    // EVENTS ONLY
                    case SocketPacketType.Event:
                        // The text from index 2 must be a JSON array whose first element is the
                        // event name and whose second is the body. A shorter array throws, and the
                        // error is logged by HandlePackets.
                        string messageData = message.Substring(2);
                        // Raised with the raw array text before it is parsed, so subscribers see
                        // it even when parsing later fails.
                        RawEventReceived?.Invoke(this, messageData);

                        JArray packet = JArray.Parse(messageData);
                        JToken nameToken = packet[0];
                        JToken bodyToken = packet[1];
                        if (JsonHelper.IsNullOrEmpty(nameToken))
                            break;

                        string eventName = nameToken.Value<string>().ToLowerInvariant();
                        // Only the "event" name, compared case-insensitively, goes on to dispatch.
                        // Other names are written to the console.
                        if (eventName != "event")
                        {
                            Console.WriteLine("Unhandled socket event: " + eventName);
                            break;
                        }

                        if (JsonHelper.IsNullOrEmpty(bodyToken))
                            break;

                        JToken typeToken = bodyToken["type"];
                        JToken dataToken = bodyToken["message"];
                        if (JsonHelper.IsNullOrEmpty(typeToken))
                            break;

                        JToken forToken = bodyToken["for"];
                        // When "for" is missing, the target defaults to "streamlabs". Both the
                        // target and the type are lowercased before comparison.
                        string target = (forToken != null ? forToken.Value<string>().ToLowerInvariant() : null) ?? "streamlabs";
                        string type = typeToken.Value<string>().ToLowerInvariant();

                        // Routes by target: "streamlabs" goes to member events, "twitch_account"
                        // to acks, "youtube_account" to alerts, and anything else is only logged.
                        if (target == "streamlabs")
                            HandleMemberEventPacket(type, dataToken);
                        else if (target == "twitch_account")
                            HandleAckPacket(type, dataToken);
                        else if (target == "youtube_account")
                            HandleAlertPacket(type, dataToken);
                        else
                            Log.Debug(string.Format("Unhandled {0} event: {1}", type, dataToken));
                        break;
                }
                break;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleMemberEventPacket(string type, JToken data)
    {
        if (type == "donation")
        {
            Log.Debug("Streamlabs event " + type + ": " + data.ToString(Formatting.None) + ".");
            // The message token must be a JSON array. Each element becomes one EventPayload and
            // raises one EventReceived, so an array of three donations raises three events.
            List<EventPayload> events = JsonConvert.DeserializeObject<List<EventPayload>>(data.ToString());
            foreach (EventPayload payload in events)
                EventReceived?.Invoke(this, new EventReceivedArgs(payload));
            return;
        }

        if (type == "merch")
        {
            Log.Debug("Streamlabs item " + type + ": " + data.ToString(Formatting.None) + ".");
            // The same pattern for merch: each array element raises one ItemReceived event.
            List<ItemPayload> items = JsonConvert.DeserializeObject<List<ItemPayload>>(data.ToString());
            foreach (ItemPayload payload in items)
                ItemReceived?.Invoke(this, new ItemReceivedArgs(payload));
            return;
        }

        Log.Debug("Unhandled event " + type + ": " + data.ToString(Formatting.None) + ".");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleAckPacket(string type, JToken data)
    {
        if (type == "follow")
        {
            Log.Debug("Account event " + type + ": " + data.ToString(Formatting.None) + ".");
            // Each element of the follow array raises one AckReceived event. Other account event
            // types are only logged.
            List<AckPayload> acks = JsonConvert.DeserializeObject<List<AckPayload>>(data.ToString());
            foreach (AckPayload payload in acks)
                AckReceived?.Invoke(this, new AckReceivedArgs(payload));
            return;
        }

        Log.Debug("Unhandled account event " + type + ": " + data.ToString(Formatting.None) + ".");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleAlertPacket(string type, JToken data)
    {
        // Alerts are logged and raise no event.
        Log.Debug("Alert event " + type + ": " + data.ToString(Formatting.None) + ".");
    }

    /// <summary>
    /// Raises the connected event.
    /// </summary>
    /// <param name="data">Event data.</param>
    public void RaiseConnected(string data)
    {
        // Lets outside code raise Connected with its own data. The packet path raises it with
        // "1000".
        Connected?.Invoke(this, data);
    }

    private void RaiseDisconnected(WebSocketCloseStatus? status)
    {
        // A null status is passed on as the enum's default value, zero.
        Disconnected?.Invoke(this, status.GetValueOrDefault());
    }
    #endregion
}

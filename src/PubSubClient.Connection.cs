/*
 * Raises the client's lifecycle and message events and opens the PubSub socket. Connect holds a
 * one-slot semaphore for the whole setup, returns early if a socket is already open, then clears
 * the subscription list and creates a fresh cancellation source and message channel. It starts the
 * message loop on that channel, then builds a WebSocket whose open, close, error and message
 * callbacks go to the client's handlers. ChannelMessage wraps each payload with the UTC time it
 * was created.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

public partial class PubSubClient
{
    public void OnOpened()
    {
        this.Opened?.Invoke(this, EventArgs.Empty);
    }

    private void OnClosed(System.Net.WebSockets.WebSocketCloseStatus code)
    {
        // Stale is reset before Closed is raised, so Closed handlers already see it cleared.
        this.Stale = false;

        this.Closed?.Invoke(this, code);
    }

    private void RaiseOnError(Exception exception)
    {
        this.ErrorOccurred?.Invoke(this, exception);
    }

    public void OnReconnected()
    {
        this.Reconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///     Called when a message was received from the socket
    /// </summary>
    private void OnMessageReceived(JObject data)
    {
        this.MessageReceived?.Invoke(this, data);
    }

    private void OnMessageSent(JObject data)
    {
        this.MessageSent?.Invoke(this, data);
    }

    private string authToken = string.Empty;

    /// <summary>
    ///     Keeps a list of all the topics that we subscribed to
    /// </summary>
    private readonly List<string> Subscriptions = new List<string>();

    /// <summary>
    ///     Used to syncronize connection stuff
    /// </summary>
    private readonly SemaphoreSlim ConnectionLock = new SemaphoreSlim(1);

    private HashSet<Common.User> Listeners = new HashSet<Common.User>();

    /// <summary>
    ///     Connects to TwitchPubSub Servers
    /// </summary>
    /// <returns>Returns true on success and false on failure</returns>
    public async Task<bool> Connect()
    {
        // Because the lock covers the whole setup, two concurrent Connect calls cannot both build
        // a channel and a socket.
        await this.ConnectionLock.WaitAsync();
        try
        {
            // This early return skips the status reset at the end, so ResponseError and
            // ResponseMessage keep their earlier values.
            if (this.IsSocketOpen) return true;
            Log.Debug("Connecting to PubSub service");
            Log.Debug("Websocket Connected");

            this.Subscriptions.Clear();
            this.cancellation = new CancellationTokenSource();
            // SingleReader holds only because exactly one MessageLoop is started below per
            // channel.
            this.messageChannel = Channel.CreateUnbounded<ChannelMessage>(new UnboundedChannelOptions
            {
                SingleReader = true
            });

            // The loop is started after messageChannel is assigned, because it reads that field.
            _ = Task.Factory.StartNew(this.MessageLoop, TaskCreationOptions.LongRunning);

            this.socket = new WebSocket(this.Url)
            {
                SslConfiguration =
                {
                    EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Default
                }
            };
            this.socket.OnOpen += this.HandleOpen;
            this.socket.OnClose += this.HandleClose;
            this.socket.OnError += this.HandleError;
            this.socket.OnMessage += this.HandleMessage;
            // The connect call is not awaited, so Connect returns true before the handshake
            // completes.
            _ = Task.Run(this.socket.Connect);
        }
        catch (WebSocketException exception)
        {
            if (exception.InnerException is WebException inner)
            {
                // A null Response means no HTTP reply was received, so the error is recorded as
                // status 500 with the exception message.
                var response = (HttpWebResponse)inner.Response;
                if (response != null)
                {
                    this.ResponseError = (int)response.StatusCode;
                    this.ResponseMessage = response.StatusDescription;
                }
                else
                {
                    this.ResponseError = (int)HttpStatusCode.InternalServerError;
                    this.ResponseMessage = inner.Message;
                }

                this.RaiseOnError(exception.InnerException);

                return false;
            }

            // Any other WebSocketException propagates, and the finally block still releases the
            // lock.
            throw;
        }
        finally
        {
            this.ConnectionLock.Release();
        }

        this.ResponseError = (int)HttpStatusCode.OK;
        this.ResponseMessage = string.Empty;

        return true;
    }

    internal struct ChannelMessage
    {
        public DateTime Timestamp;
        public JObject Payload;

        public ChannelMessage(JObject payload)
        {
            Timestamp = DateTime.UtcNow;
            Payload = payload;
        }
    }
}

// Part of the stand-in socket services (StreamElements, Streamlabs, PubSub): TextSocket is an ASP.NET Core websocket's
// text frames, one send at a time; EngineIoSocket is one socket.io v2 connection over engine.io v3 on it. It sends the
// open packet after a short pause (websocket-sharp can't take a frame while its OnOpen runs), then "40"; answers "2"
// with "3"; takes "hb"; hands each "42[name, data]" to the service.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public class TextSocket
    {
        protected readonly WebSocket socket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);

        public TextSocket(WebSocket socket)
        {
            this.socket = socket;
        }

        public async Task SendAsync(string text)
        {
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>The next text frame; null once the client has closed (the close is answered).</summary>
        public async Task<string> ReceiveAsync(CancellationToken stopping)
        {
            var buffer = new byte[4096];
            var text = new MemoryStream();
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, stopping);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await sendLock.WaitAsync();
                    try
                    {
                        await socket.CloseAsync(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                    finally
                    {
                        sendLock.Release();
                    }
                    return null;
                }
                text.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return Encoding.UTF8.GetString(text.ToArray());
                }
            }
        }
    }

    public class EngineIoSocket : TextSocket
    {
        public const int PingInterval = 25000;

        private EngineIoSocket(WebSocket socket) : base(socket)
        {
        }

        /// <summary>Set by the service once the client has authenticated.</summary>
        public bool Authenticated { get; set; }

        /// <summary>Serves one websocket request until either side closes it or the host stops.</summary>
        public static async Task Serve(HttpContext context, ConcurrentDictionary<EngineIoSocket, bool> clients,
            Func<EngineIoSocket, string, JsonNode, Task> onEvent, CancellationToken stopping)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            var client = new EngineIoSocket(await context.WebSockets.AcceptWebSocketAsync());
            try
            {
                await Task.Delay(200, stopping);
                await client.SendAsync("0" + JsonSerializer.Serialize(new
                {
                    sid = Guid.NewGuid().ToString("N"),
                    upgrades = Array.Empty<string>(),
                    pingInterval = PingInterval,
                    pingTimeout = 5000
                }));
                await client.SendAsync("40");
                clients[client] = true;
                string frame;
                while ((frame = await client.ReceiveAsync(stopping)) != null)
                {
                    if (frame == "2")
                    {
                        await client.SendAsync("3");
                    }
                    else if (frame.StartsWith("42") && JsonNode.Parse(frame.Substring(2)) is JsonArray packet && packet.Count > 0)
                    {
                        await onEvent(client, (string)packet[0], packet.Count > 1 ? packet[1] : null);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is JsonException)
            {
            }
            finally
            {
                clients.TryRemove(client, out _);
                client.socket.Dispose();
            }
        }

        /// <summary>Sends 42["name", data].</summary>
        public Task EmitAsync(string name, JsonNode data)
        {
            return SendAsync("42" + new JsonArray(name, data?.DeepClone()).ToJsonString());
        }
    }
}

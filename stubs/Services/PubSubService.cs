// Stand-in for the Twitch PubSub socket (websocket at "/", served on the wss port). In the public protocol it answers
// LISTEN with a RESPONSE carrying the request's nonce and an empty error, and PING with PONG. It relays each frame an
// operator posts (POST /pubsub/emit, the body is the frame) verbatim to the connected clients, and lists the frames the
// clients sent (GET /pubsub/received). It sends nothing of its own accord.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class PubSubService
    {
        public static void Map(WebApplication app, Accounts accounts)
        {
            var clients = new ConcurrentDictionary<PubSubConnection, bool>();
            var received = new ConcurrentQueue<string>();

            app.Map("/", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var client = new PubSubConnection(socket);
                clients[client] = true;
                try
                {
                    await client.Receive(frame =>
                    {
                        received.Enqueue(frame);
                        return Answer(frame);
                    });
                }
                finally
                {
                    clients.TryRemove(client, out _);
                }
            });

            app.MapPost("/pubsub/emit", async (HttpRequest request) =>
            {
                var frame = await new StreamReader(request.Body).ReadToEndAsync();
                var reached = 0;
                foreach (var client in clients.Keys)
                {
                    if (await client.Send(frame))
                    {
                        reached++;
                    }
                }
                return Results.Json(new { clients = reached });
            });

            app.MapGet("/pubsub/received", () => Results.Json(received.ToArray()));
        }

        /// <summary>The answer to a client's frame in the public protocol, or null.</summary>
        private static string Answer(string frame)
        {
            JsonObject request;
            try
            {
                request = JsonNode.Parse(frame) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
            var type = (string)request?["type"];
            if (type == "PING")
            {
                return new JsonObject { ["type"] = "PONG" }.ToJsonString();
            }
            if (type == "LISTEN")
            {
                return new JsonObject { ["type"] = "RESPONSE", ["nonce"] = request["nonce"]?.DeepClone(), ["error"] = "" }.ToJsonString();
            }
            return null;
        }
    }

    /// <summary>A connected client: one send at a time, the first one ~200 ms after the socket opened.</summary>
    public class PubSubConnection
    {
        private readonly WebSocket socket;
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private readonly Task ready = Task.Delay(200);

        public PubSubConnection(WebSocket socket)
        {
            this.socket = socket;
        }

        /// <summary>Reads text frames until the client closes, sending what answer gives for each.</summary>
        public async Task Receive(Func<string, string> answer)
        {
            var buffer = new byte[8192];
            var frame = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await sending.WaitAsync();
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        sending.Release();
                        return;
                    }
                    frame.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var reply = answer(Encoding.UTF8.GetString(frame.ToArray()));
                        frame.SetLength(0);
                        if (reply != null)
                        {
                            await Send(reply);
                        }
                    }
                }
            }
            catch (WebSocketException)
            {
            }
        }

        /// <summary>Sends a text frame; false when the socket is no longer open.</summary>
        public async Task<bool> Send(string frame)
        {
            await ready;
            await sending.WaitAsync();
            try
            {
                if (socket.State != WebSocketState.Open)
                {
                    return false;
                }
                await socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
                return true;
            }
            catch (WebSocketException)
            {
                return false;
            }
            finally
            {
                sending.Release();
            }
        }
    }
}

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
        public static void Map(WebApplication app)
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
                    string frame;
                    while ((frame = await client.ReceiveAsync(app.Lifetime.ApplicationStopping)) != null)
                    {
                        received.Enqueue(frame);
                        var reply = Answer(frame);
                        if (reply != null)
                        {
                            await client.Send(reply);
                        }
                    }
                }
                catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException)
                {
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

    /// <summary>A connected client: its first frame goes out ~200 ms after the socket opened.</summary>
    public class PubSubConnection : TextSocket
    {
        private readonly Task ready = Task.Delay(200);

        public PubSubConnection(WebSocket socket) : base(socket)
        {
        }

        /// <summary>Sends a text frame; false when the socket is no longer open.</summary>
        public async Task<bool> Send(string frame)
        {
            await ready;
            try
            {
                await SendAsync(frame);
                return true;
            }
            catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
            {
                return false;
            }
        }
    }
}

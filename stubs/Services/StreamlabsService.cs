// Stand-in for the Streamlabs socket (wss /streamlabs/socket.io/?token=...): takes a client that names a token in
// the query and relays what an operator posts to /streamlabs/emit, as 42["event", body], to the connected clients
// (a body is {"type": "donation" | "merch" | "follow", "message": [...], "for": "streamlabs" | "twitch_account"}).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class StreamlabsService
    {
        public static void Map(WebApplication app)
        {
            var clients = new ConcurrentDictionary<EngineIoSocket, bool>();

            app.Map("/streamlabs/socket.io", async (HttpContext context) =>
            {
                if (string.IsNullOrEmpty(context.Request.Query["token"]))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                await EngineIoSocket.Serve(context, clients, (client, name, data) => Task.CompletedTask,
                    app.Lifetime.ApplicationStopping);
            });

            app.MapPost("/streamlabs/emit", async (HttpRequest request) =>
            {
                var body = await request.ReadFromJsonAsync<JsonNode>();
                foreach (var client in clients.Keys)
                {
                    await client.EmitAsync("event", body);
                }
                return Results.Json(new { clients = clients.Count });
            });
        }
    }
}

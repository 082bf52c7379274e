// Stand-in for StreamElements: the token service (/streamelements/token and /streamelements/refresh, the base URL
// StreamElementsClient takes) and the realtime socket (wss /streamelements/socket.io/). The socket answers
// "authenticate" by the tokens issued here and relays what an operator posts to /streamelements/emit, as
// 42["event", body], to the authenticated clients.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class StreamElementsService
    {
        public const int ExpiresIn = 3600;

        public static void Map(WebApplication app)
        {
            var accessTokens = new Accounts(null);
            var refreshTokens = new Accounts(null);
            var clients = new ConcurrentDictionary<EngineIoSocket, bool>();

            app.MapPost("/streamelements/token", async (HttpRequest request) =>
            {
                var body = await request.ReadFromJsonAsync<JsonObject>();
                var client = (string)body?["client"];
                if (string.IsNullOrEmpty(client))
                {
                    return Results.Json(new { message = "No client named" }, statusCode: 400);
                }
                var refreshToken = (bool?)body["offline"] == true ? refreshTokens.Issue(client) : null;
                // The reply gives an expiry of ExpiresIn seconds, but accessTokens keeps every
                // token for the life of the process, so unlike an OAuth 2 access token it still
                // passes "authenticate" after that time.
                return Results.Json(new { access_token = accessTokens.Issue(client), refresh_token = refreshToken, expires_in = ExpiresIn });
            });

            app.MapPost("/streamelements/refresh", async (HttpRequest request) =>
            {
                var body = await request.ReadFromJsonAsync<JsonObject>();
                var refreshToken = (string)body?["refresh_token"];
                if (!refreshTokens.IsIssued(refreshToken))
                {
                    return Results.Json(new { message = "Unknown refresh token" }, statusCode: 401);
                }
                return Results.Json(new { access_token = accessTokens.Issue("refreshed"), refresh_token = refreshToken, expires_in = ExpiresIn });
            });

            app.Map("/streamelements/socket.io", (HttpContext context) =>
                EngineIoSocket.Serve(context, clients, async (client, name, data) =>
                {
                    if (name != "authenticate")
                    {
                        return;
                    }
                    client.Authenticated = accessTokens.IsIssued((string)data?["token"]);
                    if (client.Authenticated)
                    {
                        await client.EmitAsync("authenticated", new JsonObject { ["message"] = "Authenticated" });
                    }
                    else
                    {
                        await client.EmitAsync("unauthorized", new JsonObject { ["message"] = "Invalid token" });
                    }
                }, app.Lifetime.ApplicationStopping));

            app.MapPost("/streamelements/emit", async (HttpRequest request) =>
            {
                var body = await request.ReadFromJsonAsync<JsonNode>();
                int sent = 0;
                foreach (var client in clients.Keys)
                {
                    if (client.Authenticated)
                    {
                        await client.EmitAsync("event", body);
                        sent++;
                    }
                }
                return Results.Json(new { clients = sent });
            });
        }
    }
}

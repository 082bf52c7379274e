// Stand-in for the Acapela cloud API (/api): tokens for the configured accounts, voices from espeak-ng, and the
// posted text spoken by espeak-ng as raw 16-bit mono PCM at the requested rate.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class AcapelaService
    {
        public static void Map(WebApplication app, Accounts accounts)
        {
            var api = app.MapGroup("/api");
            var refused = Results.Json(new { message = "Invalid or expired access token" }, statusCode: 401);

            api.MapPost("/authenticate", async (HttpRequest request) =>
            {
                var body = await request.ReadFromJsonAsync<JsonObject>();
                var login = (string)body?["login"];
                if (!accounts.Check(login, (string)body?["password"]))
                {
                    return Results.Json(new { message = "Wrong login or password" }, statusCode: 401);
                }
                return Results.Json(new { access_token = accounts.Issue(login) });
            });

            api.MapGet("/submit", (HttpRequest request) =>
                accounts.Authorized(request, "Bearer") ? Results.Json(new { status = "ok" }) : refused);

            api.MapGet("/voices", (HttpRequest request) =>
            {
                if (!accounts.Authorized(request, "Bearer"))
                {
                    return refused;
                }
                var voices = Espeak.Voices().Select(voice => new
                {
                    name = voice.Name,
                    language = voice.Language,
                    gender = voice.Gender == "male" ? 0 : 1,
                    engine = "espeak-ng",
                    code = voice.File
                });
                return Results.Json(new { voices });
            });

            api.MapPost("/swift/speech/convert/file", async (HttpRequest request) =>
            {
                if (!accounts.Authorized(request, "Bearer"))
                {
                    return refused;
                }
                var body = await request.ReadFromJsonAsync<JsonObject>();
                var voice = Espeak.Voices().FirstOrDefault(v => v.Name == (string)body["req_voice"]);
                if (voice == null)
                {
                    return Results.Json(new { message = "Unknown voice" }, statusCode: 400);
                }
                int speed = (int?)body["cl_speed"] ?? 100;
                int volume = (int?)body["cl_vol"] ?? 100;
                int rate = (int?)body["cl_audiorate"] ?? 22050;
                var wav = Espeak.Wav((string)body["cl_text"], voice.File, false, 175 * speed / 100, volume);
                return Results.Bytes(Espeak.Pcm(wav, rate, 1), "audio/L16");
            });
        }
    }
}

// Stand-in for the CereVoice cloud API (/v2): tokens for the configured accounts (HTTP Basic), voices from
// espeak-ng, and the posted text or SSML spoken by espeak-ng as a WAV file at the requested rate.
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class CereVoiceService
    {
        public static void Map(WebApplication app, Accounts accounts)
        {
            var api = app.MapGroup("/v2");
            var refused = Results.Json(new { error = "Invalid or expired access token" }, statusCode: 401);

            api.MapPost("/token", (HttpRequest request) =>
            {
                if (!accounts.CheckBasic(request.Headers.Authorization, out var login))
                {
                    return Results.Json(new { error = "Wrong username or password" }, statusCode: 401);
                }
                return Results.Json(new { access_token = accounts.Issue(login), id = login });
            });

            api.MapGet("/getnewaccesstoken.json", (HttpRequest request) =>
                accounts.Authorized(request, "CereAuth", out var login)
                    ? Results.Json(new { access_token = accounts.Issue(login) })
                    : refused);

            api.MapGet("/voices.json", (HttpRequest request) =>
            {
                if (!accounts.Authorized(request, "CereAuth"))
                {
                    return refused;
                }
                var availableVoices = Espeak.Voices().Select(voice =>
                {
                    var parts = voice.Language.Split('-');
                    var country = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
                    return new
                    {
                        voiceName = voice.Name,
                        gender = voice.Gender,
                        engine = "espeak-ng",
                        accent = voice.Name,
                        accentCode = voice.Language,
                        language = voice.Name.Split('_')[0],
                        languageIso = parts[0],
                        region = voice.File.Split('/')[0],
                        country,
                        countryIso = country,
                        sampleRates = new[] { 8000, 16000, 22050 }
                    };
                });
                return Results.Json(new { availableVoices });
            });

            api.MapPost("/requestspeech.json", async (HttpRequest request) =>
            {
                if (!accounts.Authorized(request, "CereAuth"))
                {
                    return refused;
                }
                var voice = Espeak.Voices().FirstOrDefault(v => v.Name == request.Query["voiceName"]);
                if (voice == null || request.Query["outputType"] != "WAV"
                    || !int.TryParse(request.Query["sampleRate"], out var rate))
                {
                    return Results.Json(new { error = "Unknown voice, output type or sample rate" }, statusCode: 400);
                }
                var text = await new StreamReader(request.Body).ReadToEndAsync();
                var wav = Espeak.Wav(text, voice.File, text.TrimStart().StartsWith("<"));
                return Results.Bytes(Espeak.ToWav(Espeak.Pcm(wav, rate, 1), rate, 1), "audio/wav");
            });
        }
    }
}

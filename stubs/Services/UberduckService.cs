// Stand-in for the Uberduck API: voices with the dates of espeak-ng's voice files, espeak-ng's priority as their score
// and their language and gender as tags, and the posted speech spoken by espeak-ng as raw 16-bit mono PCM at 22050 Hz
// for the configured accounts (HTTP Basic, key:secret).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class UberduckService
    {
        public const int SampleRate = 22050;

        public static void Map(WebApplication app, Accounts accounts)
        {
            app.MapGet("/voices", () => Results.Json(Espeak.Voices().Select(voice => new
            {
                display_name = voice.Name.Replace('_', ' '),
                architecture = "espeak-ng",
                category = Category(voice),
                language = voice.Name.Split('_')[0].ToLowerInvariant(),
                name = Name(voice),
                model_id = voice.File,
                is_private = false,
                is_active = true,
                is_primary = voice.Language == voice.File.Split('/').Last().ToLowerInvariant(),
                has_emotion = false
            })));

            app.MapGet("/voices-by-category", () => Results.Json(Espeak.Voices().Select(voice =>
            {
                var file = new FileInfo(Path.Combine(DataPath(), "lang", voice.File));
                return new
                {
                    category = Category(voice),
                    voice = Name(voice),
                    created = new DateTimeOffset(file.CreationTimeUtc).ToUnixTimeSeconds(),
                    last_updated = new DateTimeOffset(file.LastWriteTimeUtc).ToUnixTimeSeconds(),
                    score = voice.Priority,
                    tags = new[] { voice.Language, voice.Gender }
                };
            })));

            app.MapPost("/speak", async (HttpRequest request) =>
            {
                if (!accounts.CheckBasic(request.Headers.Authorization, out _))
                {
                    return Results.Json(new { detail = "Invalid credentials" }, statusCode: 401);
                }
                var body = await request.ReadFromJsonAsync<JsonObject>();
                var voice = Espeak.Voices().FirstOrDefault(v => v.File == (string)body["model"])
                            ?? Espeak.Voices().FirstOrDefault(v => Name(v) == (string)body["name"]);
                if (voice == null || string.IsNullOrEmpty((string)body["speech"]))
                {
                    return Results.Json(new { detail = "Unknown voice or no speech" }, statusCode: 400);
                }
                var wav = Espeak.Wav((string)body["speech"], voice.File);
                return Results.Bytes(Espeak.Pcm(wav, SampleRate, 1), "audio/L16");
            });
        }

        private static string Category(EspeakVoice voice) => voice.File.Split('/')[0];

        private static string Name(EspeakVoice voice) => voice.File.Split('/').Last();

        private static string dataPath;

        /// <summary>espeak-ng's data folder, as `espeak-ng --version` names it.</summary>
        private static string DataPath()
        {
            if (dataPath == null)
            {
                var process = Process.Start(new ProcessStartInfo("espeak-ng", "--version") { RedirectStandardOutput = true });
                var version = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                dataPath = version.Substring(version.IndexOf("Data at: ") + 9).Trim();
            }
            return dataPath;
        }
    }
}

/*
 * Client for a cloud text-to-speech HTTP service at BaseUrl. One HttpClient carries the JSON
 * accept header and a fixed Host header. After Authenticate succeeds, it also carries a bearer
 * token, so later SubmitAsync, GetVoicesAsync and SynthesizeAsync calls send it with no further
 * setup. GetVoicesAsync turns the service's voice array into UserProfile objects, cleaning names
 * and translating two fields through lookup tables. SynthesizeAsync posts the text with fixed MP3
 * settings and returns the whole answer in memory. Failures are logged through Serilog and
 * rethrown as AuthException or ApiException, except in SubmitAsync, which only logs.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acapela.Core;
using Newtonsoft.Json.Linq;
using Serilog;

#endregion

namespace Acapela
{
    public class AcapelaClient : IDisposable
    {
        /// <summary>
        /// Read once by each constructor, so changing it afterwards affects only clients created
        /// later.
        /// </summary>
        public static string BaseUrl = "https://www.acapela-cloud.com/api/";
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Set only by a successful Authenticate, together with the Authorization header that every
        /// later request on this client sends.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// Maps a voice's code field to the value stored in UserProfile.Code. Lookups are exact and
        /// case-sensitive, so Zoe and Zoé are separate keys, and an unlisted code passes through
        /// unchanged. The initializer adds keys one by one, so a duplicate key would make every
        /// constructor call throw ArgumentException.
        /// </summary>
        private readonly Dictionary<string, string> _voices = new Dictionary<string, string>
        {
            {"Alice", "eu-female3"},
            {"Chantal", "eu-female2"},
            {"Cosette", "eu-female"},
            {"Eva", "sv-female3"},
            {"Ewa", "sv-female1"},
            {"Heidi", "nl-female5"},
            {"Ines", "pt-female1"},
            {"Laura", "it-female3"},
            {"Lea", "it-female3"},
            {"Liv", "sv-female3"},
            {"Tyr", "nn-male"},
            {"Laura2", "it-female3"},
            {"Zoe", "en-female1"},
            {"Anaïs", "fr-female8"},
            {"Antonella", "it-female2"},
            {"Cloe", "sv-female2"},
            {"Lara", "cs-female"},
            {"Marie", "fr-female3"},
            {"Mathilde", "fr-female2"},
            {"Mira", "sl-female"},
            {"Nora", "de-female3"},
            {"Rachel", "en-female2"},
            {"Rosa", "ro-female"},
            {"Sara", "tr-female1"},
            {"Saskia", "nl-female2"},
            {"Sofia", "es-female2"},
            {"Zoé", "en-female3"},
            {"Amira", "ar-female"},
            {"Gabi", "de-female2"},
            {"Iliyana", "bg-female"},
            {"Kathrin", "de-female1"},
            {"Marion", "fr-female4"}
        };

        public AcapelaClient()
        {
            _httpClient = new HttpClient();
            _httpClient.BaseAddress = new Uri(BaseUrl);
            _httpClient.DefaultRequestHeaders.Accept.Add(new
                MediaTypeWithQualityHeaderValue("application/json"));
            // Set to a literal host rather than taken from BaseAddress, so it stays the same even
            // if BaseUrl points elsewhere.
            _httpClient.DefaultRequestHeaders.Host = "www.acapela-cloud.com";
        }

        ~AcapelaClient()
        {
            Dispose();
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        /// <summary>
        ///     Create an access token for future requests
        /// </summary>
        public async Task<bool> Authenticate(string username, string password)
        {
            // The catch below wraps this whole block, so the ApiException and AuthException thrown
            // here also reach the caller as AuthException with the inner message. Only a null
            // response or an answer without access_token returns false instead.
            try
            {
                var data = new JObject();
                data["login"] = username;
                data["password"] = password;

                var response = await HttpClientExtensions.SendPostAsync(_httpClient, "authenticate", data,
                                                                        "application/json");
                if (response == null)
                    return false;

                if (response.IsSuccessStatusCode)
                {
                    var body = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                    if (!body.ContainsKey("access_token"))
                        return false;

                    // Trimmed so whitespace around the JSON value stays out of the header; setting
                    // it on DefaultRequestHeaders applies the token to every later request.
                    this._accessToken = body.Value<string>("access_token").Trim();
                    _httpClient.DefaultRequestHeaders
                               .Authorization = new AuthenticationHeaderValue("Bearer", this._accessToken);
                    return true;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var error = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                    throw new AuthException(error.Value<string>("message"));
                }

                throw new ApiException(response.StatusCode, await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to authenticate for TTS");
                throw new AuthException(e.Message);
            }
        }

        /// <summary>
        ///     Send a request with the current access token
        /// </summary>
        public async Task SubmitAsync()
        {
            try
            {
                var response = await HttpClientExtensions.SendGetAsync(_httpClient, "submit", "application/json");
                // A null response counts as success and returns quietly.
                if (response == null || response.IsSuccessStatusCode)
                    return;

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var error = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                    throw new RequestException(error.Value<string>("message"));
                }

                throw new ApiException(response.StatusCode, await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                // Logged and not rethrown, so the returned task completes normally on every
                // failure and the caller can't tell a rejected request from an accepted one.
                Log.Error(e, "Unable to submit request for TTS");
            }
        }

        /// <summary>
        ///     Get a list of supported voices
        /// </summary>
        public async Task<List<UserProfile>> GetVoicesAsync()
        {
            try
            {
                var response = await HttpClientExtensions.SendGetAsync(_httpClient, "voices", "application/json");

                // A null response, or a body without a voices key, falls through to the empty list
                // at the end instead of throwing.
                if (response != null)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Caught below and replaced by a new ApiException that keeps only the
                        // message, not the status code.
                        throw new ApiException(response.StatusCode, await response.Content.ReadAsStringAsync());
                    }

                    var json = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                    if (json.ContainsKey("voices"))
                    {
                        var res = json.Value<JArray>("voices");

                        var voices = new List<UserProfile>();

                        using (var enumerator = res.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                var current = enumerator.Current;

                                var voice = new UserProfile
                                {
                                    Id = current.Value<string>("name")
                                };
                                voice.Name = FormatVoiceName(voice.Id);
                                // The language field goes through GetVoiceCode and the code field
                                // through the _voices table; both return their input when it isn't
                                // listed.
                                voice.Language = GetVoiceCode(current.Value<string>("language"));
                                voice.Gender = current.Value<int>("gender");
                                voice.Engine = current.Value<string>("engine");
                                var code = current.Value<string>("code");
                                string outValue;
                                voice.Code = _voices.TryGetValue(code, out outValue) ? outValue : code;

                                voices.Add(voice);
                            }
                        }

                        return voices;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to retrieve voices");
                throw new ApiException(e.Message);
            }

            return new List<UserProfile>();
        }

        /// <summary>
        /// Removes 22k, then _HQ, then turns the remaining underscores into spaces:
        /// Laura_Bella22k_HQ becomes Laura Bella, and removing _HQ before the underscore step keeps
        /// it from ending as Laura Bella HQ. A null id throws, which GetVoicesAsync reports as
        /// ApiException.
        /// </summary>
        private string FormatVoiceName(string id)
        {
            return id.Replace("22k", "").Replace("_HQ", "").Replace("_", " ");
        }

        /// <summary>
        /// Exact, case-sensitive match on the whole string; any unlisted value, including null, is
        /// returned unchanged.
        /// </summary>
        private string GetVoiceCode(string name)
        {
            switch (name)
            {
                case "Alice":
                    return "sa237";
                case "Chantal":
                    return "sa223";
                case "Zeus":
                    return "ss101";
                case "Cosette":
                    return "sa239";
                case "Eva":
                    return "sa284";
                case "Ewa":
                    return "sa285";
                case "Heidi":
                    return "sa213";
                case "Ines":
                    return "sa301";
                case "Laura":
                    return "sa193";
                case "Lea":
                    return "sa194";
                case "Liv":
                    return "sa281";
                case "Tyr":
                    return "sa147";
                case "Laura2":
                    return "sa195";
                case "Zoe":
                    return "sa129";
                case "Anaïs":
                    return "sa352";
                case "Antonella":
                    return "sa297";
                case "Cloe":
                    return "sa271";
                case "Lara":
                    return "sa323";
                case "Marie":
                    return "sa350";
                case "Mathilde":
                    return "sa224";
                case "Mira":
                    return "sa323";
                case "Nora":
                    return "sa196";
                case "Rachel":
                    return "sa130";
                default:
                    return name;
            }
        }

        /// <summary>
        ///     Request the generation of an audio file
        /// </summary>
        public async Task<MemoryStream> SynthesizeAsync(UserProfile voice, string text, int speed, int volume)
        {
            // Every step, including reading voice.Id, is inside the try, so a null voice or a
            // network error reaches the caller as ApiException carrying only the message.
            try
            {
                var data = new JObject();
                data["req_voice"] = voice.Id;
                data["cl_text"] = text;
                // Output format is fixed to an MP3 returned as the response body; speed and volume
                // are sent exactly as given, with no range check here.
                data["cl_format"] = "mp3";
                data["cl_output"] = "file";
                data["cl_speed"] = speed;
                data["cl_vol"] = volume;
                data["cl_bitrate"] = 32768;
                data["cl_audiorate"] = 22050;
                data["cl_env"] = "MP3_22";

                var

                    response = await HttpClientExtensions.SendPostAsync(_httpClient, "swift/speech/convert/file",
                                                                        data, "application/json");

                // A failure status returns null rather than throwing, so callers must check the
                // result before reading it.
                if (response.IsSuccessStatusCode)
                {
                    var result = new MemoryStream();

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        int bytesRead;
                        // Copies the body in 16 KB chunks until ReadAsync returns 0, which marks
                        // its end.
                        var buffer = new byte[16384];
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) >
                               0)
                        {
                            result.Write(buffer, 0, bytesRead);
                        }
                    }

                    // Rewound so the caller reads from the first byte; the caller owns the stream
                    // and disposes it.
                    result.Position = 0;
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to retrieve voices");
                throw new ApiException(e.Message);
            }

            return null;
        }
    }
}

/*
 * Talks to a speech web service through one HttpClient. SignInAsync stores Basic credentials, and
 * AuthenticateAsync trades them for an access token that it installs as the default CereAuth
 * Authorization header, which GetVoicesAsync and SynthesiseTextAsync then rely on. SignInAsync
 * must run first: it sets the credentials every later authentication reuses and it arms a one-shot
 * timer. Each timer tick re-authenticates and re-arms the timer, after an hour on success or a
 * minute on failure. Exceptions are logged and rethrown wrapped, except in RefreshSessionAsync,
 * which only logs them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;
using Serilog;

public class SpeechApiClient : IDisposable
{
    /// <summary>
    /// This is static and is read only in the constructor, so changing it affects only clients
    /// built afterwards.
    /// </summary>
    public static string ApiBaseUrl = "https://api.cerevoice.com/v2/";
    private readonly HttpClient _httpClient;
    private readonly Timer _refreshTimer;
    /// <summary>
    /// 60 × 60 × 1000 ms, the wait before the next re-authentication after a success.
    /// </summary>
    private const int SixtyMinutesInMilliseconds = 3600000;

    /// <summary>
    /// The Base64 user:password pair set by SignInAsync. Every AuthenticateAsync call reuses it,
    /// including the ones made from the timer.
    /// </summary>
    private string _credString;
    private string _accessToken;
    private string _apiAccountId;

    public SpeechApiClient()
    {
        _httpClient = new HttpClient();
        _httpClient.BaseAddress = new Uri(ApiBaseUrl);
        _httpClient.DefaultRequestHeaders.Host = "api.cerevoice.com";
        _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/vnd.cerevoice+json"));

        // With AutoReset false, Elapsed fires once per Start. Every path that should keep
        // refreshing has to call Start again, or the ticks stop.
        _refreshTimer = new Timer { AutoReset = false };
    }

    ~SpeechApiClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
        // Once the handler is detached, a tick that is still pending runs no re-authentication.
        _refreshTimer.Elapsed -= FireAccessTokenRefreshCheck;
    }

    public async Task<bool> SignInAsync(string userName, string password)
    {
        var encoding = Encoding.GetEncoding("iso-8859-1");

        // For example, user "a" and password "b" give the bytes of "a:b", which encode to "YTpi".
        _credString = Convert.ToBase64String(encoding.GetBytes(userName + ":" + password));

        // A failed sign-in returns before the timer is armed, so no re-authentication is
        // scheduled.
        if (!await AuthenticateAsync())
        {
            return false;
        }

        _refreshTimer.Interval = SixtyMinutesInMilliseconds;
        // Removing the handler before adding it keeps a single subscription when SignInAsync is
        // called more than once.
        _refreshTimer.Elapsed -= FireAccessTokenRefreshCheck;
        _refreshTimer.Elapsed += FireAccessTokenRefreshCheck;
        _refreshTimer.Start();

        return true;
    }

    public async Task<bool> AuthenticateAsync()
    {
        var request = "token";

        try
        {
            var headers = new Dictionary<string, string>
                          {
                              {"Authorization", "Basic " + _credString}
                          };

            // The Basic credentials go as a per-request header, not as the client's default
            // Authorization header.
            var response = await HttpPostHelper.SendAsync(_httpClient, request, headers, "POST");

            if (response == null)
            {
                return false;
            }

            if (!response.IsSuccessStatusCode)
            {
                // A 401 raises the body's "error" text, and any other status raises the raw body.
                // The catch below rewraps both.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var errorJson = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                    throw new DataProcessingException(errorJson.Value<string>("error"));
                }

                var reason = await response.Content.ReadAsStringAsync();
                throw new HttpStatusException(response.StatusCode, reason);
            }

            var responseJson = await HttpResponseJsonExtensions.ReadJsonAsync(response);

            // A success without a token returns false rather than throwing.
            if (!responseJson.ContainsKey("access_token"))
            {
                return false;
            }

            _accessToken = responseJson.Value<string>("access_token").Trim();
            // If the "id" key is missing, Trim throws, and the catch turns that into a
            // DataProcessingException.
            _apiAccountId = responseJson.Value<string>("id").Trim();

            // Setting the token on DefaultRequestHeaders makes every later request from this
            // client carry it.
            _httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("CereAuth", _accessToken);

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Authentication with CereVoice Web Service failed");
            // Every failure in the try, including the exceptions thrown above, leaves as a
            // DataProcessingException that keeps only the message.
            throw new DataProcessingException(ex.Message);
        }
    }

    public async Task<List<CereVoice>> GetVoicesAsync()
    {
        var request = "voices.json";

        try
        {
            var response = await HttpPostHelper.SendAsync(_httpClient, request, null, "GET");

            // A null response yields an empty list, not an error.
            if (response == null)
            {
                return new List<CereVoice>();
            }

            if (!response.IsSuccessStatusCode)
            {
                var reason = await response.Content.ReadAsStringAsync();
                throw new HttpStatusException(response.StatusCode, reason);
            }

            var voicesJson = await HttpResponseJsonExtensions.ReadJsonAsync(response);

            if (!voicesJson.ContainsKey("availableVoices"))
            {
                return new List<CereVoice>();
            }

            var availableVoices = voicesJson.Value<JArray>("availableVoices");
            var voices = new List<CereVoice>();

            foreach (var voice in availableVoices)
            {
                var voiceObj = new CereVoice();

                voiceObj.Name = voice.Value<string>("voiceName");
                // Only the exact text "male" gives 0; "female", other text or a missing gender all
                // give 1.
                voiceObj.Gender = voice.Value<string>("gender") == "male" ? 0 : 1;
                voiceObj.Engine = voice.Value<string>("engine");
                voiceObj.Accent = voice.Value<string>("accent");
                voiceObj.AccentCode = voice.Value<string>("accentCode");
                voiceObj.Language = voice.Value<string>("language");
                voiceObj.LanguageIso = voice.Value<string>("languageIso");
                voiceObj.Region = voice.Value<string>("region");
                voiceObj.Country = voice.Value<string>("country");
                voiceObj.CountryIso = voice.Value<string>("countryIso");

                // When sampleRates is an array, the last entry wins: [8000, 16000, 48000] gives
                // 48000. A plain number is used as is.
                if (voice["sampleRates"].Type == JTokenType.Array)
                {
                    var sampleRates = voice["sampleRates"].Children().Values<int>();
                    voiceObj.SampleRate = sampleRates.Last();
                }
                else
                {
                    voiceObj.SampleRate = voice.Value<int>("sampleRates");
                }

                voices.Add(voiceObj);
            }

            return voices;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to retrieve voices list from CereVoice Web Service");
            // Any failure, including a non-success status, is rethrown as a new
            // HttpStatusException built from the message.
            throw new HttpStatusException(ex.Message);
        }
    }

    public async Task<MemoryStream> SynthesiseTextAsync(CereVoice voice, string text)
    {
        var parameters = new Dictionary<string, string>
            {
                { "voiceName", voice.Name },
                { "outputType", "WAV" },
                { "sampleRate", voice.SampleRate.ToString() },
                { "language", voice.LanguageIso },
                { "accent", voice.AccentCode }
            };

        // The voice supplies the name, sample rate, language and accent. The text itself travels
        // in the body.
        var request = "requestspeech.json?" + QueryStringExtensions.ToQueryString(parameters);

        try
        {
            var response = await HttpPostHelper.PostContentAsync(_httpClient, request, text, "text/plain", "audio/wav");

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status returns null instead of throwing, so callers must check the
                // result for null.
                return null;
            }

            var audioStream = new MemoryStream();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var bufferSize = 16384;
                var buffer = new byte[bufferSize];

                int bytesRead;
                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    audioStream.Write(buffer, 0, bytesRead);
                }
            }

            // The stream is rewound so the caller reads the audio from its first byte.
            audioStream.Position = 0;
            return audioStream;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to synthesise text with CereVoice Web Service");
            throw new HttpStatusException(ex.Message);
        }
    }

    #region Token Management

    public async Task RefreshSessionAsync()
    {
        var request = "getnewaccesstoken.json";

        try
        {
            // The timer is stopped and its handler detached first, so no tick starts while the
            // refresh is running.
            _refreshTimer.Elapsed -= FireAccessTokenRefreshCheck;
            _refreshTimer.Stop();

            var response = await HttpPostHelper.SendAsync(_httpClient, request, null, "GET");

            if (response == null)
            {
                return;
            }

            if (response.IsSuccessStatusCode)
            {
                var tokenJson = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                _accessToken = tokenJson.Value<string>("access_token").Trim();
                _httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("CereAuth", _accessToken);

                // On success the handler is re-attached and the next tick is set for an hour
                // later.
                _refreshTimer.Interval = SixtyMinutesInMilliseconds;
                _refreshTimer.Elapsed += FireAccessTokenRefreshCheck;
                _refreshTimer.Start();
                return;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                var responseJson = await HttpResponseJsonExtensions.ReadJsonAsync(response);
                throw new ServiceException(responseJson.Value<string>("error"));
            }

            var reason = await response.Content.ReadAsStringAsync();
            throw new HttpStatusException(response.StatusCode, reason);
        }
        catch (Exception ex)
        {
            // Every failure here, including the exceptions thrown above, is only logged, so this
            // method never passes an exception to its caller.
            Log.Error(ex, "Unable to refresh access token. Expect that requests will start failing!");
        }
    }

    /// <summary>
    /// This async void Elapsed handler re-authenticates with the stored credentials. Because the
    /// timer is one-shot, each outcome below must restart it.
    /// </summary>
    private async void FireAccessTokenRefreshCheck(object sender, ElapsedEventArgs args)
    {
        Log.Debug("Checking whether access token needs to be refreshed");

        try
        {
            if (await AuthenticateAsync())
            {
                _refreshTimer.Interval = SixtyMinutesInMilliseconds;
                _refreshTimer.Start();
            }
            else
            {
                // When authentication returns false, the timer retries after 60000 ms.
                _refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
                _refreshTimer.Start();
            }
        }
        catch (HttpStatusException ex)
        {
            Log.Error(ex, "Something went wrong while trying to refresh the token");
            _refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            _refreshTimer.Start();
        }
        catch (DataProcessingException ex)
        {
            Log.Error(ex, "Something went wrong while processing the token refresh response");
            _refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            _refreshTimer.Start();
        }
    }

    #endregion Token Management
}

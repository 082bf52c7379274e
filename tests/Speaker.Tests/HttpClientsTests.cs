/*
 * The tests cover the HTTP clients (Acapela, SpeechApi, Uberduck and TtsClient) together with
 * QueryStringBuilder, the subscription tier helpers and ApiErrorException. The service client
 * tests sign in with the ServicesCollection pair, check how voice fields are mapped and check that
 * synthesis returns a stream that reads from its start. A test that changes shared or private
 * state, such as the static BaseUrl or the refresh timer, restores or drives that state itself.
 * TtsClientTests and SubscriptionTierTests need no service, so they are outside the collection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acapela;
using Speaker.Helpers;

[Collection("services")]
public class AcapelaClientTests
{
    [Fact]
    public async Task SignsInListsVoicesAndSpeaksTheText()
    {
        using var client = new AcapelaClient();
        Assert.True(await client.Authenticate(ServicesCollection.Login, ServicesCollection.Password));

        var voices = await client.GetVoicesAsync();
        // Single fails on no match or on two matches; the assertions fix how Id, Name, Language,
        // Code and Gender are mapped.
        var scottish = voices.Single(v => v.Id == "English_(Scotland)");
        Assert.Equal("English (Scotland)", scottish.Name);
        Assert.Equal("en-gb-scotland", scottish.Language);
        Assert.Equal("gmw/en-GB-scotland", scottish.Code);
        Assert.Equal(0, scottish.Gender);

        var shortAudio = await client.SynthesizeAsync(scottish, "hi", 100, 100);
        var longAudio = await client.SynthesizeAsync(scottish, "hello there, this sentence is a good deal longer", 100, 100);
        // The short clip must exceed 2000 bytes and the long one three times that, so the audio
        // follows the text.
        Assert.True(shortAudio.Length > 2000 && longAudio.Length > 3 * shortAudio.Length);
        // A nonzero byte rules out a buffer of silence or padding.
        Assert.Contains(longAudio.ToArray(), b => b != 0);
        // Read returning the full length shows the stream is positioned at its start.
        Assert.Equal(shortAudio.Length, shortAudio.Read(new byte[shortAudio.Length]));
    }

    [Fact]
    public async Task RefusedLoginThrowsAuthExceptionAndUnsignedCallsThrowApiException()
    {
        using var client = new AcapelaClient();
        // After the refused login the client holds no token, so the next call throws ApiException.
        var refused = await Assert.ThrowsAsync<AuthException>(() => client.Authenticate(ServicesCollection.Login, "wrong"));
        Assert.Equal("Wrong login or password", refused.Message);
        await Assert.ThrowsAsync<ApiException>(() => client.GetVoicesAsync());
    }

    [Fact]
    public async Task UnreachableServiceGivesNoToken()
    {
        // BaseUrl is static and shared by every AcapelaClient, so it is restored in finally;
        // loopback port 9 gives a refused connection, and Authenticate returns false rather than
        // throwing.
        var saved = AcapelaClient.BaseUrl;
        AcapelaClient.BaseUrl = "http://127.0.0.1:9/api/";
        try
        {
            using var client = new AcapelaClient();
            Assert.False(await client.Authenticate(ServicesCollection.Login, ServicesCollection.Password));
        }
        finally
        {
            AcapelaClient.BaseUrl = saved;
        }
    }
}

[Collection("services")]
public class SpeechApiClientTests
{
    [Fact]
    public async Task SignsInListsVoicesSpeaksAWavAndRefreshes()
    {
        using var client = new SpeechApiClient();
        Assert.True(await client.SignInAsync(ServicesCollection.Login, ServicesCollection.Password));

        var voices = await client.GetVoicesAsync();
        var voice = voices.Single(v => v.Name == "English_(America)");
        Assert.Equal(22050, voice.SampleRate);
        Assert.Equal("en_US", voice.Locale);
        Assert.Equal(0, voice.Gender);

        var audio = await client.SynthesiseTextAsync(voice, "good morning");
        // Reading four bytes moves the stream, but MemoryStream.ToArray copies the whole buffer
        // whatever the position.
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(new System.IO.BinaryReader(audio).ReadBytes(4)));
        var wav = audio.ToArray();
        // Offset 24 of a canonical WAV header holds the sample rate as a little-endian Int32, so
        // it must match the voice's 22050.
        Assert.Equal(22050, BitConverter.ToInt32(wav, 24));
        Assert.True(wav.Length > 10000);

        // The timer's refresh signs in again: the next calls carry the new token that the stand-in issued.
        var httpClient = typeof(SpeechApiClient).GetField("_httpClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // The private HttpClient's default headers show which token each call carries, and the
        // private timer shows whether refreshing goes on.
        var headers = ((HttpClient)httpClient.GetValue(client)).DefaultRequestHeaders;
        var timer = (System.Timers.Timer)typeof(SpeechApiClient).GetField("_refreshTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client);
        var token = headers.Authorization.Parameter;
        // A new sign-in must replace the CereAuth token on the shared headers, and a later call
        // must still succeed with it.
        Assert.True(await client.AuthenticateAsync());
        Assert.Equal("CereAuth", headers.Authorization.Scheme);
        Assert.NotEqual(token, headers.Authorization.Parameter);
        Assert.NotEmpty(await client.GetVoicesAsync());

        // RefreshSessionAsync puts the new token on the next calls and the timer goes on refreshing.
        token = headers.Authorization.Parameter;
        await client.RefreshSessionAsync();
        Assert.NotEqual(token, headers.Authorization.Parameter);
        Assert.True(timer.Enabled);

        // A timed refresh that fails (the password is refused now) is tried again a minute later.
        await Assert.ThrowsAsync<DataProcessingException>(() => client.SignInAsync(ServicesCollection.Login, "wrong"));
        // A 50 ms interval makes the timer fire almost at once; the loop polls up to 50 times, 100
        // ms apart, until the interval changes, and the failed refresh must leave it enabled at
        // 60000 ms.
        timer.Interval = 50;
        for (var i = 0; i < 50 && timer.Interval == 50; i++)
        {
            await Task.Delay(100);
        }
        Assert.True(timer.Enabled && timer.Interval == 60000, $"{timer.Enabled} {timer.Interval}");
    }

    [Fact]
    public async Task RefusedSignInAndUnsignedCallsThrow()
    {
        using var client = new SpeechApiClient();
        // A refused sign-in throws with the service's message, and unsigned calls then fail with
        // HttpStatusException.
        var refused = await Assert.ThrowsAsync<DataProcessingException>(() => client.SignInAsync(ServicesCollection.Login, "wrong"));
        Assert.Equal("Wrong username or password", refused.Message);
        await Assert.ThrowsAsync<HttpStatusException>(() => client.GetVoicesAsync());
    }
}

[Collection("services")]
public class UberduckClientTests
{
    [Fact]
    public async Task ListsVoicesWithTheirDatesAndSpeaks()
    {
        using var client = new UberduckClient(ServicesCollection.Login, ServicesCollection.Password);
        var voices = await client.GetVoices();
        var german = voices.Single(v => v.Category == "gmw" && v.Name == "de");
        Assert.Equal("de", german.LanguageCode);
        // Created and LastUpdated are numbers, and the last update must not come before creation.
        Assert.True(german.Created > 0 && german.LastUpdated >= german.Created);
        Assert.Equal(5, german.Score);
        Assert.Equal(new[] { "de", "male" }, german.Tags);
        // GetVoices(3) must drop exactly three voices, en-US among them.
        var scored = await client.GetVoices(3);
        Assert.Equal(voices.Count - 3, scored.Count);
        Assert.DoesNotContain(scored, v => v.Name == "en-US");

        var audio = await client.SynthesizeSpeechAsync(german, "guten Tag");
        Assert.True(audio.Length > 10000);
        Assert.Equal(audio.Length, audio.Read(new byte[audio.Length]));
    }

    [Fact]
    public async Task WrongSecretGetsNoAudio()
    {
        using var client = new UberduckClient(ServicesCollection.Login, "wrong");
        var voice = (await client.GetVoices()).First();
        // A wrong secret still lists voices, but synthesis returns null instead of throwing.
        Assert.Null(await client.SynthesizeSpeechAsync(voice, "hello"));
    }
}

public class TtsClientTests
{
    /// <summary>The hidden URLs are relative: the request itself is refused, and TtsException carries its message.</summary>
    [Fact]
    public async Task HiddenUrlsEndInTtsException()
    {
        using var http = new HttpClient();
        // The expected message is produced by sending the same Module.q URL through a plain
        // HttpClient; both TtsClient calls must wrap that message in TtsException.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(
            () => http.SendAsync(new HttpRequestMessage(HttpMethod.Post, Module.q<string>(-1317248059))));
        var client = new TtsClient("key", "token");
        Assert.Equal(refused.Message, (await Assert.ThrowsAsync<TtsException>(() => client.GetVoicesAsync())).Message);
        Assert.Equal(refused.Message, (await Assert.ThrowsAsync<TtsException>(
            () => client.DownloadAudioAsync(new NamedItem { Name = "voice" }, "hello"))).Message);
    }

    [Fact]
    public void QueryStringSeparatesThePairs()
    {
        var query = new System.Collections.Generic.Dictionary<string, string> { { "voice", "Anna B" }, { "rate", "22050" } };
        // The space becomes + and the pairs are joined by & in the dictionary's insertion order.
        Assert.Equal("voice=Anna+B&rate=22050", QueryStringBuilder.ToQueryString(query));
    }
}

public class SubscriptionTierTests
{
    [Fact]
    public void TierCodesRoundTripAndLabelsAreGiven()
    {
        // For every tier, GetTierCode followed by ParseTier gives the tier back, so no two tiers
        // share a code.
        foreach (SubscriptionTier tier in Enum.GetValues<SubscriptionTier>())
        {
            Assert.Equal(tier, tier.GetTierCode().ParseTier());
        }
        Assert.Equal("Twitch Prime", SubscriptionTier.Prime.GetTierLabel());
        Assert.Equal("Tier 1", SubscriptionTier.Tier1.GetTierLabel());
        Assert.Equal("Tier 2", SubscriptionTier.Tier2.GetTierLabel());
        Assert.Equal("Tier 3", SubscriptionTier.Tier3.GetTierLabel());
    }

    [Fact]
    public void ApiErrorExceptionReadsTheRateLimitHeaders()
    {
        // Reset is read as Unix seconds and turned into a DateTimeOffset.
        var response = new HttpResponseMessage(HttpStatusCode.TooManyRequests);
        response.Headers.Add("Ratelimit-Limit", "800");
        response.Headers.Add("Ratelimit-Remaining", "0");
        response.Headers.Add("Ratelimit-Reset", "1700000000");
        var error = new ApiErrorException(response).Error;
        Assert.Equal(800, error.Limit);
        Assert.Equal(0, error.Remaining);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000), error.Reset);

        // A 400 response without those headers makes the constructor throw a plain Exception.
        Assert.Throws<Exception>(() => new ApiErrorException(new HttpResponseMessage(HttpStatusCode.BadRequest)));
    }
}

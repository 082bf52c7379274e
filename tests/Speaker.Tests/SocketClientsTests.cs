/*
 * Drives StreamElementsClient and SocketClient against the services app. Each test subscribes to
 * every client event, turns each raised event into a line of text in a Raised queue, and asserts
 * the lines in the order they arrive. Server-side events are injected by posting JSON to an emit
 * endpoint, and the test then waits on the queue for at most ten seconds per line. A line only
 * comes out after it was raised, so reading a marker or a later expected line also proves that
 * nothing came before it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;

/// <summary>What a client raised, in order, as text; Next waits for the next one.</summary>
public class Raised
{
    /// <summary>
    /// Unbounded, so TryWrite in Add never fails and a handler never blocks; lines come out in the
    /// order they were written.
    /// </summary>
    private readonly Channel<string> seen = Channel.CreateUnbounded<string>();

    public void Add(string text) => seen.Writer.TryWrite(text);

    /// <summary>
    /// Waits for the next line; if none comes within ten seconds, WaitAsync throws TimeoutException
    /// and the test fails.
    /// </summary>
    public async Task<string> Next() => await seen.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));

    /// <summary>
    /// EnsureSuccessStatusCode throws on a non-success status, so a rejected emit fails the test at
    /// once instead of leaving the next read to time out.
    /// </summary>
    public static async Task Post(string url, string json)
    {
        using var http = new HttpClient();
        (await http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
    }
}

[Collection("services")]
public class StreamElementsClientTests
{
    private readonly ServicesFixture services;
    private readonly Raised raised = new Raised();

    public StreamElementsClientTests(ServicesFixture services) => this.services = services;

    /// <summary>
    /// Every event appends one line to raised, and the line formats are what the tests compare
    /// against, so changing a format here means changing the expected strings too. Without
    /// arguments the client gets an empty OAuthToken and the services app's streamelements path as
    /// its base URL.
    /// </summary>
    private StreamElementsClient NewClient(OAuthToken token = null, string baseUrl = null)
    {
        var client = new StreamElementsClient("test", new List<string> { "channel:read" }, token ?? new OAuthToken(),
            baseUrl ?? services.HttpUrl + "streamelements/");
        client.TokenChanged += (s, t) => raised.Add("token " + t.AccessToken + " " + t.RefreshToken);
        client.ErrorNotified += (s, e) => raised.Add("error " + e.Title + "|" + e.Message + "|" + e.IsError);
        client.StatusChanged += (s, url) => raised.Add("status " + url);
        client.Authenticated += (s, e) => raised.Add("authenticated");
        client.Unauthorized += (s, e) => raised.Add("unauthorized");
        client.ClosedWithStatus += (s, status) => raised.Add("closed " + status);
        client.EventReceived += (s, e) => raised.Add("event " + e.Kind + " " + e.Payload.Username + " " + e.Payload.Amount + " " + e.Payload.Currency);
        client.DataReceived += (s, e) => raised.Add("data " + e.Kind + " " + e.Data.Username + " " + e.Data.Amount);
        client.AckReceived += (s, e) => raised.Add("ack " + e.Data.Sender + " " + e.Data.Tier);
        return client;
    }

    /// <summary>
    /// The next line must be a token line; after splitting on spaces, [0] is "token", [1] the
    /// access token and [2] the refresh token.
    /// </summary>
    private async Task<string[]> Token()
    {
        var text = await raised.Next();
        Assert.StartsWith("token ", text);
        return text.Split(' ');
    }

    private Task Emit(string json) => Raised.Post(services.HttpUrl + "streamelements/emit", json);

    /// <summary>Connects and authenticates; the token the connect got.</summary>
    private async Task<string[]> Connect(StreamElementsClient client)
    {
        // A successful connect raises the token line first and only then the status line with the
        // socket URL, so a change in that order fails here.
        Assert.True(await client.ConnectAsync());
        var token = await Token();
        Assert.Equal("status " + StreamElementsClient.RealtimeSocketUrl, await raised.Next());
        await client.AuthenticateAsync();
        Assert.Equal("authenticated", await raised.Next());
        return token;
    }

    private async Task Disconnect(StreamElementsClient client)
    {
        // IsConnected is checked only after the closed line with NormalClosure has been read.
        client.Disconnect();
        Assert.Equal("closed " + WebSocketCloseStatus.NormalClosure, await raised.Next());
        Assert.False(client.IsConnected);
    }

    [Fact]
    public async Task FetchTokenAsyncGetsARefreshableToken()
    {
        var client = NewClient();
        Assert.True(await client.FetchTokenAsync());
        var token = await Token();
        // Both tokens the service issues are 32 characters long.
        Assert.Equal(32, token[1].Length);
        Assert.Equal(32, token[2].Length);
    }

    [Fact]
    public async Task RenewTokenAsyncTradesTheRefreshTokenForANewAccessToken()
    {
        var client = NewClient();
        await client.FetchTokenAsync();
        var first = await Token();
        Assert.True(await client.RenewTokenAsync());
        var renewed = await Token();
        // Renewal replaces only the access token; the refresh token stays the same.
        Assert.NotEqual(first[1], renewed[1]);
        Assert.Equal(first[2], renewed[2]);
    }

    [Fact]
    public async Task RefusedOrUnreachableTokenServiceIsNotified()
    {
        // The service refuses the refresh token "unknown", which shows as the "No token was
        // returned" error, not as a network failure.
        var refused = NewClient(new OAuthToken { AccessToken = "old", RefreshToken = "unknown" });
        Assert.False(await refused.RenewTokenAsync());
        Assert.Equal("error StreamElements|No token was returned|True", await raised.Next());

        // The same token sent to an address the test expects nothing to answer on gives a
        // different error message.
        var unreachable = NewClient(new OAuthToken { AccessToken = "old", RefreshToken = "unknown" }, "http://127.0.0.1:9/");
        Assert.False(await unreachable.RenewTokenAsync());
        Assert.Equal("error StreamElements|Unable to refresh the token|True", await raised.Next());

        // A client with an empty token has to fetch one first; when that fails, ConnectAsync
        // returns false. Only the start of the error line is checked, so the message part can
        // vary.
        var noToken = NewClient(baseUrl: "http://127.0.0.1:9/");
        Assert.False(await noToken.ConnectAsync());
        Assert.StartsWith("error Connection error: |", await raised.Next());
        Assert.False(noToken.IsConnected);
    }

    [Fact]
    public async Task ReconnectWithoutATokenStopsBeforeTheTokenService()
    {
        var client = NewClient(baseUrl: "http://127.0.0.1:9/");
        // With isReconnect true and no token, ConnectAsync fails without raising anything: the
        // marker added right after is the very next line, so no error or token line came before
        // it.
        Assert.False(await client.ConnectAsync(isReconnect: true));
        raised.Add("end");
        Assert.Equal("end", await raised.Next());
    }

    [Fact]
    public async Task ConnectsAuthenticatesAndDisconnects()
    {
        var client = NewClient();
        await Connect(client);
        // A second ConnectAsync on a connected client returns true and raises nothing, since the
        // closed line from Disconnect must be the next one read.
        Assert.True(await client.ConnectAsync());
        await Disconnect(client);
    }

    [Fact]
    public async Task ReconnectRenewsTheTokenAndClearTokenStateMakesTheNextConnectFetchANewOne()
    {
        var client = NewClient();
        var first = await Connect(client);
        await Disconnect(client);
        // Connecting again after a disconnect renews the token: the refresh token stays and the
        // access token changes.
        var renewed = await Connect(client);
        Assert.Equal(first[2], renewed[2]);
        Assert.NotEqual(first[1], renewed[1]);
        await Disconnect(client);

        // After ClearTokenState the next connect fetches a new token, so even the refresh token
        // differs from the first one.
        client.ClearTokenState();
        var fetched = await Connect(client);
        Assert.NotEqual(first[2], fetched[2]);
        await Disconnect(client);
    }

    [Fact]
    public async Task ClearedTokenIsExpiredAndUnauthorized()
    {
        OAuthToken token = null;
        var client = NewClient();
        // Keeps the OAuthToken object the client raised, so it can be inspected after
        // ClearTokenState.
        client.TokenChanged += (s, t) => token = t;
        await Connect(client);
        Assert.True(token.ExpiresAt > DateTimeOffset.Now.AddMinutes(50));

        client.ClearTokenState();
        // The same object now has an expiry in the past, so ClearTokenState changes the token
        // already handed out. It raises no token line either, or the next line read would not be
        // "unauthorized".
        Assert.True(token.ExpiresAt <= DateTimeOffset.Now);
        await client.AuthenticateAsync();
        Assert.Equal("unauthorized", await raised.Next());
        await Disconnect(client);
    }

    [Fact]
    public async Task UnreachableSocketClosesAndConnectFails()
    {
        var saved = StreamElementsClient.RealtimeSocketUrl;
        // RealtimeSocketUrl is static and shared by every client in the collection, so it is
        // restored in finally even when an assertion throws.
        StreamElementsClient.RealtimeSocketUrl = "wss://127.0.0.1:9/socket.io/?EIO=3&transport=websocket";
        try
        {
            var client = NewClient();
            Assert.False(await client.ConnectAsync());
            // The token is still fetched before the socket is tried. The close is then reported
            // with InternalServerError, with no status line in between.
            await Token();
            Assert.Equal("closed " + WebSocketCloseStatus.InternalServerError, await raised.Next());
            Assert.False(client.IsConnected);
        }
        finally
        {
            StreamElementsClient.RealtimeSocketUrl = saved;
        }
    }

    [Fact]
    public async Task EventsOfEachProviderReachTheirHandlers()
    {
        var client = NewClient();
        await Connect(client);

        // Provider and type are matched without regard to case: a twitch tip raises EventReceived,
        // while a cheer raises DataReceived with kind tip.
        await Emit("{\"provider\":\"twitch\",\"type\":\"tip\",\"data\":{\"username\":\"ann\",\"amount\":5.5,\"currency\":\"EUR\"}}");
        Assert.Equal("event tip ann 5.5 EUR", await raised.Next());
        await Emit("{\"provider\":\"Twitch\",\"type\":\"CHEER\",\"data\":{\"username\":\"bob\",\"amount\":100}}");
        Assert.Equal("data tip bob 100", await raised.Next());

        // For youtube, TEST becomes kind test on EventReceived and tiplike becomes TIPLIKE on
        // DataReceived. The trailing space shows that the currency is null or empty when the JSON
        // has none.
        await Emit("{\"provider\":\"youtube\",\"type\":\"TEST\",\"data\":{\"username\":\"yt\",\"amount\":1}}");
        Assert.Equal("event test yt 1 ", await raised.Next());
        await Emit("{\"provider\":\"youtube\",\"type\":\"tiplike\",\"data\":{\"username\":\"yt2\",\"amount\":2}}");
        Assert.Equal("data TIPLIKE yt2 2", await raised.Next());

        // For trovo, both test and tiplike map to kind subscriber, and anonsubscriber raises
        // AckReceived with the sender and tier fields.
        await Emit("{\"provider\":\"trovo\",\"type\":\"test\",\"data\":{\"username\":\"tr\",\"amount\":3}}");
        Assert.Equal("event subscriber tr 3 ", await raised.Next());
        await Emit("{\"provider\":\"trovo\",\"type\":\"tiplike\",\"data\":{\"username\":\"tr2\",\"amount\":4}}");
        Assert.Equal("data subscriber tr2 4", await raised.Next());
        await Emit("{\"provider\":\"trovo\",\"type\":\"anonsubscriber\",\"data\":{\"sender\":\"anon\",\"tier\":\"1000\"}}");
        Assert.Equal("ack anon 1000", await raised.Next());

        // None of the next four emits raises a line: an unknown provider, a type with no handler,
        // an empty type, and a tip whose amount is an empty string. The line for "last" being read
        // next proves it.
        await Emit("{\"provider\":\"facebook\",\"type\":\"test\",\"data\":{\"username\":\"fb\"}}");
        await Emit("{\"provider\":\"twitch\",\"type\":\"follow\",\"data\":{\"username\":\"f\"}}");
        await Emit("{\"provider\":\"twitch\",\"type\":\"\",\"data\":{\"username\":\"none\"}}");
        await Emit("{\"provider\":\"twitch\",\"type\":\"tip\",\"data\":{\"username\":\"blank\",\"amount\":\"\"}}");
        await Emit("{\"provider\":\"twitch\",\"type\":\"tip\",\"data\":{\"username\":\"last\",\"amount\":1}}");
        Assert.Equal("event tip last 1 ", await raised.Next());
        await Disconnect(client);
    }

    [Fact]
    public async Task PingTimerSendsTheEngineIoPing()
    {
        var client = NewClient();
        await Connect(client);
        // Subscribed only after Connect, so messages sent while connecting and authenticating are
        // not recorded.
        client.MessageSent += (s, text) => raised.Add("sent " + text);
        // An Engine.IO open packet (type 0) with a 100 ms ping interval starts the client's ping
        // timer, which should soon send the ping packet "2".
        await client.HandlePacketAsync("0{\"sid\":\"s\",\"upgrades\":[],\"pingInterval\":100,\"pingTimeout\":5000}");
        Assert.Equal("sent 2", await raised.Next());
        client.Disconnect();
    }
}

[Collection("services")]
public class StreamlabsSocketClientTests
{
    private readonly ServicesFixture services;
    private readonly Raised raised = new Raised();

    public StreamlabsSocketClientTests(ServicesFixture services) => this.services = services;

    /// <summary>
    /// Every event becomes a line. The query given to SetEndpointPath decides whether the services
    /// app accepts the socket, as the refused test shows.
    /// </summary>
    private SocketClient NewClient(string query)
    {
        var client = new SocketClient();
        client.Connected += (s, data) => raised.Add("connected " + data);
        client.Disconnected += (s, status) => raised.Add("disconnected " + status);
        client.EventReceived += (s, e) => raised.Add("donation " + e.Payload.Name + " " + e.Payload.Amount + " " + e.Payload.Currency);
        client.ItemReceived += (s, e) => raised.Add("merch " + e.Payload.Name + " " + e.Payload.Product);
        client.AckReceived += (s, e) => raised.Add("follow " + e.Payload.Id + " " + e.Payload.Name);
        client.SetEndpointPath(query);
        return client;
    }

    private Task Emit(string json) => Raised.Post(services.HttpUrl + "streamlabs/emit", json);

    [Fact]
    public async Task ConnectsWithTheTokenAndDisconnects()
    {
        // With the token in the query the server accepts the socket, and Connected carries 1000.
        var client = NewClient("?token=socket-token&EIO=3&transport=websocket");
        Assert.True(await client.ConnectAsync());
        Assert.Equal("connected 1000", await raised.Next());
        Assert.True(client.IsAlive);

        client.Disconnect();
        Assert.Equal("disconnected " + WebSocketCloseStatus.NormalClosure, await raised.Next());
        Assert.False(client.IsAlive);
    }

    [Fact]
    public async Task RefusedEndpointFailsTheConnect()
    {
        // Without a token the server refuses: ConnectAsync returns false and Disconnected reports
        // InternalServerError.
        var client = NewClient("?EIO=3&transport=websocket");
        Assert.False(await client.ConnectAsync());
        Assert.Equal("disconnected " + WebSocketCloseStatus.InternalServerError, await raised.Next());
        Assert.False(client.IsAlive);
    }

    [Fact]
    public async Task DonationsMerchAndFollowsReachTheirHandlers()
    {
        var client = NewClient("?token=socket-token&EIO=3&transport=websocket");
        await client.ConnectAsync();
        Assert.Equal("connected 1000", await raised.Next());

        // One message array with two donations raises one event per entry, in array order; an
        // amount given as the string "13.37" prints the same as a number would.
        await Emit("{\"type\":\"donation\",\"for\":\"streamlabs\",\"message\":[{\"name\":\"ann\",\"amount\":\"13.37\",\"currency\":\"USD\"},{\"name\":\"bob\",\"amount\":2,\"currency\":\"EUR\"}]}");
        Assert.Equal("donation ann 13.37 USD", await raised.Next());
        Assert.Equal("donation bob 2 EUR", await raised.Next());
        // The type matches regardless of case, and a message with no "for" field is still
        // accepted.
        await Emit("{\"type\":\"Donation\",\"message\":[{\"name\":\"cy\",\"amount\":1,\"currency\":\"GBP\"}]}");
        Assert.Equal("donation cy 1 GBP", await raised.Next());
        await Emit("{\"type\":\"merch\",\"for\":\"streamlabs\",\"message\":[{\"name\":\"dee\",\"product\":\"mug\"}]}");
        Assert.Equal("merch dee mug", await raised.Next());
        await Emit("{\"type\":\"follow\",\"for\":\"twitch_account\",\"message\":[{\"id\":\"42\",\"name\":\"eve\"}]}");
        Assert.Equal("follow 42 eve", await raised.Next());

        // None of the next four emits raises an event: a follow for youtube_account, a donation
        // for twitch_account, a follow for streamlabs, and a donation whose amount is an empty
        // string. The "last" donation being read next proves it.
        await Emit("{\"type\":\"follow\",\"for\":\"youtube_account\",\"message\":[{\"id\":\"43\",\"name\":\"yt\"}]}");
        await Emit("{\"type\":\"donation\",\"for\":\"twitch_account\",\"message\":[{\"name\":\"tw\"}]}");
        await Emit("{\"type\":\"follow\",\"for\":\"streamlabs\",\"message\":[{\"id\":\"44\",\"name\":\"sl\"}]}");
        await Emit("{\"type\":\"donation\",\"message\":[{\"name\":\"blank\",\"amount\":\"\",\"currency\":\"USD\"}]}");
        await Emit("{\"type\":\"donation\",\"message\":[{\"name\":\"last\",\"amount\":1,\"currency\":\"USD\"}]}");
        Assert.Equal("donation last 1 USD", await raised.Next());
        client.Disconnect();
    }

    [Fact]
    public async Task PingWaitingForTheLockWhileTheSocketClosesDoesNotThrow()
    {
        var client = NewClient("?token=socket-token&EIO=3&transport=websocket");
        await client.ConnectAsync();
        Assert.Equal("connected 1000", await raised.Next());
        Task ping = null;
        // Runs inside the first SendAsync. It starts a second ping, which by the test's name waits
        // for the send lock, and then disconnects while that ping waits. The null check stops the
        // second send's own MessageSent from starting a third.
        client.MessageSent += (s, text) =>
        {
            if (ping == null)
            {
                ping = client.SendAsync("2");
                client.Disconnect();
            }
        };
        await client.SendAsync("2");
        Assert.Equal("disconnected " + WebSocketCloseStatus.NormalClosure, await raised.Next());
        // Awaiting the second ping rethrows anything it threw, so reaching the next line means it
        // ended without an exception.
        await ping;
        Assert.False(client.IsAlive);
    }
}

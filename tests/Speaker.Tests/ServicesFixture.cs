/*
 * Starts one services app on ports picked at start-up, reads back its HTTP and HTTPS addresses,
 * and stores URLs built from them in static client settings, so every client created later talks
 * to this app.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using StandIn;

/// <summary>Starts the stand-in services on free ports and points the clients' settings at them.</summary>
public class ServicesFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; }
    public string HttpUrl { get; private set; }
    public string WssUrl { get; private set; }

    public async Task InitializeAsync()
    {
        // With both ports given as 0, the real URLs are known only after StartAsync returns.
        App = StandInServices.Build("--HttpPort", "0", "--WssPort", "0");
        await App.StartAsync();
        var addresses = StandInServices.Addresses(App);
        HttpUrl = addresses.First(a => a.StartsWith("http:")) + "/";
        // The socket URL reuses the HTTPS address with its scheme swapped to wss.
        WssUrl = addresses.First(a => a.StartsWith("https:")).Replace("https:", "wss:") + "/";
        Acapela.AcapelaClient.BaseUrl = HttpUrl + "api/";
        SpeechApiClient.ApiBaseUrl = HttpUrl + "v2/";
        UberduckClient.BaseUrl = HttpUrl;
        StreamElementsClient.RealtimeSocketUrl = WssUrl + "streamelements/socket.io/?EIO=3&transport=websocket";
        SocketClient.ServerUrl = WssUrl + "streamlabs/socket.io/";
    }

    public Task DisposeAsync() => App.StopAsync();
}

/// <summary>
/// Every class in the "services" collection shares this one fixture, and xUnit runs them one after
/// another, so tests that change static settings don't overlap.
/// </summary>
[CollectionDefinition("services")]
public class ServicesCollection : ICollectionFixture<ServicesFixture>
{
    public const string Login = "demo", Password = "demo-secret";
}

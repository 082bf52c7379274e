/*
 * MessageLoop drains the channel until it is completed and empty. It raises MessageReceived before
 * ProcessEvent for each message. SendPing sends a PING with a fixed nonce.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System.Threading.Channels;
using System.Threading.Tasks;

/// <summary>
/// Reads the queued PubSub messages and sends the keep-alive ping.
/// </summary>
public partial class PubSubClient
{
    private async Task MessageLoop()
    {
        while (await messageChannel.Reader.WaitToReadAsync())
        {
            if (messageChannel.Reader.TryRead(out var message))
            {
                OnMessageReceived(message.Payload);
                ProcessEvent(message);
            }
        }
    }
    protected async Task SendPing()
    {
        var json = new JObject();
        json["type"] = "PING";
        json["nonce"] = "PLACEHOLDER";
        SendJson(json);
    }
}

/*
 * Every 5 seconds while the socket is alive and not cancelled, HeartbeatLoop pings. It does so if
 * more than 3 minutes have passed since lastOpenedAt, and then restarts that clock, or else if 30
 * seconds have passed with no message. A failed ping closes the socket and ends the loop.
 * PingAsync waits at most 5 seconds for pongSource.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public partial class PubSubClient
{
	private async Task HeartbeatLoop()
	{
		CancellationToken token = cancellation.Token;
		while (socket != null && socket.IsAlive && !token.IsCancellationRequested)
		{
			if (DateTime.UtcNow > lastOpenedAt.AddMinutes(3d))
			{
				if (!await PingAsync())
				{
					CloseSocket();
					return;
				}
				lastOpenedAt = DateTime.UtcNow;
			}
			else if (DateTime.UtcNow > lastMessageAt.AddSeconds(30d))
			{
				if (!await PingAsync())
				{
					CloseSocket();
					return;
				}
			}
			try
			{
				await Task.Delay(5000, token).ConfigureAwait(false);
			}
			catch (TaskCanceledException)
			{
				return;
			}
		}
	}

	private async Task<bool> PingAsync()
	{
		if (!pingEnabled)
		{
			return true;
		}
		// The source is created before the ping is sent, so a quick pong can complete it.
		pongSource = new TaskCompletionSource<bool>();
		await SendPing();
		using (CancellationTokenSource timeoutSource = new CancellationTokenSource())
		{
			Task<bool> pongTask = pongSource.Task;
			Task completed = await Task.WhenAny(new Task[]
			{
				pongTask,
				Task.Delay(5000, timeoutSource.Token)
			});
			if (completed != pongTask)
			{
				Log.Debug("");
				return false;
			}
			Log.Verbose("");
			timeoutSource.Cancel();
			pongSource = null;
		}
		return true;
	}
}

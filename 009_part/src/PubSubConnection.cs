using System.Threading;
using System.Threading.Tasks;

public partial class PubSubConnection
{
	private async Task HeartbeatLoop()
	{
		CancellationToken token = cancellationSource.Token;
		while (socket != null && socket.IsAlive && !token.IsCancellationRequested)
		{
			if (Clock.Now() > lastOpenedAt.AddMinutes(3d))
			{
				if (!await PingAsync())
				{
					CloseSocket();
					return;
				}
				lastOpenedAt = Clock.Now();
			}
			else if (Clock.Now() > lastMessageAt.AddSeconds(30d))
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

	private async Task<bool> TimedReceive()
	{
		if (!pingEnabled)
		{
			return true;
		}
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
				Logger.Debug("");
				return false;
			}
			Logger.Verbose("");
			timeoutSource.Cancel();
			pongSource = null;
		}
		return true;
	}
}

/*
 * Runs the queue worker loop and ends it after connecting the cloud engines. The loop takes one
 * item per pass while not busy or paused, then waits 100 ms. Once cancellation is requested, it
 * stops any speaking engine and returns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public partial class VoiceManager
{
    public async Task EnumerateVoicesAsync()
    {
        foreach (var pair in engines)
        {
            CloudSpeaker cloudSpeaker = pair.Value as CloudSpeaker;
            if (cloudSpeaker != null)
            {
                await cloudSpeaker.ConnectAsync();
                continue;
            }
            CloudVoiceSpeaker cloudVoiceSpeaker = pair.Value as CloudVoiceSpeaker;
            if (cloudVoiceSpeaker != null)
                await cloudVoiceSpeaker.InitializeAsync();
        }
        // Join blocks the caller until the loop sees the cancellation, up to one 100 ms wait plus
        // any item in progress. After this the queue is no longer consumed.
        cancellation.Cancel();
        worker.Join();
    }

    //Consumes the speech queue
    private async Task ConsumeQueueAsync(CancellationTokenSource cancellation)
    {
        while (true)
        {
            if (!isBusy && !pausedSignal.IsSet && !_queue.IsEmpty)
            {
                if (_queue.TryDequeue(out SpeechItem result))
                    await ProcessRequestAsync(result);
            }
            if (cancellation.IsCancellationRequested)
            {
                RefreshVoices();
                return;
            }
            Task.Delay(100).Wait();
        }
    }
}

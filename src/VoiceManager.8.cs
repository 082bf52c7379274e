using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public partial class VoiceManager
{
    public async Task EnumerateVoicesAsync()
    {
        foreach (var voiceInfo in voiceInfos)
        {
            CloudSpeaker cloudSpeaker = voiceInfo.Value as CloudSpeaker;
            if (cloudSpeaker != null)
            {
                await cloudSpeaker.ConnectAsync();
                continue;
            }
            CloudVoiceSpeaker cloudVoiceSpeaker = voiceInfo.Value as CloudVoiceSpeaker;
            if (cloudVoiceSpeaker != null)
                await cloudVoiceSpeaker.InitializeAsync();
        }
        cancellation.Cancel();
        worker.Join();
    }

    //Consumes the speech queue
    private async Task SubmitQueue(CancellationTokenSource cancellation)
    {
        while (true)
        {
            if (!_dAmGwNZAA6woG3up1lL3YPQgKLF && !resumeSignal.IsSet && !_queue.IsEmpty)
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

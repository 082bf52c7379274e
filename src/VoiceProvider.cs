using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using SpeechClient = TtsClient;
using TtsMonsterVoice = NamedItem;

internal class VoiceProvider : VoicePlayer
{
    private string _apiKey;
    private string _apiSecret;
    private readonly SpeechClient _client;
    // Voice list
    private List<TtsMonsterVoice> _voices;

    public VoiceProvider(string apiKey, string apiSecret)
    {
        _apiKey = apiKey;
        _apiSecret = apiSecret;
        _client =
            new SpeechClient(_apiKey, _apiSecret);
        currentVoiceType = VoiceType.TtsMonster;
    }

    /// <summary>
    /// Get voice list from the service, sorted by name
    /// </summary>
    public override async Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        _voices = await _client.GetVoicesAsync().ConfigureAwait(false);
        var id = new List<VoiceProfile2>();

        id.AddRange(_voices.Select(b => new VoiceProfile2(b))
            .OrderBy(b => b.VoiceName));

        return id;
    }

    /// <summary>
    /// Synthesize and play the item
    /// </summary>
    public override void Speak(SpeechItem b)
    {
        SynthesizeAsync(b).Wait();
    }

    internal async Task SynthesizeAsync(SpeechItem b)
    {
        var by = b.VoiceSource as TtsMonsterVoice;

        b.Priority = b.Text.Length;

        var stream = await _client.DownloadAudioAsync(by, b.Text);

        var @is = stream.ToArray();

        var id = new WaveFormat(32000, 16, 1);
        var @in = new BufferedWaveProvider(id)
        {
            BufferLength = @is.Length,
            ReadFully = false
        };

        @in.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

        b.AudioFormat = id;

        stream.Dispose();

        b.AudioData = @is;

        StartPlayback(@in, VoiceType.TtsMonster, b.ParentId, b.Volume);
    }
}

/*
 * Speaks text through a TtsClient built from an API key and secret. GetVoicesAsync fetches the
 * service's voices, keeps them in _voices and returns them as profiles sorted by name. Speak
 * blocks on SynthesizeAsync, which downloads audio for the item, saves the bytes and format on the
 * item and hands a buffered copy to the inherited StartPlayback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;

internal class VoiceProvider : VoicePlayer
{
    private string _apiKey;
    private string _apiSecret;
    private readonly TtsClient _client;
    // Voice list
    private List<NamedItem> _voices;

    public VoiceProvider(string apiKey, string apiSecret)
    {
        _apiKey = apiKey;
        _apiSecret = apiSecret;
        _client =
            new TtsClient(_apiKey, _apiSecret);
        currentVoiceType = VoiceType.TtsMonster;
    }

    /// <summary>
    /// Get voice list from the service, sorted by name
    /// </summary>
    public override async Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        _voices = await _client.GetVoicesAsync().ConfigureAwait(false);
        var profiles = new List<VoiceProfile2>();

        profiles.AddRange(_voices.Select(voice => new VoiceProfile2(voice))
            .OrderBy(profile => profile.VoiceName));

        return profiles;
    }

    /// <summary>
    /// Synthesize and play the item
    /// </summary>
    public override void Speak(SpeechItem item)
    {
        SynthesizeAsync(item).Wait();
    }

    internal async Task SynthesizeAsync(SpeechItem item)
    {
        var voice = item.VoiceSource as NamedItem;

        item.Priority = item.Text.Length;

        var stream = await _client.DownloadAudioAsync(voice, item.Text);

        var audio = stream.ToArray();

        // The downloaded bytes go in as samples of this format, so they must be headerless 32 kHz
        // 16-bit mono PCM. The buffer is sized to the whole clip, and ReadFully false makes reads
        // return 0 once it drains instead of padding with silence.
        var format = new WaveFormat(32000, 16, 1);
        var provider = new BufferedWaveProvider(format)
        {
            BufferLength = audio.Length,
            ReadFully = false
        };

        provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

        item.AudioFormat = format;

        stream.Dispose();

        item.AudioData = audio;

        StartPlayback(provider, VoiceType.TtsMonster, item.ParentId, item.Volume);
    }
}

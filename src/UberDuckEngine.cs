/*
 * UberDuckClient fits UberduckClient into the VoicePlayer model. It lists voices as VoiceProfile2
 * objects sorted by VoiceName, and it speaks by fetching audio and playing it as raw PCM. Speak
 * blocks on SpeakAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;

/// <summary>
/// Speaks with the UberDuck API, whose audio is raw 16-bit mono PCM at 22050 Hz
/// </summary>
internal class UberDuckClient : VoicePlayer
{
    private readonly UberduckClient _client;

    public UberDuckClient(string apiKey, string apiSecret, int timeout)
    {
        _client = new UberduckClient(apiKey, apiSecret);
        currentVoiceType = VoiceType.UberDuck;
    }

    /// <summary>
    /// Get voice list from the service, sorted by name
    /// </summary>
    public override async Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        var voices = await _client.GetVoices().ConfigureAwait(false);
        var profiles = new List<VoiceProfile2>();
        profiles.AddRange(voices.Select(v => new VoiceProfile2(v)).OrderBy(p => p.VoiceName));
        return profiles;
    }

    public override void Speak(SpeechItem item)
    {
        SpeakAsync(item).Wait();
    }

    internal async Task SpeakAsync(SpeechItem item)
    {
        var voice = item.VoiceSource as UberDuckVoice;
        // Priority is set to the text's length in characters, so "Hello there!" gets 12.
        item.Priority = item.Text.Length;

        var stream = await _client.SynthesizeSpeechAsync(voice, item.Text);
        var audio = stream.ToArray();
        // No header is parsed; the bytes are played as 16-bit mono at 22050 Hz, which is 22050 × 2
        // = 44100 bytes per second.
        var format = new WaveFormat(22050, 16, 1);
        // BufferLength equals the audio length, so the whole clip fits. With ReadFully false,
        // reads stop once the buffer drains, which ends playback.
        var provider = new BufferedWaveProvider(format) { BufferLength = audio.Length, ReadFully = false };
        provider.AddSamples(audio, 0, (int)stream.Length);
        item.AudioFormat = format;
        item.AudioData = audio;
        stream.Dispose();

        StartPlayback(provider, VoiceType.UberDuck, item.ParentId, item.Volume);
    }
}

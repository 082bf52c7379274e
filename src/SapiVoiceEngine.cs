/*
 * Speaks text through the Windows System.Speech synthesizer and hands the result to the shared
 * playback path as raw PCM. The constructor captures the installed voice list once. GetVoicesAsync
 * filters and sorts that list, and Speak looks a voice up in it by name. Speak builds an SSML
 * document and renders it into memory. It then stores the SSML, format and bytes on the SpeechItem
 * and passes a buffered provider to StartPlayback.
 */
using NAudio.Wave;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text;
using System.Threading.Tasks;

internal class SapiVoiceEngine : VoicePlayer
{
    private readonly SpeechSynthesizer _synthesizer;

    private readonly IReadOnlyCollection<InstalledVoice> _installedVoices;

    private readonly List<string> _voiceNames = new List<string> { "vits", "en-us_cmu-arctic", "en-us_ljspeech", "en-us_mary", "en-us_northandsouth" };

    public SapiVoiceEngine()
    {
        _synthesizer = new SpeechSynthesizer();
        _synthesizer.SetOutputToDefaultAudioDevice();
        // The voice list is captured once here, so voices installed later are not seen by
        // GetVoicesAsync or Speak.
        _installedVoices = _synthesizer.GetInstalledVoices();
        currentVoiceType = VoiceType.SAPI5;
    }

    public async override Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        List<VoiceProfile2> list = new List<VoiceProfile2>();
        // Keeps enabled voices that have a culture, skips names prefixed MSTTS_, and orders the
        // rest by VoiceName.
        IOrderedEnumerable<VoiceProfile2> collection = from profile in _installedVoices.Where((InstalledVoice voice) => voice.Enabled).Where((InstalledVoice voice) => voice.VoiceInfo.Culture != null).Where((InstalledVoice voice) => !voice.VoiceInfo.Name.StartsWith("MSTTS_")).Select((InstalledVoice voice) => new VoiceProfile2(voice.VoiceInfo))
                                                       orderby profile.VoiceName
                                                       select profile;
        list.AddRange(collection);
        return list;
    }

    public override void Speak(SpeechItem item)
    {
        // Matches the name case-insensitively; if nothing matches, First throws
        // InvalidOperationException before the try below is reached.
        InstalledVoice installedVoice = _installedVoices.First((InstalledVoice x) => string.Equals(x.VoiceInfo.Name, item.VoiceName, StringComparison.OrdinalIgnoreCase));
        try
        {
            _synthesizer.SelectVoice(installedVoice.VoiceInfo.Name);
        }
        catch (Exception)
        {
            throw new ArgumentOutOfRangeException("Voice loaded from set is not installed, loadFromSetWithIds(): " + item.VoiceName);
        }
        _synthesizer.Rate = (int)item.Rate;
        _synthesizer.Volume = 100;
        string text = StringExtensions.NormalizeCommand(item.Text);
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append($"<speak version=\"1.0\" xml:lang=\"{installedVoice.VoiceInfo.Culture}\">");
        stringBuilder.Append("<voice name=\"" + installedVoice.VoiceInfo.Name + "\">");
        stringBuilder.Append(text);
        stringBuilder.Append("</voice>");
        stringBuilder.Append("</speak>");
        item.Priority = item.Text.Length;
        item.Ssml = stringBuilder.ToString();
        item.Retries = stringBuilder.Length;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // This must match the NAudio WaveFormat below so the bytes play at the right speed:
            // 44100 Hz with 2 bytes and 2 channels gives 176400 bytes per second of speech.
            _synthesizer.SetOutputToAudioStream(memoryStream, new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Stereo));
            _synthesizer.SpeakSsml(stringBuilder.ToString());
            memoryStream.Seek(0L, SeekOrigin.Begin);
            WaveFormat waveFormat = new WaveFormat(44100, 16, 2);
            item.AudioFormat = waveFormat;
            BufferedWaveProvider bufferedWaveProvider = new BufferedWaveProvider(waveFormat);
            byte[] array = memoryStream.ToArray();
            // Sized to the whole clip so a single AddSamples call can hold it.
            bufferedWaveProvider.BufferLength = array.Length;
            // With ReadFully off, reads return only buffered bytes, so playback ends when the clip
            // is drained instead of yielding endless silence.
            bufferedWaveProvider.ReadFully = false;
            item.AudioData = array;
            bufferedWaveProvider.AddSamples(array, 0, array.Length);
            StartPlayback(bufferedWaveProvider, VoiceType.SAPI5, item.ParentId, item.Volume);
        }
    }
}

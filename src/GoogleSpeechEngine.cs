/*
 * Turns a speech item into SSML with optional pitch and rate settings, sends it to Google Cloud
 * Text-to-Speech, and plays the returned 16-bit mono PCM through the base player. GetVoicesAsync
 * caches the service's voice list and returns it as profiles sorted by name. The Voice behind a
 * profile is expected back later as the item's VoiceSource. Speak blocks on SpeakAsync, which also
 * stores the SSML and audio on the item before playback starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Google.Cloud.TextToSpeech.V1;
using NAudio.Wave;

internal class GoogleSpeechEngine : VoicePlayer
{
    private readonly TextToSpeechClient client;

    private List<Voice> voices;

    private readonly List<string> presetNames = new List<string>
    {
        Module.o<string>(-806588570),
        Module.p<string>(-246963102),
        Module.s<string>(947055462),
        Module.s<string>(1981538383),
        Module.q<string>(-1081928179),
    };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public GoogleSpeechEngine(string credentials)
    {
        // The credentials go into a process-wide environment variable before
        // TextToSpeechClient.Create runs, and the variable stays set for the rest of the process.
        Environment.SetEnvironmentVariable(Module.s<string>(799295290), credentials);
        client = TextToSpeechClient.Create();
        currentVoiceType = Speaker.Enums.VoiceType.Google;
    }

    public override async Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        // Each call lists all voices again and replaces the cached list, so the cache holds the
        // latest response.
        ListVoicesResponse response = await client.ListVoicesAsync(new ListVoicesRequest(), null).ConfigureAwait(false);
        voices = new List<Voice>();

        foreach (Voice voice in response.Voices)
        {
            voices.Add(voice);
        }

        List<VoiceProfile2> result = new List<VoiceProfile2>();
        // Profiles are ordered by VoiceName, while the cached list keeps the service's own order.
        IOrderedEnumerable<VoiceProfile2> ordered = voices
            .Select(voice => new VoiceProfile2(voice))
            .OrderBy(profile => profile.VoiceName);
        result.AddRange(ordered);
        return result;
    }

    /// <summary>
    /// Blocks the caller until synthesis finishes and playback has started; a failure surfaces as
    /// an AggregateException wrapping the original error.
    /// </summary>
    public override void Speak(SpeechItem item) => SpeakAsync(item).Wait();

    internal async Task SpeakAsync(SpeechItem item)
    {
        // VoiceSource must be a Google Voice; for any other type the cast gives null, and the
        // first use of voice throws.
        Voice voice = item.VoiceSource as Voice;
        string text = StringExtensions.NormalizeCommand(item.Text);
        List<string> prosody = new List<string>();

        // Pitch maps to 100 plus five per step, clamped to -200..200: Pitch 0 gives exactly 100
        // and adds no attribute, Pitch 4 gives 120, and Pitch 70 gives 450, which is cut to 200.
        double pitch = 100d + item.Pitch * 5d;
        if (pitch != 100d)
        {
            if (pitch < -200d)
            {
                pitch = -200d;
            }
            else if (pitch > 200d)
            {
                pitch = 200d;
            }

            prosody.Add(Module.r<string>(-131049202) + pitch.ToString(Module.r<string>(-1527732357)) + Module.s<string>(-392223243));
        }

        // Rate maps to (Rate - 1) × 5, clamped to ±100: Rate 1 gives 0 and adds nothing, Rate 3
        // gives 10, and Rate 0 gives -5.
        double rate = (1d - item.Rate) * 5d * -1d;
        if (rate != 0d)
        {
            if (rate < -100d)
            {
                rate = -100d;
            }
            else if (rate > 100d)
            {
                rate = 100d;
            }

            prosody.Add(Module.q<string>(-222414213) + rate.ToString(Module.o<string>(515965079)) + Module.o<string>(706987672));
        }

        StringBuilder ssml = new StringBuilder();
        ssml.Append(Module.r<string>(467529293));
        // The wrapping element is written only when at least one attribute was added, so an item
        // with default pitch and rate is sent as bare text inside the root.
        if (prosody.Count > 0)
        {
            string attributes = string.Join(Module.o<string>(-457394165), prosody);
            ssml.Append(Module.o<string>(-215274512) + attributes + Module.r<string>(1224395965));
            ssml.Append(text);
            ssml.Append(Module.o<string>(1471078044));
        }
        else
        {
            ssml.Append(text);
        }

        ssml.Append(Module.s<string>(-1620681819));
        item.Ssml = ssml.ToString();
        item.Retries = ssml.Length;
        item.Priority = item.Text.Length;

        SynthesisInput input = new SynthesisInput();
        input.Ssml = item.Ssml;

        VoiceSelectionParams voiceParams = new VoiceSelectionParams();
        voiceParams.Name = voice.Name;
        // Only the first of the voice's language codes is sent, and an empty list would throw
        // here.
        voiceParams.LanguageCode = voice.LanguageCodes[0];
        voiceParams.SsmlGender = voice.SsmlGender;

        AudioConfig audioConfig = new AudioConfig();
        // LINEAR16 at the voice's natural rate has to match the WaveFormat built below (same rate,
        // 16-bit, mono) for the clip to play at its true speed.
        audioConfig.AudioEncoding = AudioEncoding.Linear16;
        audioConfig.SampleRateHertz = voice.NaturalSampleRateHertz;

        SynthesizeSpeechResponse response = await client.SynthesizeSpeechAsync(input, voiceParams, audioConfig, null);

        using (MemoryStream stream = new MemoryStream())
        {
            response.AudioContent.WriteTo(stream);
            byte[] audio = stream.ToArray();

            WaveFormat format = new WaveFormat(voice.NaturalSampleRateHertz, 16, 1);
            BufferedWaveProvider provider = new BufferedWaveProvider(format);
            // The buffer is sized to the whole clip so AddSamples fits it in one call, and with
            // ReadFully false, reads return only buffered bytes, so the stream ends once the clip
            // is drained.
            provider.ReadFully = false;
            provider.BufferLength = (int)stream.Length;
            // GetBuffer can be longer than the data written, so the count is limited to
            // stream.Length and only real samples are queued.
            provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

            item.AudioFormat = format;
            item.AudioData = audio;

            // The buffered clip goes to the base player together with the item's ParentId and
            // Volume.
            StartPlayback(provider, Speaker.Enums.VoiceType.Google, item.ParentId, item.Volume);
        }
    }
}

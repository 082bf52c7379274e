/*
 * Speaks text through the Speech SDK with a subscription key and region. GetVoicesAsync fetches
 * the service's voice list and keeps the raw VoiceInfo objects. SpeakAsync expects such a
 * VoiceInfo in the request's VoiceSource and wraps the normalized text in SSML with rate and pitch
 * prosody. It then synthesizes 48 kHz 16-bit mono PCM, stores the SSML and audio on the request,
 * and hands a buffered NAudio provider to StartPlayback. Speak runs SpeakAsync and blocks until it
 * ends.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using NAudio.Wave;
using Serilog;
using Speaker.Enums;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Handles Tts with Microsoft Services
/// </summary>
internal class AzureSpeaker : VoicePlayer
{
    private readonly string SubscriptionKey;
    private readonly string Region;

    /// <summary>
    /// Replaced on each GetVoicesAsync call; nothing else in this class reads it.
    /// </summary>
    private List<VoiceInfo> apiVoices;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="subscriptionKey">Microsoft cognitive service subscription key</param>
    /// <param name="region">Microsoft cognitive service subscription region</param>
    public AzureSpeaker(string subscriptionKey, string region)
    {
        SubscriptionKey = subscriptionKey;
        Region = region;
        currentVoiceType = VoiceType.MicrosoftAzure;
    }

    /// <summary>
    /// Gets a list of microsoft voices
    /// </summary>
    /// <returns>A list of voices, ordered by name</returns>
    public override async Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        var speechConfig = SpeechConfig.FromSubscription(SubscriptionKey, Region);
        using var synthesizer = new SpeechSynthesizer(speechConfig);
        // An empty locale asks the service for voices of every locale.
        var voices = await synthesizer.GetVoicesAsync("");

        apiVoices = voices.Voices.ToList();

        var vs = new List<VoiceProfile2>();
        vs.AddRange(apiVoices.Select(x => new VoiceProfile2(x)).OrderBy(x => x.VoiceName));
        return vs;
    }

    /// <summary>
    /// Text to Speech with Microsoft
    /// </summary>
    /// <param name="req">Speech request</param>
    public override void Speak(SpeechItem req)
    {
        // Blocks the calling thread; a SpeakerException from SpeakAsync arrives wrapped in an
        // AggregateException, as Task.Wait reports faults.
        WaitForTask(SpeakAsync(req));
    }

    /// <summary>
    /// TTS with Microsoft, with SSML markup
    /// </summary>
    /// <param name="req">Speech request</param>
    /// <returns></returns>
    internal async Task SpeakAsync(SpeechItem req)
    {
        // A VoiceSource that isn't a VoiceInfo yields null here, and the next use of voice throws
        // NullReferenceException.
        var voice = req.VoiceSource as VoiceInfo;

        var speechConfig = SpeechConfig.FromSubscription(SubscriptionKey, Region);

        // https://docs.microsoft.com/en-us/dotnet/api/microsoft.cognitiveservices.speech.speechsynthesisoutputformat
        speechConfig.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff48Khz16BitMonoPcm); // 48Khz 16bit mono
        speechConfig.SpeechSynthesisVoiceName = voice.Name;

        // A null audio config stops the SDK from playing to a speaker itself; the audio is only
        // taken from the result below.
        using var synthesizer = new SpeechSynthesizer(speechConfig, null);

        var text = StringExtensions.NormalizeCommand(req.Text);
        var prosody = new List<string>();
        // Rate becomes a percentage, (Rate - 1) × 5, clamped to -50..100. Rate 1 gives 0 and no
        // rate attribute, Rate 11 gives rate='50%', and Rate -15 gives -80, clamped to -50.
        var prosodyRateCalculation = (1 - req.Rate) * 5 * -1;
        if (prosodyRateCalculation != 0)
        {
            if (prosodyRateCalculation < -50)
                prosodyRateCalculation = -50;
            if (prosodyRateCalculation > 100)
                prosodyRateCalculation = 100;
            prosody.Add($"rate='{prosodyRateCalculation.ToString()}%'");
        }

        // Pitch × 5 in Hz, clamped to ±50: Pitch 4 gives pitch='20Hz', and Pitch 0 adds nothing.
        var pitch = req.Pitch * 5;
        if (pitch != 0)
        {
            if (pitch < -50)
                pitch = -50;
            if (pitch > 50)
                pitch = 50;
            prosody.Add($"pitch='{pitch.ToString()}Hz'");
        }

        var xml = new StringBuilder();
        // The text goes into the SSML exactly as NormalizeCommand returns it; the locale and
        // ShortName come from the VoiceInfo.
        xml.Append($"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{voice.Locale}'>");
        xml.Append($"<voice name='{voice.ShortName}'>");
        if (prosody.Count > 0)
        {
            var r = string.Join(" ", prosody);
            xml.Append($"<prosody {r}>");
            xml.Append(text);
            xml.Append($"</prosody>");
        }
        else
        {
            xml.Append(text);
        }
        xml.Append($"</voice>");
        xml.Append($"</speak>");

        // These three fields are overwritten on every call, so values a caller set before speaking
        // don't survive.
        req.Ssml = xml.ToString();
        req.Priority = req.Text.Length;
        req.Retries = xml.Length;

        using var result = await synthesizer.SpeakSsmlAsync(xml.ToString());
        // Only a completed synthesis is played. A Canceled result throws SpeakerException with the
        // SDK's error details, and any other reason throws with the reason's name.
        if (result.Reason == ResultReason.SynthesizingAudioCompleted)
        {
            using (var stream = AudioDataStream.FromResult(result))
            {
                using (var audio = new MemoryStream())
                {
                    var buffer = new byte[16000];
                    uint filled = 0;

                    BufferedWaveProvider provider = null;
                    // ReadData fills up to 16000 bytes per call and returns 0 once the stream is
                    // drained.
                    while ((filled = stream.ReadData(buffer)) > 0)
                    {
                        audio.Write(buffer, 0, (int)filled);
                    }

                    // Must match the Riff48Khz16BitMonoPcm output format set above; change both
                    // together.
                    var waveFormat = new WaveFormat(48000, 16, 1);

                    provider = new BufferedWaveProvider(waveFormat);
                    var bytes = audio.ToArray();
                    // Sized to the whole clip so one AddSamples call fits it, since NAudio's
                    // default buffer holds only a few seconds and throws when full. ReadFully
                    // false lets readers see the end once the clip is drained, instead of endless
                    // silence.
                    provider.BufferLength = bytes.Length;
                    provider.ReadFully = false;
                    // GetBuffer can be longer than the data written; passing audio.Length copies
                    // only the valid bytes.
                    provider.AddSamples(audio.GetBuffer(), 0, (int)audio.Length);
                    req.AudioFormat = waveFormat;
                    req.AudioData = bytes;

                    StartPlayback(provider, VoiceType.MicrosoftAzure, req.ParentId, req.Volume);
                }
            }
        }
        else if (result.Reason == ResultReason.Canceled)
        {
            SpeechSynthesisCancellationDetails cancellation = SpeechSynthesisCancellationDetails.FromResult(result);
            Log.Debug("CANCELED: " + req.VoiceName + "." + voice.ShortName);
            Log.Debug("CANCELED: Reason=" + cancellation.ErrorDetails);
            Log.Debug(string.Format("CANCELED: ErrorCode={0}", cancellation.ErrorCode));
            throw new SpeakerException(string.Format("Could not get voice {0} @ {1}, Reason: {2}", req.VoiceName, VoiceType.MicrosoftAzure, cancellation.ErrorDetails));
        }
        else
        {
            throw new SpeakerException(string.Format("Could not get voice {0} @ {1}, Reason: {2}", req.VoiceName, VoiceType.MicrosoftAzure, result.Reason.ToString()));
        }
    }

    internal static void WaitForTask(Task task)
    {
        task.Wait();
    }
}

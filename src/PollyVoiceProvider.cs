/*
 * Speaks items through Amazon Polly. The constructor creates a client for the US East 1 region,
 * and GetVoicesAsync lists voices as one profile per voice and engine. SpeakAsync builds SSML with
 * rate and pitch adjustments, requests 16 kHz PCM and passes the buffered audio to the base
 * player. The chosen profile's PollyVoiceSettings must come back as the item's VoiceSource, and
 * Speak blocks on SpeakAsync.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using Amazon.Runtime;
using NAudio.Wave;
using Speaker;

internal class PollyVoiceProvider : VoicePlayer
{
    #region Public methods

    public PollyVoiceProvider(string id, string secret)
    {
        var credentials = new BasicAWSCredentials(id, secret);

        // The region is fixed, so listing and synthesis go to USEast1 whatever credentials are
        // supplied.
        _pollyClient = new AmazonPollyClient(credentials, RegionEndpoint.USEast1);
        currentVoiceType = Speaker.Enums.VoiceType.AmazonPolly;
    }

    public async override Task<List<VoiceProfile2>> GetVoicesAsync()
    {
        var result = new List<VoiceProfile2>();

        var request = new DescribeVoicesRequest();
        var response = await _pollyClient.DescribeVoicesAsync(request).ConfigureAwait(false);

        _voices = response.Voices;

        // Each voice is paired with each engine it supports, so a voice offering two engines
        // yields two profiles, which are sorted together by VoiceName.
        var linked = _voices.SelectMany(x => x.SupportedEngines, (voice, engine) => new PollyVoiceSettings(voice, engine));
        result.AddRange(linked.Select(x => new VoiceProfile2(x)).OrderBy(x => x.VoiceName));

        return result;
    }

    public override void Speak(SpeechItem value)
    {
        // Blocks until synthesis has finished and playback has started, and errors arrive wrapped
        // in an AggregateException.
        SpeakAsync(value).Wait();
    }

    #endregion

    #region Internal methods

    internal async Task SpeakAsync(SpeechItem value)
    {
        // A VoiceSource of any other type gives null here, and the next line then throws.
        var settings = value.VoiceSource as PollyVoiceSettings;

        var request = new SynthesizeSpeechRequest();
        request.VoiceId = settings.SelectedVoice.Id;
        request.Engine = settings.VoiceEngine;
        request.OutputFormat = OutputFormat.Pcm;
        // The sample rate is passed as text, and it must agree with the 16000 Hz WaveFormat built
        // below.
        request.SampleRate = "16000";

        var text = value.Text;
        // Neural voices get the raw text XML-escaped, so <, >, &, quotes and apostrophes become
        // entities, instead of being normalized.
        if (request.Engine.Equals(Engine.Neural) == false)
            text = StringExtensions.NormalizeCommand(text);
        else
            text = System.Security.SecurityElement.Escape(text);

        var attributes = new List<string>();

        // Rate maps to (Rate - 1) × 5 percent, clamped to ±100: Rate 3 gives rate="10%", and Rate
        // 1 adds nothing.
        var percent = (1 - value.Rate) * 5 * -1;
        if (percent != 0)
        {
            if (percent > 100)
                percent = 100;
            else if (percent < -100)
                percent = -100;

            attributes.Add("rate=\"" + percent.ToString("0") + "%\"");
        }

        // Pitch is set only for non-neural engines, as Pitch × 5 clamped to ±50, so Pitch 12 gives
        // pitch="50%".
        if (request.Engine.Equals(Engine.Neural) == false)
        {
            var pitch = value.Pitch * 5;
            if (pitch != 0)
            {
                if (pitch > 50)
                    pitch = 50;
                else if (pitch < -50)
                    pitch = -50;

                attributes.Add("pitch=\"" + pitch.ToString("0") + "%\"");
            }
        }

        // wrap in SSML tags
        var sb = new StringBuilder();
        sb.Append($"{Common.Header}");
        // The prosody element appears only when an attribute exists, giving for example
        // <speak><prosody rate="10%">text</prosody></speak>.
        if (attributes.Count > 0)
        {
            var joined = string.Join(" ", attributes);
            sb.Append("<prosody " + joined + ">");
            sb.Append(text);
            sb.Append("</prosody>");
        }
        else
        {
            sb.Append(text);
        }
        sb.Append($"{Common.Footer}");

        value.Ssml = sb.ToString();
        value.Priority = value.Text.Length;
        value.Retries = sb.Length;

        // TextType Ssml makes Polly interpret the tags instead of treating the request as plain
        // text.
        request.TextType = TextType.Ssml;
        request.Text = value.Ssml;

        var response = await _pollyClient.SynthesizeSpeechAsync(request);

        using (var memStream = new MemoryStream())
        {
            await response.AudioStream.CopyToAsync(memStream);
            // The audio stream is disposed once copied, because the bytes now live in memStream.
            response.AudioStream.Dispose();

            var sound = memStream.ToArray();
            var waveFormat = new WaveFormat(16000, 16, 1);
            var waveProvider = new BufferedWaveProvider(waveFormat);
            // The buffer holds the whole clip so AddSamples fits it in one call, and ReadFully
            // false lets reads end once the clip is drained.
            waveProvider.BufferLength = sound.Length;
            waveProvider.ReadFully = false;

            waveProvider.AddSamples(sound, 0, (int)memStream.Length);

            value.AudioFormat = waveFormat;
            value.AudioData = sound;

            StartPlayback(waveProvider, Speaker.Enums.VoiceType.AmazonPolly, value.ParentId, value.Volume);
        }
    }
    #endregion

    #region Private fields

    readonly AmazonPollyClient _pollyClient = null;
    List<Amazon.Polly.Model.Voice> _voices = null;

    readonly List<string> _unsupportedTags = new List<string>()
    {
        "<a",
        "<action",
        "<event",
        "<feature",
        "<sentence",
    };

    #endregion
}

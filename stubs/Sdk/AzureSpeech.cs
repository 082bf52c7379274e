// Stand-in for Microsoft.CognitiveServices.Speech (not served here): a subscription needs a key and a region;
// voices are espeak-ng's, and SSML is spoken by espeak-ng as a RIFF (WAV) file at 48 kHz, 16-bit mono.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CognitiveServices.Speech.Audio;
using StandIn;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig
    {
    }
}

namespace Microsoft.CognitiveServices.Speech
{
    public enum SpeechSynthesisOutputFormat
    {
        Riff48Khz16BitMonoPcm
    }

    public enum ResultReason
    {
        Canceled,
        SynthesizingAudioCompleted
    }

    public enum CancellationErrorCode
    {
        BadRequest
    }

    public class SpeechConfig
    {
        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            if (string.IsNullOrEmpty(subscriptionKey) || string.IsNullOrEmpty(region))
            {
                throw new ApplicationException("Exception with an error code: 0x5 (SPXERR_INVALID_ARG)");
            }
            return new SpeechConfig();
        }

        public string SpeechSynthesisVoiceName { get; set; }

        /// <summary>
        /// This stub ignores the format, and SpeakSsmlAsync always returns 48 kHz 16-bit mono RIFF;
        /// the real SDK produces audio in whatever format is set here.
        /// </summary>
        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format)
        {
        }
    }

    public class VoiceInfo
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Locale { get; set; }
    }

    public class SynthesisVoicesResult
    {
        public IReadOnlyCollection<VoiceInfo> Voices { get; set; }
    }

    public class SpeechSynthesisResult : IDisposable
    {
        public ResultReason Reason { get; set; }
        public byte[] AudioData { get; set; }
        internal string ErrorDetails { get; set; }

        public void Dispose()
        {
        }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
        {
            // The code is always BadRequest here, whereas the real SDK reports the actual cause of
            // the cancellation.
            return new SpeechSynthesisCancellationDetails { ErrorDetails = result.ErrorDetails, ErrorCode = CancellationErrorCode.BadRequest };
        }

        public string ErrorDetails { get; private set; }
        public CancellationErrorCode ErrorCode { get; private set; }
    }

    public class AudioDataStream : IDisposable
    {
        private readonly MemoryStream data;

        private AudioDataStream(byte[] audio)
        {
            data = new MemoryStream(audio ?? Array.Empty<byte>());
        }

        public static AudioDataStream FromResult(SpeechSynthesisResult result) => new AudioDataStream(result.AudioData);

        public uint ReadData(byte[] buffer) => (uint)data.Read(buffer, 0, buffer.Length);

        public void Dispose() => data.Dispose();
    }

    public class SpeechSynthesizer : IDisposable
    {
        /// <summary>
        /// Both arguments are ignored and nothing is played aloud. The real SDK plays to the
        /// default speaker when only a config is given, but here audio reaches callers only through
        /// the result.
        /// </summary>
        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig = null)
        {
        }

        public void Dispose()
        {
        }

        public Task<SynthesisVoicesResult> GetVoicesAsync(string locale = "")
        {
            var voices = Espeak.Voices().Where(v => string.IsNullOrEmpty(locale) || v.Language == locale)
                .Select(v => new VoiceInfo { Name = v.Name.Replace('_', ' '), ShortName = v.File, Locale = v.Language });
            return Task.FromResult(new SynthesisVoicesResult { Voices = voices.ToList() });
        }

        /// <summary>Speaks with the voice the SSML's voice element names.</summary>
        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml)
        {
            try
            {
                var voice = XDocument.Parse(ssml).Descendants().FirstOrDefault(e => e.Name.LocalName == "voice")?.Attribute("name")?.Value;
                var wav = Espeak.Wav(ssml, voice, true);
                var audio = Espeak.ToWav(Espeak.Pcm(wav, 48000, 1), 48000, 1);
                return Task.FromResult(new SpeechSynthesisResult { Reason = ResultReason.SynthesizingAudioCompleted, AudioData = audio });
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is InvalidOperationException)
            {
                return Task.FromResult(new SpeechSynthesisResult { Reason = ResultReason.Canceled, ErrorDetails = e.Message });
            }
        }
    }
}

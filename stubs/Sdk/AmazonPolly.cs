// Stand-in for AWSSDK.Polly (not served here; AWSSDK.Core is the real package): espeak-ng's voices, and SSML
// spoken by espeak-ng as raw 16-bit mono PCM at the requested rate. Credentials without a key are refused.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Polly.Model;
using Amazon.Runtime;
using StandIn;

namespace Amazon.Polly
{
    public class Engine : ConstantClass
    {
        public static readonly Engine Standard = new Engine("standard");
        public static readonly Engine Neural = new Engine("neural");

        public Engine(string value) : base(value)
        {
        }

        public static Engine FindValue(string value) => FindValue<Engine>(value);
    }

    public class OutputFormat : ConstantClass
    {
        public static readonly OutputFormat Pcm = new OutputFormat("pcm");

        public OutputFormat(string value) : base(value)
        {
        }
    }

    public class TextType : ConstantClass
    {
        public static readonly TextType Ssml = new TextType("ssml");

        public TextType(string value) : base(value)
        {
        }
    }

    public class VoiceId : ConstantClass
    {
        public VoiceId(string value) : base(value)
        {
        }
    }

    public class LanguageCode : ConstantClass
    {
        public LanguageCode(string value) : base(value)
        {
        }
    }

    public class AmazonPollyException : AmazonServiceException
    {
        public AmazonPollyException(string message) : base(message)
        {
        }
    }

    public class AmazonPollyClient
    {
        private readonly AWSCredentials credentials;

        public AmazonPollyClient(AWSCredentials credentials, RegionEndpoint region)
        {
            // The region argument is ignored here, whereas the real client sends its requests to
            // that region's endpoint.
            this.credentials = credentials;
        }

        public Task<DescribeVoicesResponse> DescribeVoicesAsync(DescribeVoicesRequest request,
            CancellationToken cancellationToken = default)
        {
            CheckCredentials();
            var voices = Espeak.Voices().Select(v => new Voice
            {
                Id = new VoiceId(v.File),
                Name = v.File.Split('/').Last(),
                LanguageName = v.Name.Replace('_', ' '),
                LanguageCode = new LanguageCode(v.Language),
                SupportedEngines = new List<string> { Engine.Standard.Value }
            });
            return Task.FromResult(new DescribeVoicesResponse { Voices = voices.ToList() });
        }

        public Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesizeSpeechRequest request,
            CancellationToken cancellationToken = default)
        {
            CheckCredentials();
            // Only pcm output with a numeric SampleRate is accepted here, and request.Engine is
            // ignored; the real service also returns mp3, ogg_vorbis and json, and uses 16000 for
            // pcm when no rate is given.
            if (request.OutputFormat != OutputFormat.Pcm || !int.TryParse(request.SampleRate, out var rate))
            {
                throw new AmazonPollyException("This stand-in speaks pcm at a given sample rate only");
            }
            var wav = Espeak.Wav(request.Text, request.VoiceId?.Value, request.TextType == TextType.Ssml);
            return Task.FromResult(new SynthesizeSpeechResponse { AudioStream = new MemoryStream(Espeak.Pcm(wav, rate, 1)) });
        }

        private void CheckCredentials()
        {
            // This only checks for a non-empty key pair, whereas the real service verifies the
            // request signature.
            var keys = credentials?.GetCredentials();
            if (string.IsNullOrEmpty(keys?.AccessKey) || string.IsNullOrEmpty(keys.SecretKey))
            {
                throw new AmazonPollyException("The security token included in the request is invalid.");
            }
        }
    }
}

namespace Amazon.Polly.Model
{
    public class Voice
    {
        public VoiceId Id { get; set; }
        public string Name { get; set; }
        public string LanguageName { get; set; }
        public LanguageCode LanguageCode { get; set; }
        public List<string> SupportedEngines { get; set; }
    }

    public class DescribeVoicesRequest
    {
    }

    public class DescribeVoicesResponse
    {
        public List<Voice> Voices { get; set; }
    }

    public class SynthesizeSpeechRequest
    {
        public VoiceId VoiceId { get; set; }
        public Engine Engine { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public string SampleRate { get; set; }
        public TextType TextType { get; set; }
        public string Text { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}

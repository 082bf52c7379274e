// Stand-in for Google.Cloud.TextToSpeech.V1 (not served here; Google.Protobuf is the real package): espeak-ng's
// voices, and SSML spoken by espeak-ng as raw 16-bit mono PCM. Like the real client, Create() fails when
// GOOGLE_APPLICATION_CREDENTIALS names a file that does not exist.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Collections;
using StandIn;

namespace Google.Cloud.TextToSpeech.V1
{
    public enum SsmlVoiceGender
    {
        Unspecified,
        Male,
        Female
    }

    public enum AudioEncoding
    {
        Unspecified,
        Linear16
    }

    public class Voice
    {
        public string Name { get; set; }
        public RepeatedField<string> LanguageCodes { get; } = new RepeatedField<string>();
        public SsmlVoiceGender SsmlGender { get; set; }
        public int NaturalSampleRateHertz { get; set; }
    }

    public class ListVoicesRequest
    {
    }

    public class ListVoicesResponse
    {
        public RepeatedField<Voice> Voices { get; } = new RepeatedField<Voice>();
    }

    public class SynthesisInput
    {
        public string Ssml { get; set; }
    }

    public class VoiceSelectionParams
    {
        public string Name { get; set; }
        public string LanguageCode { get; set; }
        public SsmlVoiceGender SsmlGender { get; set; }
    }

    public class AudioConfig
    {
        public AudioEncoding AudioEncoding { get; set; }
        public int SampleRateHertz { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public ByteString AudioContent { get; set; }
    }

    public class TextToSpeechClient
    {
        public static TextToSpeechClient Create()
        {
            var path = Environment.GetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS");
            // With the variable unset, the stub still succeeds; the real client then looks for
            // other default credentials and fails when it finds none.
            if (!string.IsNullOrEmpty(path) && !File.Exists(path))
            {
                throw new InvalidOperationException("Error reading credential file from location " + path);
            }
            return new TextToSpeechClient();
        }

        public Task<ListVoicesResponse> ListVoicesAsync(ListVoicesRequest request, object callSettings = null)
        {
            var response = new ListVoicesResponse();
            foreach (var espeak in Espeak.Voices())
            {
                var voice = new Voice
                {
                    Name = espeak.File,
                    SsmlGender = espeak.Gender == "female" ? SsmlVoiceGender.Female : SsmlVoiceGender.Male,
                    NaturalSampleRateHertz = 22050
                };
                voice.LanguageCodes.Add(espeak.Language);
                response.Voices.Add(voice);
            }
            return Task.FromResult(response);
        }

        public Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesisInput input, VoiceSelectionParams voice,
            AudioConfig audioConfig, object callSettings = null)
        {
            var wav = Espeak.Wav(input.Ssml, voice.Name, true);
            var rate = audioConfig.SampleRateHertz > 0 ? audioConfig.SampleRateHertz : 22050;
            // Returns headerless PCM whatever the AudioEncoding, and ignores LanguageCode and
            // SsmlGender; the real service's LINEAR16 audio begins with a WAV header.
            return Task.FromResult(new SynthesizeSpeechResponse { AudioContent = ByteString.CopyFrom(Espeak.Pcm(wav, rate, 1)) });
        }
    }
}

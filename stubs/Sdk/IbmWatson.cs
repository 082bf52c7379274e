// Stand-in for IBM.Watson.TextToSpeech.v1 with IBM.Cloud.SDK.Core (not served here): the service reads its API key
// from TEXT_TO_SPEECH_APIKEY as the real one does and refuses an empty one; voices are espeak-ng's, and SSML is
// spoken by espeak-ng as raw 16-bit mono PCM at 22050 Hz.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IBM.Cloud.SDK.Core.Authentication.Iam;
using IBM.Cloud.SDK.Core.Http;
using IBM.Watson.TextToSpeech.v1.Model;
using StandIn;

namespace IBM.Cloud.SDK.Core.Http
{
    public class DetailedResponse<T>
    {
        public T Result { get; set; }
    }
}

namespace IBM.Cloud.SDK.Core.Authentication.Iam
{
    public class IamAuthenticator
    {
        public IamAuthenticator(string apikey)
        {
            if (string.IsNullOrEmpty(apikey))
            {
                throw new ArgumentNullException(nameof(apikey), "The apikey shouldn't be null or empty.");
            }
        }
    }
}

namespace IBM.Watson.TextToSpeech.v1.Model
{
    public class Voice
    {
        public string Name { get; set; }
        public string Gender { get; set; }
        public string Language { get; set; }
    }

    public class Voices
    {
        public List<Voice> _Voices { get; set; }
    }
}

namespace IBM.Watson.TextToSpeech.v1
{
    public class TextToSpeechService
    {
        private readonly IamAuthenticator authenticator;

        public TextToSpeechService()
        {
            authenticator = new IamAuthenticator(Environment.GetEnvironmentVariable("TEXT_TO_SPEECH_APIKEY"));
        }

        public DetailedResponse<Voices> ListVoices()
        {
            var voices = Espeak.Voices().Select(v => new Voice { Name = v.File, Gender = v.Gender, Language = v.Language });
            return new DetailedResponse<Voices> { Result = new Voices { _Voices = voices.ToList() } };
        }

        public DetailedResponse<MemoryStream> Synthesize(string text, string accept = null, string voice = null,
            string customizationId = null, string spellOutMode = null)
        {
            var wav = Espeak.Wav(text, voice, true);
            return new DetailedResponse<MemoryStream> { Result = new MemoryStream(Espeak.Pcm(wav, 22050, 1)) };
        }
    }
}

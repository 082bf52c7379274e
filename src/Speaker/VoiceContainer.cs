/*
 * Holds a Google Cloud Text-to-Speech voice in a public, writable field.
 */
using Google.Cloud.TextToSpeech.V1;

namespace Speaker
{
    public class VoiceContainer
    {
        public Voice Voice;

        public VoiceContainer(Voice voice)
        {
            Voice = voice;
        }
    }
}

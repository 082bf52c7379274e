// Stand-in for System.Speech (Windows-only): the installed voices are espeak-ng's, and SSML is spoken by espeak-ng
// into the audio stream in the format the caller set.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using StandIn;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample
    {
        Sixteen = 16
    }

    public enum AudioChannel
    {
        Stereo = 2
    }

    public class SpeechAudioFormatInfo
    {
        /// <summary>
        /// Unlike System.Speech, which keeps the bit depth as BitsPerSample, this stub drops the
        /// bitsPerSample argument.
        /// </summary>
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            ChannelCount = (int)channel;
        }

        public int SamplesPerSecond { get; }
        public int ChannelCount { get; }
    }
}

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        internal VoiceInfo(EspeakVoice voice)
        {
            Name = voice.Name.Replace('_', ' ');
            File = voice.File;
            try
            {
                Culture = CultureInfo.GetCultureInfo(voice.Language);
            }
            catch (CultureNotFoundException)
            {
                Culture = null;
            }
        }

        public string Name { get; }
        public CultureInfo Culture { get; }
        internal string File { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        /// <summary>
        /// This is always true here, while the real Enabled can be set to false to disable a voice.
        /// </summary>
        public bool Enabled { get; } = true;
        public VoiceInfo VoiceInfo { get; }
    }

    public class SpeechSynthesizer
    {
        private static ReadOnlyCollection<InstalledVoice> installed;
        private VoiceInfo voice;
        private Stream output;
        private SpeechAudioFormatInfo format;

        /// <summary>Speaking rate, -10 (a third as fast) to 10 (three times as fast).</summary>
        public int Rate { get; set; }

        /// <summary>Volume, 0 to 100.</summary>
        public int Volume { get; set; } = 100;

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return installed ??= Espeak.Voices().Select(v => new InstalledVoice(new VoiceInfo(v))).ToList().AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            voice = GetInstalledVoices().FirstOrDefault(v => v.Enabled && v.VoiceInfo.Name == name)?.VoiceInfo
                    ?? throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        /// <summary>There is no audio device here: speech goes nowhere until an audio stream is set.</summary>
        public void SetOutputToDefaultAudioDevice()
        {
            output = null;
        }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            output = audioDestination;
            format = formatInfo;
        }

        public void SpeakSsml(string textToSpeak)
        {
            if (output == null)
            {
                return;
            }
            // The real Rate and Volume setters throw outside -10 to 10 and 0 to 100, but this stub
            // accepts any value and clamps it only here.
            int wordsPerMinute = (int)(175 * Math.Pow(3, Math.Clamp(Rate, -10, 10) / 10d));
            var wav = Espeak.Wav(textToSpeak, voice?.File, true, wordsPerMinute, Math.Clamp(Volume, 0, 100));
            var pcm = Espeak.Pcm(wav, format.SamplesPerSecond, format.ChannelCount);
            output.Write(pcm, 0, pcm.Length);
        }
    }
}

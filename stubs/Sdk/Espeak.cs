// Stand-in speech engine shared by the SDK and service stand-ins: hands text (or SSML) to Debian's espeak-ng
// and converts its WAV (22050 Hz, mono, 16-bit) to the format a caller asks for.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NAudio.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace StandIn
{
    public class EspeakVoice
    {
        public string Language { get; set; }
        public string Gender { get; set; }
        public string Name { get; set; }
        public string File { get; set; }
        public int Priority { get; set; }
    }

    public static class Espeak
    {
        private static List<EspeakVoice> voices;

        /// <summary>The voices `espeak-ng --voices` lists; names as espeak-ng writes them (underscores for spaces).</summary>
        public static List<EspeakVoice> Voices()
        {
            if (voices != null)
            {
                return voices;
            }
            var lines = Run(new[] { "--voices" }, null).Split('\n').Skip(1);
            voices = lines.Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(cells => cells.Length >= 5)
                .Select(cells => new EspeakVoice
                {
                    Language = cells[1],
                    Gender = cells[2].EndsWith("F") ? "female" : "male",
                    Name = cells[3],
                    File = cells[4],
                    Priority = int.Parse(cells[0])
                }).ToList();
            return voices;
        }

        /// <summary>Speaks the text (SSML when <paramref name="ssml"/>) and returns the WAV file espeak-ng wrote.</summary>
        public static byte[] Wav(string text, string voice = null, bool ssml = false, int wordsPerMinute = 175,
            int amplitude = 100)
        {
            var path = Path.GetTempFileName();
            try
            {
                var args = new List<string> { "--stdin", "-w", path, "-s", wordsPerMinute.ToString(), "-a", amplitude.ToString() };
                if (ssml)
                {
                    args.Add("-m");
                }
                if (!string.IsNullOrEmpty(voice))
                {
                    args.AddRange(new[] { "-v", voice });
                }
                Run(args, text);
                return System.IO.File.ReadAllBytes(path);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        /// <summary>Converts a WAV file to raw 16-bit PCM at the given rate and channel count.</summary>
        public static byte[] Pcm(byte[] wav, int sampleRate, int channels)
        {
            using (var reader = new WaveFileReader(new MemoryStream(wav)))
            {
                ISampleProvider samples = reader.ToSampleProvider();
                if (samples.WaveFormat.Channels == 2 && channels == 1)
                {
                    samples = new StereoToMonoSampleProvider(samples);
                }
                if (samples.WaveFormat.SampleRate != sampleRate)
                {
                    samples = new WdlResamplingSampleProvider(samples, sampleRate);
                }
                if (samples.WaveFormat.Channels == 1 && channels == 2)
                {
                    samples = new MonoToStereoSampleProvider(samples);
                }
                var pcm = new SampleToWaveProvider16(samples);
                using (var output = new MemoryStream())
                {
                    var buffer = new byte[16384];
                    int read;
                    while ((read = pcm.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                    return output.ToArray();
                }
            }
        }

        /// <summary>Wraps raw 16-bit PCM in a WAV file.</summary>
        public static byte[] ToWav(byte[] pcm, int sampleRate, int channels)
        {
            using (var output = new MemoryStream())
            {
                using (var writer = new WaveFileWriter(new IgnoreDisposeStream(output), new WaveFormat(sampleRate, 16, channels)))
                {
                    writer.Write(pcm, 0, pcm.Length);
                }
                return output.ToArray();
            }
        }

        private static string Run(IEnumerable<string> args, string input)
        {
            var start = new ProcessStartInfo("espeak-ng")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                var stdout = process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("espeak-ng failed: " + stderr.Trim());
                }
                return stdout.Result;
            }
        }
    }
}

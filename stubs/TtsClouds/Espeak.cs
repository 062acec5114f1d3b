// The speech of the TTS cloud stand-ins: Debian's espeak-ng speaks the text (plain or SSML) with one of its voices;
// the WAV it writes is resampled to the asked rate, and MP3 is encoded with Debian's lame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace TtsClouds
{
    public class EspeakVoice
    {
        // espeak-ng's language code (its voice id, e.g. "en-us"), name ("English (America)") and gender ("Male", "Female").
        public string Language { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }

        // The name in one word ("EnglishAmerica"), for services whose voice names are built from parts.
        public string Word => new string(Name.Where(char.IsLetterOrDigit).ToArray());
    }

    public static class Espeak
    {
        private static List<EspeakVoice> _voices;

        // "espeak-ng --voices" lists: priority, language, age/gender, name, file, other languages.
        public static List<EspeakVoice> Voices => _voices ?? (_voices = Run("espeak-ng", "--voices", null).Split('\n').Skip(1)
            .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            .Where(columns => columns.Length >= 5)
            .Select(columns => new EspeakVoice
            {
                Language = columns[1],
                Name = columns[3].Replace('_', ' ').Trim(),
                Gender = columns[2].EndsWith("F") ? "Female" : "Male",
            })
            .GroupBy(voice => voice.Language).Select(group => group.First()).ToList());

        public static EspeakVoice Find(string key) =>
            Voices.FirstOrDefault(v => string.Equals(v.Language, key, StringComparison.OrdinalIgnoreCase) || v.Name == key);

        // 16-bit mono PCM at the sample rate.
        public static byte[] Pcm(EspeakVoice voice, string text, bool ssml, int sampleRate)
        {
            var wave = Speak(voice, text, ssml);
            try
            {
                using (var reader = new WaveFileReader(wave))
                {
                    ISampleProvider samples = reader.ToSampleProvider();
                    if (samples.WaveFormat.SampleRate != sampleRate) samples = new WdlResamplingSampleProvider(samples, sampleRate);
                    var pcm = new SampleToWaveProvider16(samples);
                    var output = new MemoryStream();
                    var buffer = new byte[pcm.WaveFormat.AverageBytesPerSecond];
                    int read;
                    while ((read = pcm.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, read);
                    return output.ToArray();
                }
            }
            finally
            {
                File.Delete(wave);
            }
        }

        public static byte[] Wav(EspeakVoice voice, string text, bool ssml, int sampleRate)
        {
            var pcm = Pcm(voice, text, ssml, sampleRate);
            var output = new MemoryStream();
            WaveFileWriter.WriteWavFileToStream(output, new RawSourceWaveStream(pcm, 0, pcm.Length, new WaveFormat(sampleRate, 16, 1)));
            return output.ToArray();
        }

        public static byte[] Mp3(EspeakVoice voice, string text, bool ssml, int sampleRate, int kilobitsPerSecond)
        {
            var wave = Path.GetTempFileName();
            var mp3 = wave + ".mp3";
            try
            {
                File.WriteAllBytes(wave, Wav(voice, text, ssml, sampleRate));
                Run("lame", "--quiet -b " + kilobitsPerSecond + " \"" + wave + "\" \"" + mp3 + "\"", mp3);
                return File.ReadAllBytes(mp3);
            }
            finally
            {
                File.Delete(wave);
                File.Delete(mp3);
            }
        }

        // Speaks into a WAV file (espeak-ng's own 22.05 kHz) and returns its path.
        private static string Speak(EspeakVoice voice, string text, bool ssml)
        {
            var input = Path.GetTempFileName();
            var wave = input + ".wav";
            try
            {
                File.WriteAllText(input, text, new UTF8Encoding(false));
                Run("espeak-ng", (ssml ? "-m " : "") + "-v " + voice.Language + " -w \"" + wave + "\" -f \"" + input + "\"", wave);
                return wave;
            }
            finally
            {
                File.Delete(input);
            }
        }

        private static string Run(string program, string arguments, string expectedFile)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 || (expectedFile != null && !File.Exists(expectedFile)))
                    throw new InvalidOperationException(program + " failed: " + error.Result);
                return output;
            }
        }
    }
}

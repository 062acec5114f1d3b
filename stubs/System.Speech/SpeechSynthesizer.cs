// Stand-in for Windows' System.Speech (SAPI 5), which runs on Windows only. It really synthesizes: the installed voices
// are Debian's espeak-ng voices, and speaking hands the SSML to espeak-ng and converts the WAV it writes to the asked
// format. Only the members that the Windows-voices engine calls are here; speaking to the default audio device
// is not played (the engine always speaks into a stream).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Speech.AudioFormat;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample { Eight = 8, Sixteen = 16 }

    public enum AudioChannel { Mono = 1, Stereo = 2 }

    public class SpeechAudioFormatInfo
    {
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = (int)bitsPerSample;
            ChannelCount = (int)channel;
        }

        public int SamplesPerSecond { get; }
        public int BitsPerSample { get; }
        public int ChannelCount { get; }
    }
}

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        internal VoiceInfo(string name, CultureInfo culture, string espeakVoice)
        {
            Name = name;
            Culture = culture;
            EspeakVoice = espeakVoice;
        }

        public string Name { get; }
        public CultureInfo Culture { get; }
        internal string EspeakVoice { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo) { VoiceInfo = voiceInfo; }

        public VoiceInfo VoiceInfo { get; }
        public bool Enabled { get; set; } = true;
    }

    public class SpeechSynthesizer : IDisposable
    {
        private static ReadOnlyCollection<InstalledVoice> _installed;
        private VoiceInfo _voice;
        private Stream _output;
        private SpeechAudioFormatInfo _format;

        public int Rate { get; set; }

        public int Volume { get; set; } = 100;

        private VoiceInfo CurrentVoice => _voice ?? GetInstalledVoices().FirstOrDefault()?.VoiceInfo;

        // "espeak-ng --voices" lists: priority, language, age/gender, name, file, other languages.
        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            if (_installed != null) return _installed;
            var voices = new List<InstalledVoice>();
            foreach (var line in Run("--voices", null).Split('\n').Skip(1))
            {
                var columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 5) continue;
                CultureInfo culture;
                try { culture = new CultureInfo(columns[1]); }
                catch (ArgumentException) { culture = null; }
                voices.Add(new InstalledVoice(new VoiceInfo("eSpeak " + columns[3].Replace('_', ' '), culture, columns[1])));
            }

            return _installed = voices.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            _voice = GetInstalledVoices().Select(v => v.VoiceInfo).FirstOrDefault(v => v.Name == name)
                     ?? throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        public void SetOutputToDefaultAudioDevice()
        {
            _output = null;
        }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            _output = audioDestination;
            _format = formatInfo;
        }

        public void SpeakSsml(string textToSpeak)
        {
            var input = Path.GetTempFileName();
            var wave = input + ".wav";
            try
            {
                File.WriteAllText(input, textToSpeak, new UTF8Encoding(false));
                var wordsPerMinute = (int)(175 * Math.Pow(3, Math.Max(-10, Math.Min(10, Rate)) / 10.0));
                Run("-m -v " + CurrentVoice.EspeakVoice + " -s " + wordsPerMinute + " -a " + Volume + " -w \"" + wave + "\" -f \"" + input + "\"", wave);
                if (_output == null) return;

                using (var reader = new WaveFileReader(wave))
                {
                    ISampleProvider samples = reader.ToSampleProvider();
                    if (samples.WaveFormat.SampleRate != _format.SamplesPerSecond)
                        samples = new WdlResamplingSampleProvider(samples, _format.SamplesPerSecond);
                    if (samples.WaveFormat.Channels == 1 && _format.ChannelCount == 2)
                        samples = new MonoToStereoSampleProvider(samples);
                    var pcm = new SampleToWaveProvider16(samples);
                    var buffer = new byte[pcm.WaveFormat.AverageBytesPerSecond];
                    int read;
                    while ((read = pcm.Read(buffer, 0, buffer.Length)) > 0)
                        _output.Write(buffer, 0, read);
                }
            }
            finally
            {
                File.Delete(input);
                File.Delete(wave);
            }
        }

        private static string Run(string arguments, string expectedFile)
        {
            var start = new ProcessStartInfo("espeak-ng", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 || (expectedFile != null && !File.Exists(expectedFile)))
                    throw new InvalidOperationException("espeak-ng failed: " + error);
                return output;
            }
        }

        public void Dispose()
        {
        }
    }
}

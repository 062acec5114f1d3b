// Stand-in for the Microsoft.CognitiveServices.Speech package (Azure Speech SDK, native code), which no registry here
// serves for this program. It has only the members that the Azure engine calls, and makes the same two calls of
// Azure's text-to-speech REST API (GET cognitiveservices/voices/list, POST cognitiveservices/v1) to the region's endpoint,
// or to the one that the environment variable AZURE_TTS_ENDPOINT names.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;
using Newtonsoft.Json.Linq;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig
    {
    }
}

namespace Microsoft.CognitiveServices.Speech
{
    public enum SpeechSynthesisOutputFormat { Riff48Khz16BitMonoPcm }

    public enum ResultReason { Canceled, SynthesizingAudioCompleted }

    public class SpeechConfig
    {
        private SpeechConfig() { }

        internal string SubscriptionKey { get; private set; }
        internal string Endpoint { get; private set; }
        internal string OutputFormat { get; private set; } = "riff-48khz-16bit-mono-pcm";

        public string SpeechSynthesisVoiceName { get; set; }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new SpeechConfig
        {
            SubscriptionKey = subscriptionKey,
            Endpoint = (Environment.GetEnvironmentVariable("AZURE_TTS_ENDPOINT") ?? "https://" + region + ".tts.speech.microsoft.com").TrimEnd('/') + "/",
        };

        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format)
        {
            OutputFormat = "riff-48khz-16bit-mono-pcm";
        }
    }

    public class VoiceInfo
    {
        public string Name { get; internal set; }
        public string ShortName { get; internal set; }
        public string Locale { get; internal set; }
    }

    public class SynthesisVoicesResult
    {
        public ReadOnlyCollection<VoiceInfo> Voices { get; internal set; }
    }

    public class SpeechSynthesisResult
    {
        public ResultReason Reason { get; internal set; }
        internal byte[] AudioData { get; set; }
        internal string ErrorDetails { get; set; }
        internal int ErrorCode { get; set; }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public int ErrorCode { get; private set; }
        public string ErrorDetails { get; private set; }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result) =>
            new SpeechSynthesisCancellationDetails { ErrorCode = result.ErrorCode, ErrorDetails = result.ErrorDetails };
    }

    public class AudioDataStream : IDisposable
    {
        private readonly MemoryStream _audio;

        private AudioDataStream(byte[] audio) { _audio = new MemoryStream(audio); }

        public static AudioDataStream FromResult(SpeechSynthesisResult result) => new AudioDataStream(result.AudioData);

        public uint ReadData(byte[] buffer) => (uint)_audio.Read(buffer, 0, buffer.Length);

        public void Dispose() => _audio.Dispose();
    }

    public class SpeechSynthesizer
    {
        private readonly SpeechConfig _config;
        private readonly HttpClient _http = new HttpClient();

        public SpeechSynthesizer(SpeechConfig config) : this(config, null) { }

        public SpeechSynthesizer(SpeechConfig config, AudioConfig audioConfig)
        {
            _config = config;
            _http.BaseAddress = new Uri(config.Endpoint);
            _http.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", config.SubscriptionKey);
        }

        public async Task<SynthesisVoicesResult> GetVoicesAsync(string locale = "")
        {
            var response = await _http.GetAsync("cognitiveservices/voices/list").ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) throw new HttpRequestException("Azure Speech: " + (int)response.StatusCode + " " + text);
            return new SynthesisVoicesResult
            {
                Voices = JArray.Parse(text)
                    .Where(v => string.IsNullOrEmpty(locale) || (string)v["Locale"] == locale)
                    .Select(v => new VoiceInfo { Name = (string)v["Name"], ShortName = (string)v["ShortName"], Locale = (string)v["Locale"] })
                    .ToList().AsReadOnly(),
            };
        }

        public async Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "cognitiveservices/v1") { Content = new StringContent(ssml, Encoding.UTF8, "application/ssml+xml") };
            request.Headers.Add("X-Microsoft-OutputFormat", _config.OutputFormat);
            var response = await _http.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return new SpeechSynthesisResult { Reason = ResultReason.Canceled, ErrorCode = (int)response.StatusCode, ErrorDetails = await response.Content.ReadAsStringAsync().ConfigureAwait(false) };
            return new SpeechSynthesisResult { Reason = ResultReason.SynthesizingAudioCompleted, AudioData = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) };
        }
    }
}

// Stand-in for the Google.Cloud.TextToSpeech.V1 package (gRPC client), which no registry here serves for this program.
// It has only the members that the Google engine calls, and makes the same two calls of Google's text-to-speech REST API
// (GET v1/voices, POST v1/text:synthesize) to texttospeech.googleapis.com, or to the endpoint that the environment
// variable GOOGLE_TTS_ENDPOINT names. The service key file must exist and be JSON; each request carries the service
// account's self-signed JWT as its bearer token (as Google takes it in place of an OAuth token): the key file's
// client_email as issuer, signed with the key file's private_key (HMAC-SHA256 here, where Google's keys are RSA).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Cloud.TextToSpeech.V1
{
    public enum SsmlVoiceGender { Unspecified, Male, Female, Neutral }

    public enum AudioEncoding { Unspecified, Linear16, Mp3, OggOpus, Mulaw, Alaw }

    public class Voice
    {
        public RepeatedField<string> LanguageCodes { get; } = new RepeatedField<string>();
        public string Name { get; set; }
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

    public class TextToSpeechClientBuilder
    {
        public string CredentialsPath { get; set; }

        public TextToSpeechClient Build()
        {
            var credentials = JObject.Parse(File.ReadAllText(CredentialsPath));
            return new TextToSpeechClient(credentials);
        }
    }

    public class TextToSpeechClient
    {
        private readonly HttpClient _http = new HttpClient();
        private readonly JObject _credentials;

        internal TextToSpeechClient(JObject credentials)
        {
            _credentials = credentials;
            _http.BaseAddress = new Uri((Environment.GetEnvironmentVariable("GOOGLE_TTS_ENDPOINT") ?? "https://texttospeech.googleapis.com").TrimEnd('/') + "/");
        }

        public async Task<ListVoicesResponse> ListVoicesAsync(ListVoicesRequest request)
        {
            var json = await Send(new HttpRequestMessage(HttpMethod.Get, "v1/voices")).ConfigureAwait(false);
            var result = new ListVoicesResponse();
            foreach (var item in json["voices"] ?? new JArray())
            {
                var voice = new Voice
                {
                    Name = (string)item["name"],
                    SsmlGender = Enum.TryParse((string)item["ssmlGender"], true, out SsmlVoiceGender gender) ? gender : SsmlVoiceGender.Unspecified,
                    NaturalSampleRateHertz = (int?)item["naturalSampleRateHertz"] ?? 24000,
                };
                voice.LanguageCodes.AddRange(item["languageCodes"].Select(code => (string)code));
                result.Voices.Add(voice);
            }

            return result;
        }

        public async Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesisInput input, VoiceSelectionParams voice, AudioConfig audioConfig)
        {
            var body = new JObject
            {
                ["input"] = new JObject { ["ssml"] = input.Ssml },
                ["voice"] = new JObject { ["languageCode"] = voice.LanguageCode, ["name"] = voice.Name, ["ssmlGender"] = voice.SsmlGender.ToString().ToUpperInvariant() },
                ["audioConfig"] = new JObject { ["audioEncoding"] = audioConfig.AudioEncoding.ToString().ToUpperInvariant(), ["sampleRateHertz"] = audioConfig.SampleRateHertz },
            };
            var json = await Send(new HttpRequestMessage(HttpMethod.Post, "v1/text:synthesize") { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") }).ConfigureAwait(false);
            return new SynthesizeSpeechResponse { AudioContent = ByteString.FromBase64((string)json["audioContent"]) };
        }

        private async Task<JObject> Send(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            var response = await _http.SendAsync(request).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) throw new HttpRequestException("Google text-to-speech: " + (int)response.StatusCode + " " + text);
            return JObject.Parse(text);
        }

        private string Token()
        {
            var claims = new JObject { ["iss"] = _credentials["client_email"], ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            var unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)_credentials["private_key"] ?? "")))
                return unsigned + "." + Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(unsigned)));
        }

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

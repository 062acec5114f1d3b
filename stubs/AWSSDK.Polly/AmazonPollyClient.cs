// Stand-in for the AWSSDK.Polly package (Amazon Polly), which no registry here serves. It has only the members that the
// Amazon Polly engine calls, and makes the same two calls of Polly's REST API (GET v1/voices, POST v1/speech) to the
// endpoint that the real SDK would use: AWS_ENDPOINT_URL_POLLY or AWS_ENDPOINT_URL when set, else the region's.
// Requests are not signed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Polly.Model;
using Amazon.Runtime;
using Newtonsoft.Json.Linq;

namespace Amazon
{
    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        private RegionEndpoint(string systemName) { SystemName = systemName; }

        public string SystemName { get; }
    }
}

namespace Amazon.Runtime
{
    public class BasicAWSCredentials
    {
        public BasicAWSCredentials(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        internal string AccessKey { get; }
        internal string SecretKey { get; }
    }

    public class ConstantClass
    {
        protected ConstantClass(string value) { Value = value; }

        public string Value { get; }

        public override bool Equals(object obj) => obj is ConstantClass other && other.Value == Value;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => Value;
    }
}

namespace Amazon.Polly
{
    public class Engine : ConstantClass
    {
        public static readonly Engine Neural = new Engine("neural");
        public static readonly Engine Standard = new Engine("standard");

        private Engine(string value) : base(value) { }

        public static Engine FindValue(string value) => new Engine(value);
    }

    public class LanguageCode : ConstantClass
    {
        public LanguageCode(string value) : base(value) { }
    }

    public class OutputFormat : ConstantClass
    {
        public static readonly OutputFormat Pcm = new OutputFormat("pcm");

        private OutputFormat(string value) : base(value) { }
    }

    public class TextType : ConstantClass
    {
        public static readonly TextType Ssml = new TextType("ssml");

        private TextType(string value) : base(value) { }
    }

    public class AmazonPollyClient
    {
        private readonly HttpClient _http = new HttpClient();

        public AmazonPollyClient(BasicAWSCredentials credentials, RegionEndpoint region)
        {
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_POLLY") ?? Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")
                           ?? "https://polly." + region.SystemName + ".amazonaws.com";
            _http.BaseAddress = new Uri(endpoint.TrimEnd('/') + "/");
        }

        public async Task<DescribeVoicesResponse> DescribeVoicesAsync(DescribeVoicesRequest request, CancellationToken cancellationToken = default)
        {
            var response = await _http.GetAsync("v1/voices", cancellationToken).ConfigureAwait(false);
            var json = JObject.Parse(await Read(response).ConfigureAwait(false));
            return new DescribeVoicesResponse
            {
                Voices = json["Voices"].Select(v => new Amazon.Polly.Model.Voice
                {
                    Id = (string)v["Id"],
                    Name = (string)v["Name"],
                    LanguageName = (string)v["LanguageName"],
                    LanguageCode = new LanguageCode((string)v["LanguageCode"]),
                    SupportedEngines = v["SupportedEngines"]?.Select(e => (string)e).ToList() ?? new List<string> { "standard" },
                }).ToList(),
            };
        }

        public async Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesizeSpeechRequest request, CancellationToken cancellationToken = default)
        {
            var body = new JObject
            {
                ["Engine"] = request.Engine?.Value,
                ["OutputFormat"] = request.OutputFormat?.Value,
                ["SampleRate"] = request.SampleRate,
                ["Text"] = request.Text,
                ["TextType"] = request.TextType?.Value,
                ["VoiceId"] = request.VoiceId,
            };
            var response = await _http.PostAsync("v1/speech", new StringContent(body.ToString(), Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false);
            await Read(response).ConfigureAwait(false);
            return new SynthesizeSpeechResponse { AudioStream = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)) };
        }

        private static async Task<string> Read(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) throw new HttpRequestException("Amazon Polly: " + (int)response.StatusCode + " " + text);
            return text;
        }
    }
}

namespace Amazon.Polly.Model
{
    public class Voice
    {
        public string Id { get; set; }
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
        public List<Amazon.Polly.Model.Voice> Voices { get; set; }
    }

    public class SynthesizeSpeechRequest
    {
        public string VoiceId { get; set; }
        public Engine Engine { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public string SampleRate { get; set; }
        public string Text { get; set; }
        public TextType TextType { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}

// Stand-in for the AWSSDK.Polly package (Amazon Polly), which no registry here serves. It has only the members that the
// Amazon Polly engine calls, and makes the same two calls of Polly's REST API (GET v1/voices, POST v1/speech) to the
// endpoint that the real SDK would use: AWS_ENDPOINT_URL_POLLY or AWS_ENDPOINT_URL when set, else the region's.
// Requests are signed as AWS requests are: the access key id in the Authorization header and an HMAC-SHA256 signature
// made with the secret key (over the method, path, date and body; not Signature Version 4's canonical form).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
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
        private readonly BasicAWSCredentials _credentials;
        private readonly RegionEndpoint _region;

        public AmazonPollyClient(BasicAWSCredentials credentials, RegionEndpoint region)
        {
            _credentials = credentials;
            _region = region;
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_POLLY") ?? Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")
                           ?? "https://polly." + region.SystemName + ".amazonaws.com";
            _http.BaseAddress = new Uri(endpoint.TrimEnd('/') + "/");
        }

        public async Task<DescribeVoicesResponse> DescribeVoicesAsync(DescribeVoicesRequest request, CancellationToken cancellationToken = default)
        {
            var response = await _http.SendAsync(Signed(HttpMethod.Get, "v1/voices", ""), cancellationToken).ConfigureAwait(false);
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
            var response = await _http.SendAsync(Signed(HttpMethod.Post, "v1/speech", body.ToString()), cancellationToken).ConfigureAwait(false);
            await Read(response).ConfigureAwait(false);
            return new SynthesizeSpeechResponse { AudioStream = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)) };
        }

        private HttpRequestMessage Signed(HttpMethod method, string path, string body)
        {
            var request = new HttpRequestMessage(method, path);
            if (method == HttpMethod.Post) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            var date = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'");
            var signed = method.Method + "\n" + new Uri(_http.BaseAddress, path).AbsolutePath + "\n" + date + "\n" + body;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_credentials.SecretKey ?? "")))
            {
                var signature = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed))).Replace("-", "").ToLowerInvariant();
                request.Headers.Add("X-Amz-Date", date);
                request.Headers.Authorization = new AuthenticationHeaderValue("AWS4-HMAC-SHA256", "Credential=" + _credentials.AccessKey + "/" + date.Substring(0, 8)
                    + "/" + _region.SystemName + "/polly/aws4_request, SignedHeaders=x-amz-date, Signature=" + signature);
            }

            return request;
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

// Stand-in for the IBM.Watson.TextToSpeech.v1 package (and IBM.Cloud.SDK.Core), which no registry here serves for this
// program. It has only the members that the Watson engine calls. Like the real SDK, it reads its service credentials
// (TEXT_TO_SPEECH_APIKEY, TEXT_TO_SPEECH_URL) from the file that IBM_CREDENTIALS_FILE names, and makes the same two calls
// of Watson's REST API (GET v1/voices, POST v1/synthesize) to that URL, with the API key as basic authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using IBM.Cloud.SDK.Core.Http;
using IBM.Watson.TextToSpeech.v1.Model;
using Newtonsoft.Json.Linq;

namespace IBM.Cloud.SDK.Core.Authentication.Iam
{
}

namespace IBM.Cloud.SDK.Core.Http
{
    public class DetailedResponse<T>
    {
        public T Result { get; set; }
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
        public List<IBM.Watson.TextToSpeech.v1.Model.Voice> _Voices { get; set; }
    }
}

namespace IBM.Watson.TextToSpeech.v1
{
    public class TextToSpeechService
    {
        private readonly HttpClient _http = new HttpClient();

        public TextToSpeechService()
        {
            var properties = File.ReadAllLines(Environment.GetEnvironmentVariable("IBM_CREDENTIALS_FILE") ?? "ibm-credentials.env")
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
            _http.BaseAddress = new Uri(properties["TEXT_TO_SPEECH_URL"].TrimEnd('/') + "/");
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("apikey:" + properties["TEXT_TO_SPEECH_APIKEY"])));
        }

        public DetailedResponse<Voices> ListVoices()
        {
            var json = JObject.Parse(Encoding.UTF8.GetString(Send(new HttpRequestMessage(HttpMethod.Get, "v1/voices"))));
            return new DetailedResponse<Voices>
            {
                Result = new Voices
                {
                    _Voices = json["voices"].Select(v => new IBM.Watson.TextToSpeech.v1.Model.Voice { Name = (string)v["name"], Gender = (string)v["gender"], Language = (string)v["language"] }).ToList(),
                },
            };
        }

        public DetailedResponse<MemoryStream> Synthesize(string text, string accept = null, string voice = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "v1/synthesize?voice=" + Uri.EscapeDataString(voice))
            {
                Content = new StringContent(new JObject { ["text"] = text }.ToString(), Encoding.UTF8, "application/json"),
            };
            request.Headers.TryAddWithoutValidation("Accept", accept);
            return new DetailedResponse<MemoryStream> { Result = new MemoryStream(Send(request)) };
        }

        private byte[] Send(HttpRequestMessage request)
        {
            var response = _http.SendAsync(request).Result;
            var body = response.Content.ReadAsByteArrayAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException("Watson text-to-speech: " + (int)response.StatusCode + " " + Encoding.UTF8.GetString(body));
            return body;
        }
    }
}

// Stand-in for Google Cloud Text-to-Speech's REST API (GET v1/voices, POST v1/text:synthesize), as the
// Google.Cloud.TextToSpeech.V1 stand-in calls it: the bearer token must be a JWT issued by the server's user and signed
// with the server's key, as that SDK stand-in makes it from the service key file.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class GoogleCloud : CloudService
    {
        private const int NaturalSampleRate = 24000;

        public override void Handle(HttpListenerContext context, string path)
        {
            if (!Authorized(context))
            {
                Refuse(context, 401, "Request had invalid authentication credentials.");
            }
            else if (path == "v1/voices")
            {
                Send(context, 200, new JObject
                {
                    ["voices"] = new JArray(Espeak.Voices.Select(v => new JObject
                    {
                        ["languageCodes"] = new JArray(v.Language), ["name"] = v.Language + "-eSpeak-" + v.Word,
                        ["ssmlGender"] = v.Gender.ToUpperInvariant(), ["naturalSampleRateHertz"] = NaturalSampleRate,
                    })),
                });
            }
            else if (path == "v1/text:synthesize")
            {
                var request = ReadJson(context);
                var input = request["input"];
                var voice = Voice((string)request["voice"]["languageCode"]);
                var rate = (int?)request["audioConfig"]["sampleRateHertz"] is int asked && asked > 0 ? asked : NaturalSampleRate;
                if ((string)request["audioConfig"]["audioEncoding"] != "LINEAR16")
                {
                    Refuse(context, 400, "Unsupported audio encoding: " + request["audioConfig"]["audioEncoding"]);
                    return;
                }

                // LINEAR16 comes with a WAV header.
                var audio = Espeak.Wav(voice, (string)input["ssml"] ?? (string)input["text"], input["ssml"] != null, rate);
                Send(context, 200, new JObject { ["audioContent"] = Convert.ToBase64String(audio) });
            }
            else
            {
                Unknown(context, path);
            }
        }

        private bool Authorized(HttpListenerContext context)
        {
            var token = (context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "").Split('.');
            if (token.Length != 3) return false;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Server.Key)))
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(token[0] + "." + token[1]))).TrimEnd('=').Replace('+', '-').Replace('/', '_') != token[2])
                    return false;
            var claims = token[1].Replace('-', '+').Replace('_', '/');
            return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(claims.PadRight(claims.Length + (4 - claims.Length % 4) % 4, '='))))["iss"] == Server.User;
        }
    }
}

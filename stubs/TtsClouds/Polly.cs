// Stand-in for Amazon Polly's REST API (GET v1/voices, POST v1/speech), as the AWSSDK.Polly stand-in calls it.
// Each request must carry the server's user as the access key id and the signature that the SDK stand-in makes with the
// server's key.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class PollyCloud : CloudService
    {
        public override void Handle(HttpListenerContext context, string path)
        {
            var body = ReadText(context);
            if (!Signed(context, body))
            {
                Refuse(context, 403, "The security token included in the request is invalid.");
            }
            else if (path == "v1/voices")
            {
                Send(context, 200, new JObject
                {
                    ["Voices"] = new JArray(Espeak.Voices.Select(v => new JObject
                    {
                        ["Id"] = v.Language, ["Name"] = v.Name, ["Gender"] = v.Gender, ["LanguageCode"] = v.Language,
                        ["LanguageName"] = v.Name, ["SupportedEngines"] = new JArray("standard"),
                    })),
                });
            }
            else if (path == "v1/speech")
            {
                var request = JObject.Parse(body);
                if ((string)request["OutputFormat"] != "pcm")
                {
                    Refuse(context, 400, "Unsupported output format: " + request["OutputFormat"]);
                    return;
                }

                var pcm = Espeak.Pcm(Voice((string)request["VoiceId"]), (string)request["Text"], (string)request["TextType"] == "ssml",
                    int.Parse((string)request["SampleRate"] ?? "16000"));
                Send(context, 200, pcm, "audio/pcm");
            }
            else
            {
                Unknown(context, path);
            }
        }

        private bool Signed(HttpListenerContext context, string body)
        {
            var authorization = Regex.Match(context.Request.Headers["Authorization"] ?? "", "^AWS4-HMAC-SHA256 Credential=([^/]*)/.*Signature=([0-9a-f]+)$");
            var signed = context.Request.HttpMethod + "\n" + context.Request.Url.AbsolutePath + "\n" + context.Request.Headers["X-Amz-Date"] + "\n" + body;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Server.Key)))
                return authorization.Groups[1].Value == Server.User
                       && authorization.Groups[2].Value == BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed))).Replace("-", "").ToLowerInvariant();
        }
    }
}

// Stand-in for Amazon Polly's REST API (GET v1/voices, POST v1/speech), as the AWSSDK.Polly stand-in calls it.
// That SDK stand-in does not sign its requests, so there is no key to check here.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class PollyCloud : CloudService
    {
        public override void Handle(HttpListenerContext context, string path)
        {
            if (path == "v1/voices")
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
                var request = ReadJson(context);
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
    }
}

// Stand-in for Google Cloud Text-to-Speech's REST API (GET v1/voices, POST v1/text:synthesize), as the
// Google.Cloud.TextToSpeech.V1 stand-in calls it. That SDK stand-in sends no OAuth token, so there is no key to check.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class GoogleCloud : CloudService
    {
        private const int NaturalSampleRate = 24000;

        public override void Handle(HttpListenerContext context, string path)
        {
            if (path == "v1/voices")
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
    }
}

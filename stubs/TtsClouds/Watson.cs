// Stand-in for IBM Watson Text to Speech's REST API (GET v1/voices, POST v1/synthesize), as the
// IBM.Watson.TextToSpeech.v1 stand-in calls it: basic authentication with the user "apikey" and the server's key.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class WatsonCloud : CloudService
    {
        public override void Handle(HttpListenerContext context, string path)
        {
            var credentials = Basic(context);
            if (credentials[0] != "apikey" || credentials[1] != Server.Key)
            {
                Refuse(context);
            }
            else if (path == "v1/voices")
            {
                Send(context, 200, new JObject
                {
                    ["voices"] = new JArray(Espeak.Voices.Select(v => new JObject
                    {
                        ["name"] = Name(v), ["language"] = v.Language, ["gender"] = v.Gender.ToLowerInvariant(),
                        ["description"] = v.Name, ["url"] = Server.Url("watson") + "v1/voices/" + Name(v),
                    })),
                });
            }
            else if (path == "v1/synthesize")
            {
                var voice = Voice(context.Request.QueryString["voice"], Name);
                // The speak element's language is not the voice's: espeak-ng gets the SSML without it.
                var ssml = Regex.Replace((string)ReadJson(context)["text"], " xml:lang=\"[^\"]*\"", "");
                // audio/l16;rate=N is raw little-endian PCM; audio/wav a WAV file (22.05 kHz unless a rate is given).
                var accept = context.Request.Headers["Accept"] ?? "audio/wav";
                var rate = Regex.Match(accept, "rate=(\\d+)") is Match m && m.Success ? int.Parse(m.Groups[1].Value) : 22050;
                if (accept.StartsWith("audio/l16"))
                    Send(context, 200, Espeak.Pcm(voice, ssml, true, rate), accept);
                else if (accept.StartsWith("audio/wav"))
                    Send(context, 200, Espeak.Wav(voice, ssml, true, rate), accept);
                else
                    Refuse(context, 406, "Unsupported audio format: " + accept);
            }
            else
            {
                Unknown(context, path);
            }
        }

        private static string Name(EspeakVoice voice) => voice.Language + "_" + voice.Word + "Voice";
    }
}

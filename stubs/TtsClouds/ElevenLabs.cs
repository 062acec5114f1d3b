// Stand-in for the ElevenLabs REST API (voices, models, voices/settings/default, text-to-speech/{voice}), as the
// ElevenLabsClient (004) calls it: every request must carry the server's key as "xi-api-key".
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class ElevenLabsCloud : CloudService
    {
        private const string Model = "eleven_espeak_ng";

        public override void Handle(HttpListenerContext context, string path)
        {
            if (context.Request.Headers["xi-api-key"] != Server.Key)
            {
                Refuse(context, 401, "Invalid API key");
            }
            else if (path == "voices")
            {
                Send(context, 200, new JObject
                {
                    ["voices"] = new JArray(Espeak.Voices.Select(v => new JObject
                    {
                        ["voice_id"] = v.Language, ["name"] = v.Name, ["category"] = "premade", ["description"] = "espeak-ng " + v.Language,
                        ["labels"] = new JObject { ["accent"] = v.Language, ["age"] = "adult", ["gender"] = v.Gender.ToLowerInvariant() },
                        ["high_quality_base_model_ids"] = new JArray(Model),
                    })),
                });
            }
            else if (path == "models")
            {
                Send(context, 200, new JArray(new JObject { ["model_id"] = Model, ["name"] = "Eleven eSpeak NG", ["can_do_text_to_speech"] = true }));
            }
            else if (path == "voices/settings/default")
            {
                Send(context, 200, new JObject { ["stability"] = 0.5, ["similarity_boost"] = 0.75, ["style"] = 0.0, ["use_speaker_boost"] = true });
            }
            else if (path.StartsWith("text-to-speech/"))
            {
                // output_format: mp3_<rate>_<kbps> or pcm_<rate>.
                var voice = Voice(path.Substring("text-to-speech/".Length));
                var text = (string)ReadJson(context)["text"];
                var format = (context.Request.QueryString["output_format"] ?? "mp3_44100_128").Split('_');
                if (format[0] == "mp3" && format.Length == 3)
                    Send(context, 200, Espeak.Mp3(voice, text, false, int.Parse(format[1]), int.Parse(format[2])), "audio/mpeg");
                else if (format[0] == "pcm" && format.Length == 2)
                    Send(context, 200, Espeak.Pcm(voice, text, false, int.Parse(format[1])), "audio/pcm");
                else
                    Refuse(context, 400, "Unsupported output format");
            }
            else
            {
                Unknown(context, path);
            }
        }
    }
}

// Stand-in for the AllaVel (CereVoice Cloud style) REST API (auth, logout, voices, speak), as the SpeechApiClient (003)
// calls it: "auth" takes the server's user and key as basic authentication and gives a bearer token for the others.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class AllaVelCloud : CloudService
    {
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();

        public override void Handle(HttpListenerContext context, string path)
        {
            var token = (context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            if (path == "auth")
            {
                var credentials = Basic(context);
                if (credentials[0] != Server.User || credentials[1] != Server.Key)
                {
                    Refuse(context, 401, "Invalid e-mail or password");
                    return;
                }

                token = Guid.NewGuid().ToString("N");
                _tokens[token] = true;
                Send(context, 200, new JObject { ["access_token"] = token, ["refresh_token"] = Guid.NewGuid().ToString("N") });
            }
            else if (!_tokens.ContainsKey(token))
            {
                Refuse(context, 401, "Not logged in");
            }
            else if (path == "logout")
            {
                _tokens.TryRemove(token, out _);
                Send(context, 200, new JObject());
            }
            else if (path == "voices")
            {
                Send(context, 200, new JObject
                {
                    ["voices"] = new JArray(Espeak.Voices.Select(v => new JObject
                    {
                        ["id"] = v.Language, ["name"] = v.Word, ["display_name"] = v.Name, ["voice_type"] = "standard",
                        ["language"] = v.Language, ["accent"] = v.Name, ["region"] = v.Language, ["age"] = "adult",
                        ["gender"] = v.Gender, ["audio_format"] = "raw", ["sample_rate"] = new JArray(16000, 22050),
                    })),
                });
            }
            else if (path == "speak")
            {
                // The body is SSML; the voice, rate and format are in the query: raw 16-bit PCM or a WAV file.
                var query = context.Request.QueryString;
                var voice = Voice(query["voice_id"]);
                var rate = int.Parse(query["sample_rate"] ?? "22050");
                var ssml = ReadText(context);
                if (query["audio_format"] == "raw")
                    Send(context, 200, Espeak.Pcm(voice, ssml, true, rate), "audio/pcm");
                else if (query["audio_format"] == "wav")
                    Send(context, 200, Espeak.Wav(voice, ssml, true, rate), "audio/wav");
                else
                    Refuse(context, 400, "Unsupported audio format: " + query["audio_format"]);
            }
            else
            {
                Unknown(context, path);
            }
        }
    }
}

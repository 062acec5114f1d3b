// Stand-in for Acapela Cloud's REST API (authentication/login and logout, voices, tts/selection), as the AcapelaCloudClient
// (001) calls it: the log-in takes the server's user and key and gives a token that the other requests must carry.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class AcapelaCloud : CloudService
    {
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();

        public override void Handle(HttpListenerContext context, string path)
        {
            var token = (context.Request.Headers["Authorization"] ?? "").Replace("OAuth ", "");
            if (path == "authentication/login")
            {
                var login = ReadJson(context);
                if ((string)login["login"] != Server.User || (string)login["password"] != Server.Key)
                {
                    Refuse(context, 401, "Invalid login or password");
                    return;
                }

                token = Guid.NewGuid().ToString("N");
                _tokens[token] = true;
                Send(context, 200, new JObject { ["token"] = token });
            }
            else if (!_tokens.ContainsKey(token))
            {
                Refuse(context, 401, "Not logged in");
            }
            else if (path == "authentication/logout")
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
                        ["name"] = v.Word, ["gender"] = v.Gender == "Female" ? 1 : 0, ["engine"] = "espeak-ng",
                        ["locale"] = v.Language, ["_language"] = v.Name,
                    })),
                });
            }
            else if (path == "tts/selection")
            {
                // PCM at the asked frequency, in a WAV file or raw, returned as the response ("output": "stream").
                var request = ReadJson(context);
                var voice = Voice((string)request["voice"], v => v.Word);
                var rate = (int?)request["frequency"] ?? 22050;
                if ((string)request["audio_codec"] != "PCM" || (string)request["output"] != "stream")
                    Refuse(context, 400, "Unsupported audio codec or output");
                else if ((string)request["audio_media"] == "WAV")
                    Send(context, 200, Espeak.Wav(voice, (string)request["text"], false, rate), "audio/wav");
                else
                    Send(context, 200, Espeak.Pcm(voice, (string)request["text"], false, rate), "audio/pcm");
            }
            else
            {
                Unknown(context, path);
            }
        }
    }
}

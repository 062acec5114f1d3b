// Stand-in for the MideMex (Uberduck style) REST API (voices, speak-synchronous), as the MidemexClient (012) calls it:
// the voice list is open, speaking takes the server's user and key as basic authentication. Speech is 16-bit PCM
// at 22.05 kHz, as the MideMex engine plays it.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class MideMexCloud : CloudService
    {
        public override void Handle(HttpListenerContext context, string path)
        {
            if (path == "voices")
            {
                Send(context, 200, new JArray(Espeak.Voices.Select(v => new JObject
                {
                    ["model_id"] = "espeak-ng", ["display_name"] = v.Name, ["voicemodel_uuid"] = Uuid(v), ["name"] = v.Language,
                    ["category"] = "espeak-ng", ["language"] = v.Name.Split(' ')[0].ToLowerInvariant(), ["controls"] = false,
                    ["is_private"] = false, ["is_active"] = true, ["is_primary"] = true,
                })));
            }
            else if (path == "speak-synchronous")
            {
                var credentials = Basic(context);
                if (credentials[0] != Server.User || credentials[1] != Server.Key)
                {
                    Refuse(context);
                    return;
                }

                var request = ReadJson(context);
                var voice = Voice((string)request["voicemodel_uuid"], Uuid);
                Send(context, 200, Espeak.Pcm(voice, (string)request["speech"], false, 22050), "audio/pcm");
            }
            else
            {
                Unknown(context, path);
            }
        }

        // A voice model's id, the same on every start.
        private static string Uuid(EspeakVoice voice)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(voice.Language))).ToString();
        }
    }
}

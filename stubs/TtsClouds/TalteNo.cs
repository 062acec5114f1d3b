// Stand-in for TalteNo's (TTS.Monster style) services: tts/voices and the cloud functions getUltraPremiumVoices and
// generateTTS, as the VoiceClient (009) calls them. The voice list and speech take the server's user (user_id) and key
// (api_key); speech is an MP3 file that the answer links to (files/...), served once.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class TalteNoCloud : CloudService
    {
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();

        public override void Handle(HttpListenerContext context, string path)
        {
            if (path == "getUltraPremiumVoices")
            {
                // No voice of this account's plan is ultra-premium.
                Send(context, 200, new JObject { ["voices"] = new JArray() });
            }
            else if (path.StartsWith("files/"))
            {
                if (_files.TryRemove(path.Substring("files/".Length), out var file))
                    Send(context, 200, file, "audio/mpeg");
                else
                    Unknown(context, path);
            }
            else if (path == "tts/voices" || path == "generateTTS")
            {
                var request = ReadJson(context);
                var data = (JObject)request["data"] ?? request;
                if ((string)data["user_id"] != Server.User || (string)data["api_key"] != Server.Key)
                {
                    Refuse(context);
                }
                else if (path == "tts/voices")
                {
                    Send(context, 200, new JObject { ["data"] = new JObject { ["voices"] = new JArray(Espeak.Voices.Select(v => v.Name)) } });
                }
                else
                {
                    // "name" is the voice and the message, split by the first "|".
                    var name = ((string)data["name"]).Split(new[] { '|' }, 2);
                    var file = Guid.NewGuid().ToString("N") + ".mp3";
                    _files[file] = Espeak.Mp3(Voice(name[0]), name[1], false, 44100, 128);
                    Send(context, 200, new JObject { ["status"] = 200, ["data"] = new JObject { ["filePath"] = Server.Url("talteno") + "files/" + file } });
                }
            }
            else
            {
                Unknown(context, path);
            }
        }
    }
}

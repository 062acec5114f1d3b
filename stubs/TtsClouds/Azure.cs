// Stand-in for Azure Speech's text-to-speech REST API (GET cognitiveservices/voices/list, POST cognitiveservices/v1), as
// the Microsoft.CognitiveServices.Speech stand-in calls it: the subscription key must be the server's key.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class AzureCloud : CloudService
    {
        public override void Handle(HttpListenerContext context, string path)
        {
            if (context.Request.Headers["Ocp-Apim-Subscription-Key"] != Server.Key)
            {
                Refuse(context);
            }
            else if (path == "cognitiveservices/voices/list")
            {
                Send(context, 200, new JArray(Espeak.Voices.Select(v => new JObject
                {
                    ["Name"] = "Microsoft Server Speech Text to Speech Voice (" + v.Language + ", " + v.Word + ")",
                    ["ShortName"] = ShortName(v), ["DisplayName"] = v.Name, ["Gender"] = v.Gender,
                    ["Locale"] = v.Language, ["LocaleName"] = v.Name,
                })));
            }
            else if (path == "cognitiveservices/v1")
            {
                // The voice is named in the SSML; espeak-ng gets the rest, without the voice element and language.
                var ssml = ReadText(context);
                var voice = Voice(Regex.Match(ssml, "<voice name=['\"]([^'\"]+)['\"]>").Groups[1].Value, ShortName);
                ssml = Regex.Replace(ssml, "</?voice[^>]*>| xml:lang=['\"][^'\"]*['\"]", "");
                // Formats such as riff-48khz-16bit-mono-pcm, raw-16khz-16bit-mono-pcm, riff-22050hz-16bit-mono-pcm.
                var format = Regex.Match(context.Request.Headers["X-Microsoft-OutputFormat"] ?? "", "^(riff|raw)-(\\d+)(k?)hz-16bit-mono-pcm$");
                if (!format.Success)
                {
                    Refuse(context, 400, "Unsupported output format");
                    return;
                }

                var rate = int.Parse(format.Groups[2].Value) * (format.Groups[3].Value == "k" ? 1000 : 1);
                Send(context, 200, format.Groups[1].Value == "riff" ? Espeak.Wav(voice, ssml, true, rate) : Espeak.Pcm(voice, ssml, true, rate), "audio/wav");
            }
            else
            {
                Unknown(context, path);
            }
        }

        private static string ShortName(EspeakVoice voice) => voice.Language + "-" + voice.Word;
    }
}

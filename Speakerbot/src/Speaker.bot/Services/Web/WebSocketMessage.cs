/*
 * Holds a socket message as a type string plus a JSON object body.
 */
using Newtonsoft.Json.Linq;

namespace Speaker.bot.Services.Web
{
    public class WebSocketMessage
    {
        public string Type { get => _type; set => _type = value; }
        public JObject Body { get => _body; set => _body = value; }

        private string _type;
        private Newtonsoft.Json.Linq.JObject _body;
    }
}

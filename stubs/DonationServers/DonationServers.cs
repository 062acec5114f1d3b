// Stand-in for the Streamlabs and StreamElements servers that tell the program about donations, merch purchases and
// tips, which cannot be had here. One server on this machine speaks the socket.io v2 protocol that both use (engine.io 3
// over WebSocket: the open packet with the ping interval, "40", ping "2" answered with pong "3", "42[name, data]" events):
// Streamlabs' socket API at /streamlabs/socket.io/ (the account's socket token in the address, "event" frames with
// donations and merch), and StreamElements' realtime socket at /streamelements/socket.io/ ("authenticate" with an
// oauth2 token, answered "authenticated" or "unauthorized", then "event" frames with tips) with its OAuth at
// /streamelements/oauth2/ (the authorize page's redirect, and the token endpoint for codes and refresh tokens).
// What the clients sent is recorded (Received); donations, merch and tips are injected through the methods, or
// through the admin address: POST /admin/donation {from, amount, currency, message}, /admin/merch {from, product,
// message}, /admin/tip {username, amount, currency, message}.
// Start: DonationServers.exe [--port PORT] [--streamlabs-token TOKEN]; it prints the settings that point the program
// at it and a StreamElements refresh token to sign in with.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandIns
{
    /// <summary>One socket.io client connection; Streamlabs' and StreamElements' differ in how they sign in.</summary>
    public class SocketIoSession : WebSocketBehavior
    {
        internal DonationServers Server;
        internal string Service;
        internal bool Authenticated;

        protected override void OnOpen() => Server.Open(this);

        protected override void OnClose(CloseEventArgs e) => Server.Close(this);

        protected override void OnMessage(MessageEventArgs e) => Server.OnPacket(this, e.Data);

        internal string Query(string name) => Context.QueryString[name];

        internal void Write(string packet)
        {
            if (State == WebSocketState.Open)
                Send(packet);
        }

        internal void Emit(string name, JToken data) => Write("42" + new JArray(name, data).ToString(Formatting.None));

        internal void Close() => Context.WebSocket.CloseAsync(CloseStatusCode.Normal, "bye");
    }

    public class DonationServers : IDisposable
    {
        private readonly HttpServer _http;
        private readonly List<SocketIoSession> _sessions = new List<SocketIoSession>();
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();

        public DonationServers(int port = 0, string streamlabsToken = "streamlabs-socket-token")
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            StreamlabsToken = streamlabsToken;
            _http = new HttpServer(IPAddress.Loopback, port);
            _http.AddWebSocketService<SocketIoSession>("/streamlabs/socket.io", s => { s.Server = this; s.Service = "streamlabs"; });
            _http.AddWebSocketService<SocketIoSession>("/streamelements/socket.io", s => { s.Server = this; s.Service = "streamelements"; });
            _http.OnGet += (s, e) => Serve(e);
            _http.OnPost += (s, e) => Serve(e);
        }

        public int Port { get; }

        /// <summary>The socket API token of the Streamlabs account.</summary>
        public string StreamlabsToken { get; }

        /// <summary>The StreamElements channel that signs in.</summary>
        public string ChannelId { get; } = Guid.NewGuid().ToString("N").Substring(0, 24);

        /// <summary>What the clients sent, a line each ("streamlabs connect", "streamelements authenticate", "oauth refresh_token" ...).</summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

        public string Url(string path, string scheme = "http") => scheme + "://127.0.0.1:" + Port + "/" + path;

        /// <summary>The settings (environment variables) that point the program at this server.</summary>
        public IEnumerable<string> Settings() => new[]
        {
            "STREAMLABS_SOCKET_ENDPOINT=" + Url("streamlabs/socket.io/", "ws"),
            "STREAMELEMENTS_SOCKET_ENDPOINT=" + Url("streamelements/socket.io/?EIO=3&transport=websocket", "ws"),
            "STREAMELEMENTS_AUTH_ENDPOINT=" + Url("streamelements/oauth2/"),
        };

        public void Start() => _http.Start();

        public void Dispose() => _http.Stop();

        // ---- StreamElements OAuth

        /// <summary>Signs the StreamElements channel in (as its authorize page would): a refresh token for the program to keep.</summary>
        public string SignIn()
        {
            string refresh = Guid.NewGuid().ToString("N");
            lock (_refreshTokens) _refreshTokens.Add(refresh);
            return refresh;
        }

        private void OAuth(HttpRequestEventArgs e, string action)
        {
            var query = e.Request.HttpMethod == "POST" ? Form(Read(e)) : e.Request.QueryString;
            Received.Enqueue("oauth " + (action == "token" ? query["grant_type"] : action));
            if (action == "authorize" && !string.IsNullOrEmpty(query["redirect_uri"]))
            {
                // The channel is taken to have agreed: the page sends the browser back with a code.
                string code = Guid.NewGuid().ToString("N");
                lock (_refreshTokens) _codes[code] = query["redirect_uri"];
                e.Response.Redirect(query["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
                return;
            }
            if (action != "token")
            {
                e.Response.StatusCode = 404;
                return;
            }
            lock (_refreshTokens)
            {
                bool valid = query["grant_type"] == "refresh_token" ? _refreshTokens.Contains(query["refresh_token"] ?? "")
                    : query["grant_type"] == "authorization_code" && _codes.TryGetValue(query["code"] ?? "", out var redirect) && _codes.Remove(query["code"]) && redirect == query["redirect_uri"];
                if (!valid)
                {
                    Send(e, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The grant is not valid" });
                    return;
                }
                string access = Guid.NewGuid().ToString("N"), refresh = query["refresh_token"] ?? SignIn();
                _accessTokens[access] = DateTime.UtcNow.AddDays(30);
                Send(e, 200, new JObject
                {
                    ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = 30 * 24 * 3600, ["token_type"] = "Bearer",
                    ["scope"] = "activities:read",
                });
            }
        }

        private bool IsValid(string accessToken)
        {
            lock (_refreshTokens)
                return accessToken != null && _accessTokens.TryGetValue(accessToken, out var expires) && expires > DateTime.UtcNow;
        }

        // ---- the sockets

        internal void Open(SocketIoSession session)
        {
            session.Write("0" + new JObject { ["sid"] = session.ID, ["upgrades"] = new JArray(), ["pingInterval"] = 25000, ["pingTimeout"] = 60000 }.ToString(Formatting.None));
            if (session.Service == "streamlabs" && session.Query("token") != StreamlabsToken)
            {
                session.Write("44\"Invalid token\"");
                session.Close();
                return;
            }
            // Streamlabs' socket is signed in by its address; StreamElements' waits for "authenticate".
            session.Authenticated = session.Service == "streamlabs";
            lock (_sessions) _sessions.Add(session);
            session.Write("40");
            Received.Enqueue(session.Service + " connect");
        }

        internal void Close(SocketIoSession session)
        {
            lock (_sessions) _sessions.Remove(session);
        }

        internal void OnPacket(SocketIoSession session, string packet)
        {
            if (packet == "2")
            {
                session.Write("3");
                return;
            }
            if (packet == "41")
            {
                session.Close();
                return;
            }
            if (!packet.StartsWith("42"))
                return;
            var frame = JArray.Parse(packet.Substring(2));
            string name = (string)frame[0];
            if (session.Service == "streamelements" && name == "authenticate")
            {
                session.Authenticated = (string)frame[1]?["method"] == "oauth2" && IsValid((string)frame[1]?["token"]);
                if (session.Authenticated)
                    session.Emit("authenticated", new JObject { ["clientId"] = session.ID, ["channelId"] = ChannelId, ["project"] = "realtime", ["message"] = "You are in a maze of dark corridors" });
                else
                    session.Emit("unauthorized", new JObject { ["message"] = "Invalid token" });
            }
            Received.Enqueue(session.Service + " " + name);
        }

        private int Emit(string service, JObject data)
        {
            List<SocketIoSession> targets;
            lock (_sessions)
                targets = _sessions.Where(s => s.Service == service && s.Authenticated).ToList();
            targets.ForEach(s => s.Emit("event", data));
            return targets.Count;
        }

        /// <summary>A Streamlabs donation; returns how many connections were told.</summary>
        public int Donation(string from, decimal amount, string currency = "USD", string message = "")
        {
            string symbol = currency == "USD" ? "$" : currency == "EUR" ? "€" : currency == "GBP" ? "£" : null;
            string formatted = symbol != null ? symbol + amount.ToString("0.00", CultureInfo.InvariantCulture) : amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency;
            return Emit("streamlabs", new JObject
            {
                ["type"] = "donation", ["for"] = "streamlabs", ["event_id"] = Guid.NewGuid().ToString(),
                ["message"] = new JArray(new JObject
                {
                    ["_id"] = Guid.NewGuid().ToString("N"), ["name"] = from, ["from"] = from, ["amount"] = amount.ToString(CultureInfo.InvariantCulture),
                    ["formatted_amount"] = formatted, ["currency"] = currency, ["message"] = message, ["isTest"] = false,
                }),
            });
        }

        /// <summary>A purchase in the Streamlabs merch store.</summary>
        public int Merch(string from, string product, string message = "")
        {
            return Emit("streamlabs", new JObject
            {
                ["type"] = "merch", ["for"] = "streamlabs", ["event_id"] = Guid.NewGuid().ToString(),
                ["message"] = new JArray(new JObject
                {
                    ["_id"] = Guid.NewGuid().ToString("N"), ["name"] = from, ["from"] = from, ["product"] = product, ["message"] = message,
                    ["imageHref"] = Url("streamlabs/merch.png"), ["condition"] = "ON_PURCHASE", ["isTest"] = false,
                }),
            });
        }

        /// <summary>A StreamElements tip to the channel (from a Twitch viewer).</summary>
        public int Tip(string username, decimal amount, string currency = "USD", string message = "")
        {
            return Emit("streamelements", new JObject
            {
                ["_id"] = Guid.NewGuid().ToString("N"), ["channel"] = ChannelId, ["type"] = "tip", ["provider"] = "twitch", ["flagged"] = false,
                ["createdAt"] = DateTime.UtcNow.ToString("o"),
                ["data"] = new JObject
                {
                    ["tipId"] = Guid.NewGuid().ToString("N"), ["username"] = username, ["displayName"] = username, ["amount"] = amount,
                    ["currency"] = currency, ["message"] = message, ["avatar"] = Url("streamelements/avatar.png"),
                },
            });
        }

        // ---- HTTP

        private void Serve(HttpRequestEventArgs e)
        {
            // One request to a connection: the clients' reuse of a kept-alive connection is not always understood by this server.
            e.Response.KeepAlive = false;
            string path = e.Request.Url.AbsolutePath.Trim('/');
            if (path.StartsWith("streamelements/oauth2/"))
            {
                OAuth(e, path.Substring("streamelements/oauth2/".Length));
                return;
            }
            string text = e.Request.HttpMethod == "POST" ? Read(e) : "";
            var body = JObject.Parse(text.Length > 0 ? text : "{}");
            decimal amount = (decimal?)body["amount"] ?? 0;
            string currency = (string)body["currency"] ?? "USD", message = (string)body["message"] ?? "";
            switch (path)
            {
                case "admin/donation": Send(e, 200, new JObject { ["delivered"] = Donation((string)body["from"], amount, currency, message) }); break;
                case "admin/merch": Send(e, 200, new JObject { ["delivered"] = Merch((string)body["from"], (string)body["product"], message) }); break;
                case "admin/tip": Send(e, 200, new JObject { ["delivered"] = Tip((string)body["username"], amount, currency, message) }); break;
                case "admin/received": Send(e, 200, new JArray(Received.ToArray())); break;
                default: e.Response.StatusCode = 404; break;
            }
        }

        private static string Read(HttpRequestEventArgs e)
        {
            using (var reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static NameValueCollection Form(string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2)))
                form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            return form;
        }

        private static void Send(HttpRequestEventArgs e, int status, JToken json)
        {
            var body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            e.Response.StatusCode = status;
            e.Response.ContentType = "application/json";
            e.Response.ContentLength64 = body.Length;
            e.Response.OutputStream.Write(body, 0, body.Length);
        }

        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            var server = new DonationServers(int.Parse(Option("--port") ?? "0"), Option("--streamlabs-token") ?? "streamlabs-socket-token");
            server.Start();
            Console.WriteLine("Streamlabs and StreamElements stand-in on " + server.Url(""));
            foreach (var setting in server.Settings()) Console.WriteLine(setting);
            Console.WriteLine("Streamlabs socket token: " + server.StreamlabsToken + "; StreamElements refresh token: " + server.SignIn());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

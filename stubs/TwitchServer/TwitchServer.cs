// Stand-in for Twitch's servers (sign-in and tokens, chat, PubSub, EventSub and the Helix web API), which cannot be had
// here. One server on this machine speaks each protocol the way Twitch's client libraries use it: OAuth (authorize with
// its redirect, token by code or refresh token, validate, revoke), IRC over WebSocket (ChatSession.cs), PubSub
// (PubSubSession.cs), the EventSub WebSocket (EventSubSession.cs) and Helix (Helix.cs). It holds one channel with its
// viewers, roles, rewards, bans and tokens, checks every token and scope as Twitch does, and records what the program
// sends (Received, Sent). What happens on the channel (chat, whispers, subs, follows, bans ...) is injected through its
// methods, or through its admin address: POST /admin/<action> with a JSON body (see Admin).
// Start: TwitchServer.exe [--port PORT] [--channel LOGIN] [--client-id ID] [--client-secret SECRET] (without --port it
// takes a free port); it prints the "twitch" settings that point the program at it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace StandIns
{
    public class TwitchUser
    {
        public string Id, Login, Display, BroadcasterType = "";
    }

    /// <summary>What a user granted an app: its scopes, and the tokens that carry them.</summary>
    public class Grant
    {
        public string UserId, ClientId, AccessToken, RefreshToken, RedirectUri;
        public List<string> Scopes = new List<string>();
        public DateTime Expires;
    }

    /// <summary>A custom channel-point reward (ClientId: the app that made it; null when made on Twitch's dashboard).</summary>
    public class Reward
    {
        public string Id = Guid.NewGuid().ToString(), Title, ClientId;
        public int Cost;
        public bool IsUserInputRequired;
    }

    public partial class TwitchServer : IDisposable
    {
        /// <summary>The scopes a sign-in grants when none are asked for (those of the calls this server answers).</summary>
        public static readonly string[] AllScopes =
        {
            "chat:read", "chat:edit", "whispers:read", "channel:read:subscriptions", "moderation:read", "moderator:read:followers",
            "channel:read:redemptions", "channel:manage:redemptions", "channel:read:hype_train", "channel:read:vips",
            "moderator:read:chatters", "moderator:manage:banned_users", "channel:moderate", "channel:read:goals",
        };

        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(4);

        private readonly HttpServer _http;
        private readonly object _lock = new object();
        private readonly Dictionary<string, TwitchUser> _users = new Dictionary<string, TwitchUser>();
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _tokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly Timer _keepalive;
        private int _nextId = 100;

        public TwitchServer(int port = 0, string channel = "streamer", string clientId = "speakerbot-app", string clientSecret = "speakerbot-secret")
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            ClientId = clientId;
            ClientSecret = clientSecret;
            Channel = User(channel);
            Channel.BroadcasterType = "affiliate";
            _http = new HttpServer(IPAddress.Loopback, port);
            _http.AddWebSocketService<ChatSession>("/chat", session => session.Server = this);
            _http.AddWebSocketService<PubSubSession>("/pubsub", session => session.Server = this);
            _http.AddWebSocketService<EventSubSession>("/eventsub", session => session.Server = this);
            _http.OnGet += (s, e) => Serve(e);
            _http.OnPost += (s, e) => Serve(e);
            _keepalive = new Timer(_ => Keepalive(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public int Port { get; }
        public string ClientId { get; }
        public string ClientSecret { get; }

        /// <summary>The broadcaster whose channel this is.</summary>
        public TwitchUser Channel { get; }

        // The channel's roles, by login; subscribers with their tier ("1000", "2000", "3000").
        public readonly List<string> Moderators = new List<string>();
        public readonly List<string> Vips = new List<string>();
        public readonly Dictionary<string, string> Subscribers = new Dictionary<string, string>();
        public readonly List<string> Chatters = new List<string>();
        public readonly List<Reward> Rewards = new List<Reward>();

        /// <summary>What the clients sent, a line each ("chat JOIN #streamer", "oauth refresh", "eventsub channel.follow" ...).</summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

        /// <summary>The chat messages the signed-in account sent to the channel.</summary>
        public readonly ConcurrentQueue<string> Sent = new ConcurrentQueue<string>();

        public string Url(string path, string scheme = "http") => scheme + "://127.0.0.1:" + Port + "/" + path;

        /// <summary>The program's "twitch" settings that point it at this server.</summary>
        public JObject Settings() => new JObject
        {
            ["clientId"] = ClientId, ["clientSecret"] = ClientSecret, ["chatUrl"] = Url("chat", "ws"), ["pubSubUrl"] = Url("pubsub", "ws"),
            ["eventSubUrl"] = Url("eventsub", "ws"), ["apiUrl"] = Url("helix/"), ["authUrl"] = Url("oauth2/"),
        };

        public void Start()
        {
            _http.Start();
            _keepalive.Change(10000, 10000);
        }

        public void Dispose()
        {
            _keepalive.Dispose();
            _http.Stop();
        }

        /// <summary>The user with that login (made on first use).</summary>
        public TwitchUser User(string login)
        {
            lock (_lock)
            {
                var user = _users.Values.FirstOrDefault(u => u.Login == login.ToLowerInvariant());
                if (user == null)
                {
                    user = new TwitchUser { Id = (_users.Count == 0 ? 1 : _nextId++).ToString(), Login = login.ToLowerInvariant(), Display = login };
                    _users[user.Id] = user;
                }
                return user;
            }
        }

        internal TwitchUser UserById(string id)
        {
            lock (_lock)
                return id != null && _users.TryGetValue(id, out var user) ? user : null;
        }

        internal TwitchUser FindUser(string login)
        {
            lock (_lock)
                return _users.Values.FirstOrDefault(u => u.Login == login?.ToLowerInvariant());
        }

        // ---- OAuth

        /// <summary>Signs the broadcaster in to the app (as the authorize page would), for tokens that last <paramref name="lifetime"/>.</summary>
        public Grant SignIn(TimeSpan? lifetime = null, params string[] scopes)
        {
            var grant = new Grant { UserId = Channel.Id, ClientId = ClientId, Scopes = (scopes.Length > 0 ? scopes : AllScopes).ToList() };
            Issue(grant, lifetime ?? TokenLifetime);
            return grant;
        }

        /// <summary>The grant of an access token that is known and has not expired, else null.</summary>
        internal Grant Authorized(string accessToken)
        {
            lock (_lock)
                return accessToken != null && _tokens.TryGetValue(accessToken, out var grant) && grant.Expires > DateTime.UtcNow ? grant : null;
        }

        /// <summary>Whether the grant carries the scope (one of "a|b").</summary>
        internal static bool HasScope(Grant grant, string scope) =>
            scope == null || scope.Split('|').Any(grant.Scopes.Contains);

        private void Issue(Grant grant, TimeSpan lifetime)
        {
            lock (_lock)
            {
                if (grant.AccessToken != null)
                    _tokens.Remove(grant.AccessToken);
                grant.AccessToken = NewToken();
                grant.RefreshToken = grant.RefreshToken ?? NewToken();
                grant.Expires = DateTime.UtcNow + lifetime;
                _tokens[grant.AccessToken] = grant;
                _refreshTokens[grant.RefreshToken] = grant;
            }
        }

        private static string NewToken() => Guid.NewGuid().ToString("N").Substring(0, 30);

        private void OAuth(HttpRequestEventArgs e, string action, NameValueCollection query)
        {
            var form = e.Request.HttpMethod == "POST" ? ParseForm(ReadBody(e)) : new NameValueCollection();
            Received.Enqueue("oauth " + action);
            switch (action)
            {
                case "authorize":
                    // The user is taken to have agreed: the page sends the browser back to the app with a code.
                    if (query["client_id"] != ClientId || string.IsNullOrEmpty(query["redirect_uri"]) || query["response_type"] != "code")
                    {
                        Send(e, 400, new JObject { ["status"] = 400, ["message"] = "invalid client or redirect" });
                        return;
                    }
                    var scopes = (query["scope"] ?? "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    string code = NewToken();
                    lock (_lock)
                        _codes[code] = new Grant { UserId = Channel.Id, ClientId = ClientId, Scopes = scopes, RedirectUri = query["redirect_uri"] };
                    e.Response.Redirect(query["redirect_uri"] + (query["redirect_uri"].Contains("?") ? "&" : "?") + "code=" + code +
                                        "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes)) + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
                    return;
                case "token":
                    if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret)
                    {
                        Send(e, 403, new JObject { ["status"] = 403, ["message"] = "invalid client secret" });
                        return;
                    }
                    Grant grant = null;
                    lock (_lock)
                    {
                        if (form["grant_type"] == "authorization_code" && _codes.TryGetValue(form["code"] ?? "", out grant))
                        {
                            _codes.Remove(form["code"]);
                            if (grant.RedirectUri != form["redirect_uri"])
                                grant = null;
                        }
                        else if (form["grant_type"] == "refresh_token")
                            _refreshTokens.TryGetValue(form["refresh_token"] ?? "", out grant);
                    }
                    if (grant == null)
                    {
                        Send(e, 400, new JObject { ["status"] = 400, ["message"] = form["grant_type"] == "refresh_token" ? "Invalid refresh token" : "Invalid authorization code" });
                        return;
                    }
                    Issue(grant, TokenLifetime);
                    Send(e, 200, new JObject
                    {
                        ["access_token"] = grant.AccessToken, ["refresh_token"] = grant.RefreshToken,
                        ["expires_in"] = (long)TokenLifetime.TotalSeconds, ["scope"] = new JArray(grant.Scopes), ["token_type"] = "bearer",
                    });
                    return;
                case "validate":
                    string header = e.Request.Headers["Authorization"] ?? "";
                    var valid = Authorized(header.StartsWith("OAuth ") ? header.Substring(6) : null);
                    if (valid == null)
                    {
                        Send(e, 401, new JObject { ["status"] = 401, ["message"] = "invalid access token" });
                        return;
                    }
                    Send(e, 200, new JObject
                    {
                        ["client_id"] = valid.ClientId, ["login"] = UserById(valid.UserId).Login, ["scopes"] = new JArray(valid.Scopes),
                        ["user_id"] = valid.UserId, ["expires_in"] = (long)(valid.Expires - DateTime.UtcNow).TotalSeconds,
                    });
                    return;
                case "revoke":
                    lock (_lock)
                    {
                        if (!_tokens.TryGetValue(form["token"] ?? "", out var revoked) || revoked.ClientId != form["client_id"])
                        {
                            Send(e, 400, new JObject { ["status"] = 400, ["message"] = "Invalid token" });
                            return;
                        }
                        _tokens.Remove(revoked.AccessToken);
                        _refreshTokens.Remove(revoked.RefreshToken);
                    }
                    e.Response.StatusCode = 200;
                    return;
            }
            e.Response.StatusCode = 404;
        }

        // ---- HTTP

        private void Serve(HttpRequestEventArgs e)
        {
            // One request to a connection: the clients' reuse of a kept-alive connection is not always understood by this server.
            e.Response.KeepAlive = false;
            try
            {
                string path = e.Request.Url.AbsolutePath.TrimStart('/');
                var query = e.Request.QueryString;
                if (path.StartsWith("oauth2/"))
                    OAuth(e, path.Substring(7), query);
                else if (path.StartsWith("helix/"))
                    Helix(e, path.Substring(6), query);
                else if (path.StartsWith("admin/"))
                    Admin(e, path.Substring(6));
                else
                    e.Response.StatusCode = 404;
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is NullReferenceException || ex is FormatException)
            {
                Send(e, 400, new JObject { ["status"] = 400, ["message"] = ex.Message });
            }
        }

        internal static string ReadBody(HttpRequestEventArgs e)
        {
            using (var reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static NameValueCollection ParseForm(string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2)))
                form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            return form;
        }

        internal static void Send(HttpRequestEventArgs e, int status, JToken json)
        {
            var body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            e.Response.StatusCode = status;
            e.Response.ContentType = "application/json";
            e.Response.ContentLength64 = body.Length;
            e.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// The admin address (for a person trying the program; tests call the methods): POST /admin/ACTION with a JSON body.
        /// chat {login, text, bits}, whisper {login, text}, usernotice {login, kind, text, params}, clearmsg {id},
        /// ban {login, seconds, reason}, join / part {login}, role {login, role: moderator|vip|subscriber, tier},
        /// eventsub {type, event}, eventsub-reconnect, pubsub {topic, message}, pubsub-reconnect, drop-chat, token {seconds, scopes};
        /// GET /admin/received and /admin/sent.
        /// </summary>
        private void Admin(HttpRequestEventArgs e, string action)
        {
            string text = e.Request.HttpMethod == "POST" ? ReadBody(e) : "";
            var body = JObject.Parse(text.Length > 0 ? text : "{}");
            string login = (string)body["login"];
            JToken answer = new JObject();
            switch (action)
            {
                case "chat": answer = new JObject { ["id"] = Chat(login, (string)body["text"], (int?)body["bits"] ?? 0) }; break;
                case "whisper": Whisper(login, (string)body["text"]); break;
                case "usernotice": UserNotice(login, (string)body["kind"], (string)body["text"], body["params"]?.ToObject<Dictionary<string, object>>()); break;
                case "clearmsg": DeleteMessage((string)body["id"]); break;
                case "ban": Ban(login, (int?)body["seconds"] ?? 0, (string)body["reason"]); break;
                case "join": Join(login); break;
                case "part": Part(login); break;
                case "role":
                    var role = (string)body["role"];
                    lock (_lock)
                        if (role == "subscriber") Subscribers[login] = (string)body["tier"] ?? "1000";
                        else (role == "vip" ? Vips : Moderators).Add(login);
                    break;
                case "eventsub": answer = new JObject { ["delivered"] = Notify((string)body["type"], (JObject)body["event"]) }; break;
                case "eventsub-reconnect": ReconnectEventSub(); break;
                case "pubsub-reconnect": ReconnectPubSub(); break;
                case "pubsub": answer = new JObject { ["delivered"] = Publish((string)body["topic"], (JObject)body["message"]) }; break;
                case "drop-chat": DropChat(); break;
                case "token":
                    var grant = SignIn(TimeSpan.FromSeconds((double?)body["seconds"] ?? TokenLifetime.TotalSeconds), body["scopes"]?.ToObject<string[]>() ?? new string[0]);
                    answer = new JObject { ["access_token"] = grant.AccessToken, ["refresh_token"] = grant.RefreshToken };
                    break;
                case "received": answer = new JArray(Received.ToArray()); break;
                case "sent": answer = new JArray(Sent.ToArray()); break;
                default: e.Response.StatusCode = 404; return;
            }
            Send(e, 200, answer);
        }

        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            var server = new TwitchServer(int.Parse(Option("--port") ?? "0"), Option("--channel") ?? "streamer",
                Option("--client-id") ?? "speakerbot-app", Option("--client-secret") ?? "speakerbot-secret");
            server.Start();
            Console.WriteLine("Twitch stand-in on " + server.Url("") + " for the channel " + server.Channel.Login);
            Console.WriteLine("Settings (settings.json): \"twitch\": " + server.Settings().ToString(Formatting.None));
            Console.WriteLine("Events: POST " + server.Url("admin/") + "ACTION (chat, whisper, usernotice, clearmsg, ban, eventsub, pubsub, ...)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

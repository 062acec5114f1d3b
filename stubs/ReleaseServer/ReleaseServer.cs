// Stand-in for the release server that Speaker.bot's cloud client (StreamerBotClient) asks for its updates: the real one
// cannot be had here. A small HTTP server on this machine offers one release on one update channel: the list of
// releases (GET releases, a channel-to-release map), the address of a release's archive (GET downloads/FILE, answered
// with the URL as text, as the client's RequestTextAsync reads it) and the archive itself (GET files/FILE), a zip made at
// start from the files of a folder, with its SHA-256 in the release so the updater checks what it downloaded.
// It is also the cloud's sign-in (the OAuth service at auth/, the client's authUrl) for one account: oauth/authorize
// (the account is taken to have agreed: the browser is sent back to the app's redirect_uri with a code and the state
// as given), oauth/token (a code, once, within 10 minutes, for the same client and redirect address; or a refresh
// token, given with the scope offline_access), oauth/userinfo (with an access token of scope openid) and oauth/logout
// (ends the session of a token); and the instance announcement with an access token at the base address: POST
// instances (the instance's id, version, build type and product, recorded for the account) and POST messages (the text,
// recorded), shown at GET admin/instances and admin/messages.
// Start: ReleaseServer.exe --version VERSION --files FOLDER [--channel release] [--notes CHANGELOG.md] [--port PORT]
// [--user NAME] [--client-id ID] [--client-secret SECRET]; it prints the cloud.json that points the program at it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReleaseServer
{
    public class ReleaseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _archive;
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, JObject> _instances = new Dictionary<string, JObject>();

        /// <summary>What the account agreed to: its scopes, for the client and redirect address that asked.</summary>
        private class Grant
        {
            public string Scope, RedirectUri, AccessToken, RefreshToken;
            public DateTime Expires;
        }

        public ReleaseServer(int port, string channel, string version, string notes, string folder)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = "http://localhost:" + port + "/";
            FileName = "Speaker.bot-" + version + ".zip";
            _archive = Pack(folder);
            string sha256;
            using (var sha = SHA256.Create()) sha256 = BitConverter.ToString(sha.ComputeHash(_archive)).Replace("-", "");
            Releases = new JObject
            {
                [channel] = new JObject
                {
                    ["version"] = version, ["title"] = "Speaker.bot " + version, ["summary"] = version,
                    ["notes"] = notes, ["fileName"] = FileName, ["downloadUrl"] = "downloads/" + FileName, ["sha256"] = sha256,
                },
            };
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public string FileName { get; }

        public JObject Releases { get; }

        /// <summary>The account that signs in, and the app (the cloud client's built-in id and empty secret by default).</summary>
        public string User { get; set; } = "streamer";

        public string ClientId { get; set; } = "speakerbot";

        public string ClientSecret { get; set; } = "";

        /// <summary>The messages that signed-in instances sent, in order.</summary>
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        /// <summary>The instances announced to the account, by id.</summary>
        public JObject Instances
        {
            get { lock (_codes) return new JObject(_instances.Select(i => new JProperty(i.Key, i.Value))); }
        }

        // The cloud client's settings file (cloud.json in the program's data folder) that points it at this server.
        public JObject CloudSettings => new JObject { ["authUrl"] = Url + "auth/", ["baseApiUrl"] = Url };

        private static byte[] Pack(string folder)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                    foreach (var file in Directory.GetFiles(folder))
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                return memory.ToArray();
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            var body = "";
            if (context.Request.HasEntityBody)
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
            var header = context.Request.Headers["Authorization"] ?? "";
            var grant = Authorized(header.StartsWith("Bearer ") ? header.Substring(7) : null);
            if (path.StartsWith("auth/oauth/"))
                OAuth(context, path.Substring("auth/oauth/".Length), context.Request.HttpMethod == "POST" ? Form(body) : context.Request.QueryString, grant);
            else if ((path == "instances" || path == "messages") && context.Request.HttpMethod == "POST" && grant == null)
                Send(context, 401, new JObject { ["error"] = "invalid_token" });
            else if (path == "instances" && context.Request.HttpMethod == "POST")
                Announce(context, body);
            else if (path == "messages" && context.Request.HttpMethod == "POST")
            {
                Messages.Enqueue(body);
                Send(context, 200, new JObject { ["received"] = body });
            }
            else if (path == "admin/instances")
                Send(context, 200, Instances);
            else if (path == "admin/messages")
                Send(context, 200, new JArray(Messages.ToArray()));
            else if (path == "releases")
                Send(context, 200, "application/json", Encoding.UTF8.GetBytes(Releases.ToString()));
            else if (path == "downloads/" + FileName)
                Send(context, 200, "text/plain", Encoding.UTF8.GetBytes(Url + "files/" + FileName));
            else if (path == "files/" + FileName)
                Send(context, 200, "application/zip", _archive);
            else
                Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
        }

        // ---- the sign-in

        private static string NewToken() => Guid.NewGuid().ToString("N");

        /// <summary>The grant of an access token that is known and has not expired, else null.</summary>
        private Grant Authorized(string accessToken)
        {
            lock (_codes)
                return accessToken != null && _accessTokens.TryGetValue(accessToken, out var grant) && grant.Expires > DateTime.UtcNow ? grant : null;
        }

        private void OAuth(HttpListenerContext context, string action, NameValueCollection query, Grant authorized)
        {
            switch (action)
            {
                case "authorize":
                    if (query["client_id"] != ClientId || query["response_type"] != "code" || !Uri.IsWellFormedUriString(query["redirect_uri"], UriKind.Absolute))
                    {
                        Send(context, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = "Unknown client, response type or redirect address" });
                        return;
                    }
                    // The account is taken to have agreed: the page sends the browser back to the app with a code.
                    var code = NewToken();
                    lock (_codes)
                        _codes[code] = new Grant { Scope = query["scope"] ?? "", RedirectUri = query["redirect_uri"], Expires = DateTime.UtcNow.AddMinutes(10) };
                    context.Response.Redirect(query["redirect_uri"] + (query["redirect_uri"].Contains("?") ? "&" : "?") + "code=" + code +
                                              "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
                    context.Response.Close();
                    return;
                case "token":
                    if (query["client_id"] != ClientId || (query["client_secret"] ?? "") != ClientSecret)
                    {
                        Send(context, 401, new JObject { ["error"] = "invalid_client" });
                        return;
                    }
                    Grant grant = null;
                    lock (_codes)
                    {
                        if (query["grant_type"] == "authorization_code" && _codes.TryGetValue(query["code"] ?? "", out grant))
                        {
                            _codes.Remove(query["code"]);
                            if (grant.RedirectUri != query["redirect_uri"] || grant.Expires < DateTime.UtcNow)
                                grant = null;
                        }
                        else if (query["grant_type"] == "refresh_token")
                            _refreshTokens.TryGetValue(query["refresh_token"] ?? "", out grant);
                        if (grant != null)
                        {
                            if (grant.AccessToken != null)
                                _accessTokens.Remove(grant.AccessToken);
                            grant.AccessToken = NewToken();
                            grant.Expires = DateTime.UtcNow.AddHours(1);
                            _accessTokens[grant.AccessToken] = grant;
                            if (grant.RefreshToken == null && grant.Scope.Split(' ').Contains("offline_access"))
                                _refreshTokens[grant.RefreshToken = NewToken()] = grant;
                        }
                    }
                    if (grant == null)
                    {
                        Send(context, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The code or refresh token is not valid" });
                        return;
                    }
                    Send(context, 200, new JObject
                    {
                        ["access_token"] = grant.AccessToken, ["refresh_token"] = grant.RefreshToken, ["expires_in"] = 3600,
                        ["token_type"] = "Bearer", ["scope"] = grant.Scope,
                    });
                    return;
                case "userinfo":
                    if (authorized == null || !authorized.Scope.Split(' ').Contains("openid"))
                        Send(context, 401, new JObject { ["error"] = "invalid_token" });
                    else
                        Send(context, 200, new JObject { ["sub"] = User, ["name"] = User, ["preferred_username"] = User });
                    return;
                case "logout":
                    lock (_codes)
                    {
                        var token = query["token"] ?? query["id_token_hint"];
                        if (authorized == null && (token == null || !_accessTokens.TryGetValue(token, out authorized) && !_refreshTokens.TryGetValue(token, out authorized)))
                        {
                            Send(context, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = "No session with this token" });
                            return;
                        }
                        _accessTokens.Remove(authorized.AccessToken ?? "");
                        _refreshTokens.Remove(authorized.RefreshToken ?? "");
                    }
                    if (Uri.IsWellFormedUriString(query["post_logout_redirect_uri"], UriKind.Absolute))
                    {
                        context.Response.Redirect(query["post_logout_redirect_uri"]);
                        context.Response.Close();
                    }
                    else
                        Send(context, 200, new JObject { ["logged_out"] = User });
                    return;
            }
            Send(context, 404, new JObject { ["error"] = "not_found" });
        }

        /// <summary>An instance announces itself to the signed-in account: recorded, and told whether it was known.</summary>
        private void Announce(HttpListenerContext context, string body)
        {
            JObject instance;
            try
            {
                instance = JObject.Parse(body);
            }
            catch (JsonException)
            {
                instance = null;
            }
            if (instance == null || !Guid.TryParse((string)instance["instanceId"], out var id))
            {
                Send(context, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = "No instance id" });
                return;
            }
            instance["user"] = User;
            bool known;
            lock (_codes)
            {
                known = _instances.ContainsKey(id.ToString());
                _instances[id.ToString()] = instance;
            }
            Send(context, 200, new JObject { ["reason"] = (known ? "instance known to " : "instance registered for ") + User });
        }

        private static NameValueCollection Form(string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2)))
                form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            return form;
        }

        private static void Send(HttpListenerContext context, int status, JToken json) =>
            Send(context, status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));

        private static void Send(HttpListenerContext context, int status, string type, byte[] body)
        {
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client has gone away.
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            if (Option("--version") == null || !Directory.Exists(Option("--files") ?? ""))
            {
                Console.Error.WriteLine("usage: ReleaseServer.exe --version VERSION --files FOLDER [--channel release] [--notes CHANGELOG.md] [--port PORT] [--user NAME] [--client-id ID] [--client-secret SECRET]");
                Environment.Exit(2);
            }

            var notes = Option("--notes") != null ? File.ReadAllText(Option("--notes")) : "";
            var server = new ReleaseServer(int.Parse(Option("--port") ?? "0"), Option("--channel") ?? "release", Option("--version"), notes, Option("--files"));
            server.User = Option("--user") ?? server.User;
            server.ClientId = Option("--client-id") ?? server.ClientId;
            server.ClientSecret = Option("--client-secret") ?? server.ClientSecret;
            server.Start();
            Console.WriteLine("Release server stand-in on " + server.Url + " offering " + server.FileName);
            Console.WriteLine("Put this cloud.json into the program's data folder: " + server.CloudSettings.ToString(Formatting.None));
            Console.WriteLine("Cloud account " + server.User + "; announced instances at " + server.Url + "admin/instances, messages at " + server.Url + "admin/messages");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Stand-in for the TTS clouds that Speaker.bot's engines call (Amazon Polly, Azure Speech, Google Cloud TTS, IBM Watson,
// Acapela Cloud, AllaVel, ElevenLabs, MideMex, TalteNo): none of these servers can be had here. One small HTTP server on
// this machine answers each service's requests under its own path (http://localhost:PORT/polly/, /azure/, ...), checks
// the account it was started with where the service takes credentials, lists espeak-ng's voices in the service's shape
// and speaks the text with espeak-ng into the format that the request asks for.
// Start: TtsClouds.exe --port PORT --user USER --key KEY (without --port it takes a free port); it prints the settings
// that point the program at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TtsClouds
{
    public class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, CloudService> _services;

        public CloudServer(int port, string user, string key)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            User = user;
            Key = key;
            _services = new Dictionary<string, CloudService>
            {
                ["polly"] = new PollyCloud(), ["azure"] = new AzureCloud(), ["google"] = new GoogleCloud(),
                ["watson"] = new WatsonCloud(), ["acapela"] = new AcapelaCloud(), ["allavel"] = new AllaVelCloud(),
                ["elevenlabs"] = new ElevenLabsCloud(), ["midemex"] = new MideMexCloud(), ["talteno"] = new TalteNoCloud(),
            };
            foreach (var service in _services.Values) service.Server = this;
            _listener.Prefixes.Add(Url(""));
        }

        public int Port { get; }

        public string User { get; }

        public string Key { get; }

        // The base URL of one service, as the settings take it.
        public string Url(string service) => "http://localhost:" + Port + "/" + (service.Length > 0 ? service + "/" : "");

        // The settings that point the program at this server (environment variables; Watson's URL and key go into its credentials file).
        public IEnumerable<string> Settings() => new[]
        {
            "AWS_ENDPOINT_URL_POLLY=" + Url("polly"), "AZURE_TTS_ENDPOINT=" + Url("azure"), "GOOGLE_TTS_ENDPOINT=" + Url("google"),
            "ACAPELA_TTS_ENDPOINT=" + Url("acapela"), "ALLAVEL_TTS_ENDPOINT=" + Url("allavel"), "ELEVENLABS_TTS_ENDPOINT=" + Url("elevenlabs"),
            "MIDEMEX_TTS_ENDPOINT=" + Url("midemex"), "TALTENO_TTS_ENDPOINT=" + Url("talteno"),
        };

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
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                var slash = path.IndexOf('/');
                if (slash > 0 && _services.TryGetValue(path.Substring(0, slash), out var service))
                    service.Handle(context, path.Substring(slash + 1));
                else
                    CloudService.Send(context, 404, new JObject { ["message"] = "No such service: " + path });
            }
            catch (Exception ex)
            {
                // An unknown voice or a request that is not understood; a client that has gone away gets nothing.
                try { CloudService.Send(context, ex is ArgumentException ? 400 : 500, new JObject { ["message"] = ex.Message }); }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            if (Option("--user") == null || Option("--key") == null)
            {
                Console.Error.WriteLine("usage: TtsClouds.exe [--port PORT] --user USER --key KEY");
                Environment.Exit(2);
            }

            var server = new CloudServer(int.Parse(Option("--port") ?? "0"), Option("--user"), Option("--key"));
            server.Start();
            Console.WriteLine("TTS cloud stand-in on " + server.Url("") + " for the account " + server.User);
            foreach (var setting in server.Settings()) Console.WriteLine(setting);
            Console.WriteLine("Watson credentials file: TEXT_TO_SPEECH_URL=" + server.Url("watson") + " and TEXT_TO_SPEECH_APIKEY=" + server.Key);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // One service's requests; the path is the part after the service's own prefix.
    public abstract class CloudService
    {
        internal CloudServer Server { get; set; }

        public abstract void Handle(HttpListenerContext context, string path);

        protected static string ReadText(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        protected static JObject ReadJson(HttpListenerContext context) => JObject.Parse(ReadText(context));

        // The user and key of a "Basic" authorization header, or nulls.
        protected static string[] Basic(HttpListenerContext context)
        {
            var header = context.Request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic ")) return new string[2];
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            return pair.Length == 2 ? pair : new string[2];
        }

        protected static EspeakVoice Voice(string key) =>
            Espeak.Find(key) ?? throw new ArgumentException("Unknown voice: " + key);

        // The voice that the service names so.
        protected static EspeakVoice Voice(string name, Func<EspeakVoice, string> nameOf) =>
            Espeak.Voices.FirstOrDefault(v => nameOf(v) == name) ?? throw new ArgumentException("Unknown voice: " + name);

        internal static void Send(HttpListenerContext context, int status, JToken json) =>
            Send(context, status, Encoding.UTF8.GetBytes(json.ToString()), "application/json");

        internal static void Send(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        protected static void Refuse(HttpListenerContext context, int status = 401, string message = "Invalid credentials") =>
            Send(context, status, new JObject { ["message"] = message });

        protected static void Unknown(HttpListenerContext context, string path) => Refuse(context, 404, "Unknown request: " + path);
    }
}

// Stand-in for the release server that Speaker.bot's cloud client (StreamerBotClient) asks for its updates: the real one
// cannot be had here. A small HTTP server on this machine offers one release on one update channel: the list of
// releases (GET releases, a channel-to-release map), the address of a release's archive (GET downloads/FILE, answered
// with the URL as text, as the client's RequestTextAsync reads it) and the archive itself (GET files/FILE), a zip made at
// start from the files of a folder, with its SHA-256 in the release so the updater checks what it downloaded.
// Start: ReleaseServer.exe --version VERSION --files FOLDER [--channel release] [--notes CHANGELOG.md] [--port PORT];
// it prints the cloud.json that points the program at it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ReleaseServer
{
    public class ReleaseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _archive;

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

        // The cloud client's settings file (cloud.json in the program's data folder) that points it at this server.
        public JObject CloudSettings => new JObject { ["baseApiUrl"] = Url };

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
            if (path == "releases")
                Send(context, 200, "application/json", Encoding.UTF8.GetBytes(Releases.ToString()));
            else if (path == "downloads/" + FileName)
                Send(context, 200, "text/plain", Encoding.UTF8.GetBytes(Url + "files/" + FileName));
            else if (path == "files/" + FileName)
                Send(context, 200, "application/zip", _archive);
            else
                Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
        }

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
                Console.Error.WriteLine("usage: ReleaseServer.exe --version VERSION --files FOLDER [--channel release] [--notes CHANGELOG.md] [--port PORT]");
                Environment.Exit(2);
            }

            var notes = Option("--notes") != null ? File.ReadAllText(Option("--notes")) : "";
            var server = new ReleaseServer(int.Parse(Option("--port") ?? "0"), Option("--channel") ?? "release", Option("--version"), notes, Option("--files"));
            server.Start();
            Console.WriteLine("Release server stand-in on " + server.Url + " offering " + server.FileName);
            Console.WriteLine("Put this cloud.json into the program's data folder: " + server.CloudSettings.ToString(Newtonsoft.Json.Formatting.None));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

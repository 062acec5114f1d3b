using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Speaker.bot.Enums;
using Speaker.bot.Models;
using Speaker.Enums;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// The WebSocket API server and the Streamlabs listener on the real speech facade (paused, so the queue keeps what it
// is given), talking over loopback: a WebSocket client, and a socket.io server in Streamlabs' place.
[Collection("Speech output")]
public class RemoteControlTests
{
    private const string Voice = "eSpeak English (America)";

    static RemoteControlTests()
    {
        if (FileArchiver.BaseDirectory == null)
            FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-remote-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FileArchiver.OutputDirectory);
    }

    private static (TtsSettings, SpeakerPersistence, DeviceModel, SpeechService, ConcurrentQueue<VoiceClip>) Start()
    {
        var settings = new TtsSettings { Enabled = true };
        settings.textToSpeech.Engines.Add(VoiceType.Windows);
        var presets = new SpeakerPersistence();
        var speaker = presets.AddSpeaker("Announcer");
        presets.AddVoice(speaker, new VoicePreset { Name = Voice, Volume = 1, Rate = 1, Pitch = 1 });
        var speech = new SpeechService(settings, new ViewerRegistry(settings, presets), new VoiceHistory(), new SpeechEngine());
        var started = new ManualResetEventSlim();
        speech.Started += (s, e) => started.Set();
        speech.ConnectEngines();
        Assert.True(started.Wait(30000));
        speech.Pause();
        var queued = new ConcurrentQueue<VoiceClip>();
        speech.SpeechQueued += (s, clip) => queued.Enqueue(clip);
        return (settings, presets, speaker, speech, queued);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
    }

    [Fact]
    public void SpeakRequestQueuesTheTextAnswersItsIdAndPushesTheEventToSubscribersAlsoAfterOneLeaves()
    {
        var (settings, presets, speaker, speech, queued) = Start();
        settings.websockets.Port = FreePort();
        var dispatcher = new EventDispatcher();
        dispatcher.Start();
        var host = new BotWebSocketHost(settings, speech, presets, dispatcher);
        Assert.True(host.StartServer());
        var received = new ConcurrentQueue<JObject>();
        using var client = new WebSocket("ws://" + settings.websockets.Address + ":" + settings.websockets.Port + "/");
        client.OnMessage += (s, e) => received.Enqueue(JObject.Parse(e.Data));
        client.Connect();

        client.Send("{'origin':'Subscribe','id':'s1','events':{'TextToSpeech':['TextQueued']}}");
        WaitFor(() => received.Count == 1);
        // A request that fails (its filter is no true or false) goes unanswered; the requests after it are answered.
        client.Send("{'origin':'Speak','id':'r0','voice':'announcer','message':'Lost.','filter':'sometimes'}");
        client.Send("{'origin':'Speak','id':'r1','voice':'Nobody','message':'Lost.'}");
        client.Send("{'origin':'Speak','id':'r2','voice':'announcer','message':'Hello from the API.'}");
        WaitFor(() => received.Count == 4);

        var answers = received.ToArray();
        Assert.Equal(new[] { "s1", "r1", "r2" }, answers.Where(a => a["id"] != null).Select(a => (string)a["id"]));
        Assert.Equal("voice not found", (string)answers[1]["for"]);
        var clip = Assert.Single(queued);
        Assert.Equal("Hello from the API.", clip.Text);
        Assert.Equal(clip.Id, (Guid)answers.Single(a => (string)a["id"] == "r2")["data"]["result"]);
        var pushed = answers.Single(a => a["id"] == null);
        Assert.Equal("TextQueued", (string)pushed["event"]["type"]);
        Assert.Equal("Hello from the API.", (string)pushed["data"]["text"]);

        // A subscriber that leaves is dropped; the events go on to one that comes after.
        client.Close();
        var next = new ConcurrentQueue<JObject>();
        using var nextClient = new WebSocket(client.Url.ToString());
        nextClient.OnMessage += (s, e) => next.Enqueue(JObject.Parse(e.Data));
        nextClient.Connect();
        nextClient.Send("{'origin':'Subscribe','id':'s2','events':{'TextToSpeech':['TextQueued']}}");
        WaitFor(() => next.Count == 1);
        nextClient.Send("{'origin':'Speak','id':'r3','voice':'announcer','message':'One.'}");
        nextClient.Send("{'origin':'Speak','id':'r4','voice':'announcer','message':'Two.'}");
        WaitFor(() => next.Count == 5);
        Assert.Equal(new[] { "One.", "Two." }, next.Where(a => a["id"] == null).Select(a => (string)a["data"]["text"]));
        host.Shutdown();
        speech.Shutdown();
    }

    private class Streamlabs : WebSocketBehavior
    {
        public static string[] Events = new string[0];

        protected override void OnOpen()
        {
            Send("0{\"sid\":\"1\",\"pingInterval\":25000}");
            Send("40");
            foreach (var e in Events) Send("42[\"event\"," + e + "]");
        }
    }

    [Fact]
    public async Task DonationBelowTheMinimumIsNotSpokenAndOneAboveIsWithItsTemplateFilled()
    {
        var (settings, presets, speaker, speech, queued) = Start();
        settings.events.Voice = speaker.Id;
        settings.events.DonationMinAmount = 5;
        settings.events.EventStrings.Clear();
        settings.events.AddEvent(new WeightedEvent(EventString.Donation, 0f, "%user% gave %formatted_amount%: %message%", true));
        var port = FreePort();
        var server = new WebSocketServer(IPAddress.Loopback, port);
        Streamlabs.Events = new[]
        {
            "{'type':'donation','message':[{'from':'Ann','amount':'2','formatted_amount':'$2.00','currency':'USD','message':'small'}]}",
            "{'type':'donation','message':[{'from':'Bob','amount':'10.5','formatted_amount':'$10.50','currency':'USD','message':'big'}]}",
        };
        server.AddWebSocketService<Streamlabs>("/socket.io");
        server.Start();
        SocketIoClient.SocketUrl = "ws://127.0.0.1:" + port + "/socket.io";
        using var tokens = TokenStore2.Open();
        tokens.SaveToken(KnownGuids.ThirdId, "socket-token", null, 0);
        var bridge = new EventBridge(settings, tokens, new ViewerRegistry(settings, presets), presets, speech);

        Assert.True(await bridge.ConnectAsync());
        WaitFor(() => queued.Count > 0);

        Assert.Equal("Bob gave $10.50: big", Assert.Single(queued).Text);
        bridge.Disconnect(true);
        server.Stop();
        speech.Shutdown();
    }
}

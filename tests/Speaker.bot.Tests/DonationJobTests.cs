using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Speaker.Enums;
using StandIns;
using Xunit;

// The donation jobs end to end: the StreamElements and Streamlabs listeners as the program builds them, on the real
// stores and the speech facade (paused, so the queue keeps what it is given) with the default event texts, connected
// to the Streamlabs and StreamElements stand-in on a free loopback port that their settings point at.
[Collection("Speech output")]
public class DonationJobTests : IDisposable
{
    private readonly DonationServers _server = new DonationServers();
    private readonly TtsSettings _settings = new TtsSettings { Enabled = true };
    private readonly SpeakerPersistence _speakers = new SpeakerPersistence();
    private readonly SpeechService _speech;
    private readonly TokenStore2 _tokens;
    private readonly ConcurrentQueue<string> _queued = new ConcurrentQueue<string>();

    public DonationJobTests()
    {
        if (FileArchiver.BaseDirectory == null)
            FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-donationjobs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FileArchiver.OutputDirectory);
        _server.Start();
        var urls = _server.Settings().Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(s => s[0], s => s[1]);
        SocketIoClient.SocketUrl = urls["STREAMLABS_SOCKET_ENDPOINT"];
        StreamElementsClient.SocketUrl = urls["STREAMELEMENTS_SOCKET_ENDPOINT"];
        StreamElementsClient.ApiUrl = urls["STREAMELEMENTS_AUTH_ENDPOINT"];
        _settings.textToSpeech.Engines.Add(VoiceType.Windows);
        var speaker = _speakers.AddSpeaker("Announcer");
        _speakers.AddVoice(speaker, new VoicePreset { Name = "eSpeak English (America)", Volume = 1, Rate = 1, Pitch = 1 });
        _settings.DefaultVoice = speaker.Id;
        _speech = new SpeechService(_settings, new ViewerRegistry(_settings, _speakers), new VoiceHistory(), new SpeechEngine());
        var started = new ManualResetEventSlim();
        _speech.Started += (s, e) => started.Set();
        _speech.ConnectEngines();
        Assert.True(started.Wait(30000));
        _speech.Pause();
        _speech.SpeechQueued += (s, clip) => _queued.Enqueue(clip.Text);
        _tokens = TokenStore2.Open();
    }

    public void Dispose()
    {
        _speech.Shutdown();
        _tokens.Dispose();
        _server.Dispose();
    }

    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
    }

    [Fact]
    public async Task StreamElementsTipIsSpokenWithTheDefaultText()
    {
        _tokens.SaveToken(KnownGuids.FourthId, null, _server.SignIn(), 0);
        var client = new DonationSpeechClient(_settings, _tokens, new ViewerRegistry(_settings, _speakers), _speakers, _speech);

        Assert.True(await client.ConnectAsync(true));
        WaitFor(() => _server.Received.Contains("streamelements authenticate"));
        Assert.Equal(1, _server.Tip("Tia", 5.5m, "USD", "for coffee"));
        WaitFor(() => _queued.Count > 0);

        Assert.Equal("Tia donated 5.50 USD", Assert.Single(_queued));
        client.Disconnect(true);
    }

    [Fact]
    public async Task StreamlabsDonationAndMerchPurchaseAreSpokenWithTheDefaultTexts()
    {
        _tokens.SaveToken(KnownGuids.ThirdId, _server.StreamlabsToken, null, 0);
        var bridge = new EventBridge(_settings, _tokens, new ViewerRegistry(_settings, _speakers), _speakers, _speech);

        Assert.True(await bridge.ConnectAsync());
        WaitFor(() => _server.Received.Contains("streamlabs connect"));
        Assert.Equal(1, _server.Donation("Dan", 10.5m, "USD", "keep going"));
        Assert.Equal(1, _server.Merch("Meg", "Mug"));
        WaitFor(() => _queued.Count > 1);

        Assert.Equal(new[] { "Dan donated $10.50", "Meg purchased 1 of Mug" }, _queued.ToArray());
        bridge.Disconnect(true);
    }
}

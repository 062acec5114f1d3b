using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speaker.bot.Enums;
using Speaker.Enums;
using StandIns;
using Twitch.Common.Enums;
using Xunit;

// The Twitch jobs end to end: the Twitch service (PageLoader) as the program builds it, on the real stores and the
// speech facade (paused unless a test speaks), signed in to the Twitch stand-in on a free loopback port that its
// settings point at.
[Collection("Speech output")]
public class TwitchJobTests : IDisposable
{
    private const string Voice = "eSpeak English (America)";
    private readonly TwitchServer _server = new TwitchServer();
    private readonly TtsSettings _settings = new TtsSettings { Enabled = true, SayEverything = true, UdpPort = 0 };
    private readonly SpeakerPersistence _speakers = new SpeakerPersistence();
    private readonly ViewerRegistry _viewers;
    private readonly SpeechService _speech;
    private readonly TokenStore2 _tokens;
    private readonly PageLoader _twitch;
    private readonly ConcurrentQueue<string> _queued = new ConcurrentQueue<string>();

    public TwitchJobTests()
    {
        if (FileArchiver.BaseDirectory == null)
            FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-twitchjobs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FileArchiver.OutputDirectory);
        _server.Start();
        JsonConvert.PopulateObject(_server.Settings().ToString(), _settings.twitch);
        _settings.textToSpeech.Engines.Add(VoiceType.Windows);
        _settings.Permissions |= UserRoles.Viewer;
        var speaker = _speakers.AddSpeaker("Bot voice");
        _speakers.AddVoice(speaker, new VoicePreset { Name = Voice, Volume = 1, Rate = 1, Pitch = 1 });
        _settings.DefaultVoice = speaker.Id;
        _viewers = new ViewerRegistry(_settings, _speakers);
        _speech = new SpeechService(_settings, _viewers, new VoiceHistory(), new SpeechEngine());
        var started = new ManualResetEventSlim();
        _speech.Started += (s, e) => started.Set();
        _speech.ConnectEngines();
        Assert.True(started.Wait(30000));
        _speech.Pause();
        _speech.SpeechQueued += (s, clip) => _queued.Enqueue(clip.Text);
        _tokens = TokenStore2.Open();
        _twitch = new PageLoader(_settings, _tokens, _viewers, new RewardRedemptionStore(), _speakers, _speech, new UdpDiscoveryListener(_settings));
    }

    public void Dispose()
    {
        _twitch.DisconnectAsync(true).Wait();
        _twitch.Shutdown();
        _speech.Shutdown();
        _tokens.Dispose();
        _server.Dispose();
    }

    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
    }

    private int Count(string line) => _server.Received.Count(l => l == line);

    // Signs in with a stored token and waits for chat, PubSub and the nine EventSub subscriptions.
    private void Connect()
    {
        var grant = _server.SignIn();
        _tokens.SaveToken(KnownGuids.SecondId, grant.AccessToken, grant.RefreshToken, 14400);
        _twitch.ConnectAsync(true).Wait();
        WaitFor(() => Count("chat JOIN #streamer") > 0 && _server.Received.Count(l => l.StartsWith("eventsub ")) == 9 && Count("pubsub LISTEN chat_moderator_actions.1.1") > 0);
    }

    private string[] Queued(int count)
    {
        WaitFor(() => _queued.Count >= count);
        Thread.Sleep(200);
        return _queued.ToArray();
    }

    [Fact]
    public void SignInRefreshesTheStoredTokenConnectsAndChatReconnectsAfterADrop()
    {
        var expired = _server.SignIn(TimeSpan.Zero);
        string old = expired.AccessToken, revoked = expired.RefreshToken;
        _tokens.SaveToken(KnownGuids.SecondId, old, expired.RefreshToken, 0);

        _twitch.ConnectAsync(true).Wait();
        WaitFor(() => Count("chat JOIN #streamer") == 1 && Count("pubsub LISTEN chat_moderator_actions.1.1") == 1);

        Assert.True(_twitch.IsReady);
        Assert.Equal("streamer", _twitch.Account.Name);
        Assert.True(_tokens.TryGetToken(KnownGuids.SecondId, out var stored));
        Assert.NotEqual(old, stored.AccessToken);
        Assert.Equal(expired.AccessToken, stored.AccessToken);
        Assert.Equal(new[] { "oauth token", "oauth validate" }, _server.Received.Where(l => l.StartsWith("oauth")).ToArray());

        _server.DropChat();
        WaitFor(() => Count("chat JOIN #streamer") == 2);
        Assert.Equal(2, Count("chat JOIN #streamer"));

        // Log-out revokes the token; a sign-in that Twitch no longer knows is dropped and reported.
        _twitch.LogOutAsync().Wait();
        Assert.Equal(1, Count("oauth revoke"));
        Assert.False(_tokens.TryGetToken(KnownGuids.SecondId, out _));
        _tokens.SaveToken(KnownGuids.SecondId, stored.AccessToken, revoked, 0);
        StatusEventArgs problem = null;
        _twitch.SignInFailed += (s, e) => problem = e;
        _twitch.ConnectAsync(true).Wait();
        Assert.False(_twitch.IsReady);
        Assert.True(problem?.IsError);
        Assert.False(_tokens.TryGetToken(KnownGuids.SecondId, out _));
    }

    [Fact]
    public void ChatMessageIsSpokenInTheViewersOwnVoiceOntoItsDevice()
    {
        var folder = Path.Combine(Path.GetTempPath(), "speakerbot-audio-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT", folder);
        var device = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)[1];
        var own = _speakers.AddSpeaker("Ann's voice");
        _speakers.AddVoice(own, new VoicePreset { Name = "eSpeak English (Great Britain)", Volume = 1, Rate = 1, Pitch = 1 });
        own.AudioDevice = Guid.Parse(device.ID.Split('.')[4].Trim('{', '}'));
        _viewers.AddOrUpdateViewer(new ChatMessage2 { Id = _server.User("ann").Id, Name = "ann", Display = "ann" }).Voice = own.Id;
        VoiceClip spoken = null;
        var finished = new ManualResetEventSlim();
        _speech.SpeechFinished += (s, clip) => { spoken = clip; finished.Set(); };
        Connect();
        _speech.Resume();

        _server.Chat("ann", "Hello from the chat.");

        Assert.True(finished.Wait(30000));
        Assert.EndsWith("Hello from the chat.", spoken.Text);
        Assert.Equal("eSpeak English (Great Britain)", spoken.VoiceName);
        using (var wave = new WaveFileReader(WasapiOut.FileOf(device)))
            Assert.InRange(wave.TotalTime.TotalSeconds, 0.8, 5);
    }

    [Fact]
    public void FollowFromEventSubAndGiftBombFromChatAreSpokenThroughTheirTemplates()
    {
        Connect();

        Assert.Equal(1, _server.Notify("channel.follow", new JObject { ["user_id"] = _server.User("fran").Id, ["user_login"] = "fran", ["user_name"] = "Fran" }));
        Assert.Contains(Queued(1).Single(), new[] { "Fran has followed the channel.", "Say goodbye to Fran. People should not follow." });
        _server.UserNotice("gina", "submysterygift", null, new Dictionary<string, object> { ["mass-gift-count"] = 5, ["sender-count"] = 12, ["sub-plan"] = "1000" });
        Assert.Equal("gina gifted 5 subs to the community. totalling 12", Queued(2)[1]);
    }

    [Fact]
    public void TimeoutSkipsThatViewersQueuedSpeechAndADeletedMessageOnlyItself()
    {
        Connect();
        var cancelled = new ConcurrentQueue<string>();
        var finished = new ConcurrentQueue<string>();
        _speech.SpeechCancelled += (s, clip) => cancelled.Enqueue(clip.Text);
        _speech.SpeechFinished += (s, clip) => finished.Enqueue(clip.Text);
        _server.Chat("troll", "first from the troll");
        _server.Chat("ann", "fine");
        _server.Chat("troll", "second from the troll");
        var oops = _server.Chat("ann", "oops");
        Queued(4);

        _server.Ban("troll", 600, "spam");
        _server.DeleteMessage(oops);
        WaitFor(() => _viewers.FindViewerById(_server.User("troll").Id).TimedOut);
        _speech.Resume();
        WaitFor(() => cancelled.Count == 3 && finished.Count == 1);

        Assert.Equal(new[] { "first from the troll", "second from the troll", "oops" }, cancelled);
        Assert.EndsWith("fine", finished.Single());
    }

    [Fact]
    public void WhisperedCommandIsObeyedOnlyFromAModerator()
    {
        _settings.WhisperCommands = true;
        _server.Moderators.Add("mia");
        Connect();

        _server.Whisper("mia", "!speaker disable");
        _server.Whisper("ann", "!speaker enable");
        WaitFor(() => _viewers.FindViewerByName("ann") != null);
        Thread.Sleep(200);

        Assert.False(_settings.Enabled);
    }

    [Fact]
    public void ModeratorsVipsAndSubscribersAreSyncedIntoTheViewers()
    {
        _server.Moderators.Add("mia");
        _server.Vips.Add("vic");
        _server.Subscribers["sue"] = "2000";
        _viewers.AddOrUpdateViewer(new ChatMessage2 { Id = _server.User("old").Id, Name = "old", Display = "old", Role = ViewerRole.Moderator });

        Connect();
        WaitFor(() => _viewers.FindViewerByName("sue") != null);

        Assert.Equal(ViewerRole.Moderator, _viewers.FindViewerByName("mia").Role);
        Assert.Equal(ViewerRole.Vip, _viewers.FindViewerByName("vic").Role);
        Assert.True(_viewers.FindViewerByName("sue").Subscribed);
        Assert.Equal(ViewerRole.Viewer, _viewers.FindViewerByName("old").Role);
    }

    [Fact]
    public void CommandAnswerAndNotAllowedTextAreSentToChat()
    {
        _server.Moderators.Add("mia");
        _settings.Permissions = UserRoles.Subscriber;
        Connect();

        _server.Chat("mia", "!speaker skip");
        _server.Chat("ann", "may I speak?");
        WaitFor(() => _server.Sent.Count == 2);

        Assert.Equal(new[] { "Message not allowed", "Skipping the current message" }, _server.Sent.OrderBy(t => t));
    }
}

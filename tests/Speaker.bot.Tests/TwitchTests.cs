using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Speaker.Enums;
using Xunit;

// The Twitch service (PageLoader) as the program builds it, on the real stores and the speech facade with the Windows
// voices loaded. Chat, PubSub and EventSub frames are handed to its clients as their sockets would; speech is paused,
// so what it queues is seen as queued.
[Collection("Speech output")]
public class TwitchTests
{
    private const string Voice = "eSpeak English (America)";
    private static readonly Lazy<Bot> Shared = new Lazy<Bot>(() => new Bot());

    private class Bot
    {
        public readonly TtsSettings Settings = new TtsSettings();
        public readonly SpeechService Speech;
        public readonly PageLoader Twitch;
        public readonly ConcurrentQueue<string> Queued = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Cancelled = new ConcurrentQueue<string>();
        public readonly DeviceModel Speaker;

        public Bot()
        {
            if (FileArchiver.BaseDirectory == null)
                FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-twitch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FileArchiver.OutputDirectory);
            Settings.textToSpeech.Engines.Add(VoiceType.Windows);
            Settings.UdpPort = 16669; // below the ephemeral range, where other tests' listeners (port 0) land
            Settings.Enabled = true;
            Settings.SayEverything = true;
            Settings.Permissions |= UserRoles.Viewer;
            var speakers = new SpeakerPersistence();
            Speaker = speakers.AddSpeaker("Bot voice");
            speakers.AddVoice(Speaker, new VoicePreset { Name = Voice, Volume = 1, Rate = 1, Pitch = 1 });
            Settings.DefaultVoice = Speaker.Id;
            var viewers = new ViewerRegistry(Settings, speakers);
            Speech = new SpeechService(Settings, viewers, new VoiceHistory(), new SpeechEngine());
            var started = new ManualResetEventSlim();
            Speech.Started += (s, e) => started.Set();
            Speech.ConnectEngines();
            Assert.True(started.Wait(30000));
            Speech.Pause();
            Speech.SpeechQueued += (s, clip) => Queued.Enqueue(((ReportBase)clip.Context).Label);
            Speech.SpeechCancelled += (s, clip) => Cancelled.Enqueue(((ReportBase)clip.Context).Label);
            Twitch = new PageLoader(Settings, TokenStore2.Open(), viewers, new RewardRedemptionStore(), speakers, Speech,
                new UdpDiscoveryListener(Settings));
        }

        public void Receive(string client, string frame)
        {
            var socket = typeof(PageLoader).GetField(client, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Twitch);
            socket.GetType().GetMethod("OnText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(socket, new object[] { frame });
        }

        public void Chat(string userId, string badges, string text) =>
            Receive("clientSocket", $"@badges={badges};display-name=U{userId};id=m{Guid.NewGuid():N};user-id={userId} :u{userId}!u{userId}@u{userId}.tmi.twitch.tv PRIVMSG #chan :{text}");

        public string[] Spoken(int count)
        {
            for (var i = 0; i < 400 && Queued.Count < count; i++) Thread.Sleep(50);
            Thread.Sleep(200);
            var items = Queued.ToArray();
            while (Queued.TryDequeue(out _)) { }
            return items;
        }
    }

    [Fact]
    public void ChatFiltersDropOrTrimMessagesByTheirMode()
    {
        var bot = Shared.Value;
        bot.Settings.badWords.Add("darn");

        bot.Settings.BadWordFilter = ProfanityFilterMode.Strip;
        bot.Chat("11", "", "well DARN it");
        Assert.Equal(new[] { "well it" }, bot.Spoken(1));

        bot.Settings.BadWordFilter = ProfanityFilterMode.YeetAll;
        bot.Chat("11", "", "well darn it");
        bot.Settings.UrlFilter = ProfanityFilterMode.Strip;
        bot.Chat("11", "", "look http://example.com");
        bot.Settings.UrlFilter = ProfanityFilterMode.YeetAll;
        bot.Chat("11", "", "look http://example.com");
        bot.Settings.MaxWords = 3;
        bot.Chat("11", "", "one two three four");
        bot.Chat("11", "", "one two three");
        Assert.Equal(new[] { "look", "one two three" }, bot.Spoken(2).Select(text => text.Trim()).ToArray());
        bot.Settings.MaxWords = 25;
    }

    [Fact]
    public void CustomVoiceCommandIsSpokenOnlyForThePermittedRoles()
    {
        var bot = Shared.Value;
        bot.Settings.customCommands.Commands.Add(new VoiceCommand { Command = "!robot", Voice = bot.Speaker.Id });
        bot.Settings.customCommands.Permissions = UserRoles.Moderator;

        bot.Chat("21", "", "!robot from a viewer");
        bot.Chat("22", "moderator/1", "!robot from a moderator");

        Assert.Equal(new[] { "from a moderator" }, bot.Spoken(1));
    }

    [Fact]
    public void RaidIsSpokenThroughItsTemplate()
    {
        var bot = Shared.Value;

        bot.Receive("eventSub", "{\"metadata\":{\"message_type\":\"notification\"},\"payload\":{\"subscription\":{\"type\":\"channel.raid\"}," +
                                "\"event\":{\"from_broadcaster_user_id\":\"31\",\"from_broadcaster_user_login\":\"raider\",\"from_broadcaster_user_name\":\"Raider\",\"viewers\":7}}}");

        Assert.Contains(bot.Spoken(1).Single(), new[] { "Raider is raiding the channel with 7 raiders!", "Raider raided the channel with 7 raiders!" });
    }

    [Fact]
    public void BanDropsThatViewersQueuedSpeech()
    {
        var bot = Shared.Value;
        bot.Speech.ClearQueue();
        bot.Chat("41", "", "first from the banned");
        bot.Chat("42", "", "from another viewer");
        bot.Chat("41", "", "second from the banned");
        bot.Spoken(3);

        bot.Receive("pubSub", "{\"type\":\"MESSAGE\",\"data\":{\"topic\":\"chat_moderator_actions.1.1\",\"message\":" +
                              "\"{\\\"type\\\":\\\"moderation_action\\\",\\\"data\\\":{\\\"moderation_action\\\":\\\"ban\\\",\\\"args\\\":[\\\"u41\\\",\\\"spam\\\"],\\\"target_user_id\\\":\\\"41\\\"}}\"}}");

        bot.Speech.Resume();
        for (var i = 0; i < 100 && bot.Cancelled.Count < 2; i++) Thread.Sleep(100);
        bot.Speech.Pause();
        Assert.Equal(new[] { "first from the banned", "second from the banned" }, bot.Cancelled.ToArray());
    }

    [Fact]
    public void SpeakDatagramOnTheUdpPortIsQueued()
    {
        var bot = Shared.Value;
        var datagram = Encoding.UTF8.GetBytes("{\"event\":\"speak\",\"tag\":\"deck\",\"voice\":\"Bot voice\",\"input\":\"hello over udp\"}");

        using (var client = new UdpClient())
            client.Send(datagram, datagram.Length, "127.0.0.1", bot.Settings.UdpPort);

        Assert.Equal(new[] { "hello over udp" }, bot.Spoken(1));
    }

    [Fact]
    public void ViewerVoiceDatagramWithOnlyANameIgnoresThatViewer()
    {
        var bot = Shared.Value;
        bot.Chat("51", "", "before the datagram");
        bot.Spoken(1);
        var ignore = Encoding.UTF8.GetBytes("{\"event\":\"viewer.voice\",\"mode\":\"add\",\"user\":\"U51\"}");
        var speak = Encoding.UTF8.GetBytes("{\"event\":\"speak\",\"tag\":\"deck\",\"voice\":\"Bot voice\",\"input\":\"still running\"}");

        using (var client = new UdpClient())
        {
            client.Send(ignore, ignore.Length, "127.0.0.1", bot.Settings.UdpPort);
            client.Send(speak, speak.Length, "127.0.0.1", bot.Settings.UdpPort);
        }

        Assert.Equal(new[] { "still running" }, bot.Spoken(1));
        bot.Chat("51", "", "from the ignored viewer");
        bot.Chat("52", "", "from another viewer");
        Assert.Equal(new[] { "from another viewer" }, bot.Spoken(1));
    }
}

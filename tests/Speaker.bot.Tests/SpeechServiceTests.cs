using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Speaker.Enums;
using Xunit;

// The speech facade on its real dependencies (settings, viewers, voice history and the queue), with the Windows voices
// loaded by Release as at start.
[Collection("Speech output")]
public class SpeechServiceTests
{
    internal const string Voice = "eSpeak English (America)";

    static SpeechServiceTests()
    {
        if (FileArchiver.BaseDirectory == null)
            FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-speech-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FileArchiver.OutputDirectory);
    }

    internal static SpeechService Start()
    {
        var settings = new TtsSettings();
        settings.textToSpeech.Engines.Add(VoiceType.Windows);
        var speech = new SpeechService(settings, new ViewerRegistry(settings, new SpeakerPersistence()), new VoiceHistory(), new SpeechEngine());
        var started = new ManualResetEventSlim();
        speech.Started += (s, e) => started.Set();
        speech.ConnectEngines();
        Assert.True(started.Wait(30000));
        return speech;
    }

    private static MeasurementReport Chat(Viewer viewer, string messageId, string text) =>
        new MeasurementReport { Unit = viewer, Scale = new ChannelState { Id = messageId }, Label = text };

    [Fact]
    public void ChatMessageInARandomVoiceIsSpokenOntoTheDeviceAndTheVoiceStaysWithTheViewer()
    {
        var folder = Path.Combine(Path.GetTempPath(), "speakerbot-audio-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT", folder);
        var device = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)[0];
        var deviceId = Guid.Parse(device.ID.Split('.')[4].Trim('{', '}'));
        var speech = Start();
        var finished = new ManualResetEventSlim();
        speech.SpeechFinished += (s, clip) => finished.Set();
        var viewer = new Viewer { Id = "1", Name = "ann", Display = "Ann" };
        var report = Chat(viewer, "m1", "Hello from the speaker bot.");

        speech.SpeakText(report.Label, new VoicePreset { Name = "random", Volume = 1, Rate = 1, Pitch = 1 }, deviceId, report);

        Assert.True(finished.Wait(30000));
        Assert.Equal(VoiceType.Windows, report.Measurement.VoiceType);
        Assert.Equal(report.Label.Length, report.Measurement.CharacterCount);
        Assert.Equal(report.Measurement.VoiceName, viewer.LastVoice?.Name);
        Assert.Equal(deviceId, viewer.LastVoiceDevice);
        SpeechEngineTests.AssertSounds(WasapiOut.FileOf(device), 0.5, 15);

        speech.Shutdown();
    }

    // A speaker's pitch travels in the clip's Rate and its speaking rate in the clip's Weight, as the engines read them.
    [Fact]
    public void SpeakersRateReachesTheWindowsVoicesAsTheirSpeakingRate()
    {
        var speech = Start();
        var lengths = new ConcurrentQueue<TimeSpan>();
        speech.SpeechFinished += (s, clip) => lengths.Enqueue(clip.Length);
        speech.SpeechFailed += (s, clip) => lengths.Enqueue(TimeSpan.Zero);

        foreach (var rate in new[] { 0, 6 })
            speech.SpeakText("Hello from the speaker bot, reading a chat line aloud.", new VoicePreset { Name = Voice, Rate = rate, Volume = 1, Pitch = 0 }, null);

        for (var i = 0; i < 300 && lengths.Count < 2; i++) Thread.Sleep(100);
        var normal = lengths.ElementAt(0);
        var faster = lengths.ElementAt(1);
        Assert.InRange(faster.TotalSeconds, 0.5, normal.TotalSeconds * 0.8);
        speech.Shutdown();
    }

    [Fact]
    public void DeletedMessageAndBannedViewerAreDroppedFromTheQueueAndOthersAreSpoken()
    {
        var speech = Start();
        var spoken = new ConcurrentQueue<string>();
        var cancelled = new ConcurrentQueue<string>();
        speech.SpeechFinished += (s, clip) => spoken.Enqueue(((ReportBase)clip.Context).Label);
        speech.SpeechCancelled += (s, clip) => cancelled.Enqueue(((ReportBase)clip.Context).Label);
        var ann = new Viewer { Id = "1", Name = "ann" };
        var bob = new Viewer { Id = "2", Name = "bob" };
        var voice = new VoicePreset { Name = Voice, Volume = 1, Rate = 1, Pitch = 1 };
        speech.Pause();
        foreach (var report in new[] { Chat(ann, "m1", "First."), Chat(ann, "m2", "Second."), Chat(bob, "m3", "Third.") })
            speech.SpeakText(report.Label, voice, null, report);

        var deleted = speech.CancelViewerMessages("1", "m2");
        var banned = speech.CancelViewerMessages("2");
        speech.Resume();

        Assert.Equal((1, false), (deleted.WaitingCancelledCount, deleted.CurrentStopped));
        Assert.Equal(1, banned.WaitingCancelledCount);
        for (var i = 0; i < 300 && (spoken.Count < 1 || cancelled.Count < 2); i++) Thread.Sleep(100);
        Assert.Equal(new[] { "First." }, spoken.ToArray());
        Assert.Equal(new[] { "Second.", "Third." }, cancelled.ToArray());
        speech.Shutdown();
    }
}

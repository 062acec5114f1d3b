using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Speech output")]
public class SpeechEngineTests
{
    private const string Voice = "eSpeak English (America)";

    private static SpeechEngine StartEngine()
    {
        var engine = new SpeechEngine();
        Assert.True(engine.AddSynthesizerAsync("sapi5", new JObject()).Result);
        return engine;
    }

    private static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }

    // The WAV file lasts between the given seconds and holds sound, not silence.
    internal static void AssertSounds(string file, double minSeconds, double maxSeconds)
    {
        using (var wave = new WaveFileReader(file))
        {
            Assert.InRange(wave.TotalTime.TotalSeconds, minSeconds, maxSeconds);
            var samples = wave.ToSampleProvider();
            var buffer = new float[wave.WaveFormat.SampleRate * wave.WaveFormat.Channels];
            var peak = 0f;
            int read;
            while ((read = samples.Read(buffer, 0, buffer.Length)) > 0)
                peak = Math.Max(peak, buffer.Take(read).Max(Math.Abs));
            Assert.True(peak > 0.1f);
        }
    }

    [Fact]
    public void QueuedTextIsSpokenByTheWindowsVoicesOntoTheChosenDevice()
    {
        var folder = Path.Combine(Path.GetTempPath(), "speakerbot-audio-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT", folder);
        var device = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)[1];
        var events = new ConcurrentQueue<string>();
        var engine = StartEngine();
        engine.RequestQueued += (s, clip) => events.Enqueue("queued");
        engine.SpeechStarted += (s, clip) => events.Enqueue("speaking");
        engine.SpeechFinished += (s, clip) => events.Enqueue("finished");
        engine.SpeechFailed += (s, clip) => events.Enqueue("failed: " + clip.ExceptionText);

        var id = engine.AddToQueue("Hello from the speaker bot.", Voice, deviceId: Guid.Parse(device.ID.Split('.')[4].Trim('{', '}')));

        Assert.NotEqual(Guid.Empty, id);
        Assert.True(WaitFor(() => events.Count >= 3));
        Assert.Equal(new[] { "queued", "speaking", "finished" }, events.ToArray());
        AssertSounds(WasapiOut.FileOf(device), 0.8, 5);

        engine.ShutdownAsync().Wait();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void TextWaitingForAnEngineThatIsThenRemovedFailsWithoutEndingTheQueue()
    {
        var failed = new ConcurrentQueue<string>();
        var engine = StartEngine();
        engine.SpeechFailed += (s, clip) => failed.Enqueue(clip.ExceptionText);
        engine.Pause();
        engine.AddToQueue("Never spoken.", Voice);
        engine.RemoveSynthesizerAsync("sapi5").Wait();
        engine.Resume();

        Assert.True(WaitFor(() => failed.Count == 1));
        Assert.EndsWith("is not loaded.", failed.Single());
        engine.ShutdownAsync().Wait();
    }

    [Fact]
    public void CancellingAndSkippingDropWhatIsWaitingButNotWhatIsSpeaking()
    {
        Environment.SetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT", Path.Combine(Path.GetTempPath(), "speakerbot-audio-" + Guid.NewGuid()));
        var engine = StartEngine();
        var started = 0;
        var finished = 0;
        engine.SpeechStarted += (s, clip) => Interlocked.Increment(ref started);
        engine.SpeechFinished += (s, clip) => Interlocked.Increment(ref finished);
        engine.AddToQueue("One, two, three, four, five.", Voice);
        engine.AddToQueue("Second line.", Voice);
        engine.AddToQueue("Third line.", Voice);
        Assert.True(WaitFor(() => started == 1));

        var cancelled = engine.CancelWhere(clip => clip?.Text == "Second line.");
        Assert.Equal(1, cancelled.WaitingCancelledCount);
        Assert.False(cancelled.CurrentStopped);
        engine.Skip();

        Assert.Empty(engine.QueueItems());
        Assert.True(WaitFor(() => finished == 1));
        Thread.Sleep(500);
        Assert.Equal(1, started);
        engine.ShutdownAsync().Wait();
    }

    [Fact]
    public void RandomPicksOnlyAmongTheEnabledVoicesAlsoWhenOneIsLeft()
    {
        var engine = StartEngine();
        var names = engine.GetVoices().Select(v => v.Name).ToList();
        var enabled = new[] { Voice, "eSpeak German" };

        engine.SetExclusions(names.Where(n => n != Voice).ToList());
        Assert.Equal(Voice, engine.GetRandomVoice().Name);

        engine.SetExclusions(names.Except(enabled).ToList());
        var picked = Enumerable.Range(0, 40).Select(i => engine.GetRandomVoice().Name).Distinct().ToList();
        Assert.Equal(enabled.OrderBy(n => n), picked.OrderBy(n => n));
        engine.ShutdownAsync().Wait();
    }
}

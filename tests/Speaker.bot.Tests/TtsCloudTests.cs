using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using TtsClouds;
using Xunit;

[CollectionDefinition("TTS clouds", DisableParallelization = true)]
public class TtsCloudCollection
{
}

// The TTS cloud stand-in on a free loopback port, with the settings that it prints pointing the engines at it.
public class TtsCloudFixture : IDisposable
{
    public const string User = "streamer@example.com";
    public const string Key = "s3cret";

    public TtsCloudFixture()
    {
        Server.Start();
        foreach (var setting in Server.Settings().Select(s => s.Split(new[] { '=' }, 2)))
            Environment.SetEnvironmentVariable(setting[0], setting[1]);
        Directory.CreateDirectory(Folder);
        Environment.SetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT", Folder);
        File.WriteAllText(Path.Combine(Folder, "google.json"), "{ \"type\": \"service_account\", \"client_email\": \"" + User + "\", \"private_key\": \"" + Key + "\" }");
        File.WriteAllText(Path.Combine(Folder, "ibm-credentials.env"), "TEXT_TO_SPEECH_APIKEY=" + Key + "\nTEXT_TO_SPEECH_URL=" + Server.Url("watson") + "\n");
    }

    public CloudServer Server { get; } = new CloudServer(0, User, Key);

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "speakerbot-clouds-" + Guid.NewGuid());

    public void Dispose()
    {
        Server.Dispose();
        Directory.Delete(Folder, true);
    }
}

[Collection("TTS clouds")]
public class TtsCloudTests : IClassFixture<TtsCloudFixture>
{
    private readonly TtsCloudFixture _clouds;

    public TtsCloudTests(TtsCloudFixture clouds)
    {
        _clouds = clouds;
    }

    [Theory]
    [InlineData("amazonpolly", "{ accessKeyId: 'USER', secretAccessKey: 'KEY' }")]
    [InlineData("azure", "{ subscriptionKey: 'KEY', serviceRegion: 'westeurope' }")]
    [InlineData("google", "{ credentialsFile: 'google.json' }")]
    [InlineData("watson", "{ credentialsFile: 'ibm-credentials.env' }")]
    [InlineData("acapela", "{ email: 'USER', password: 'KEY' }")]
    [InlineData("cerevoice", "{ email: 'USER', password: 'KEY' }")]
    [InlineData("elevenlabs", "{ apiKey: 'KEY' }")]
    [InlineData("midemex", "{ clientId: 'USER', secretKey: 'KEY' }")]
    [InlineData("talteno", "{ userId: 'USER', apiKey: 'KEY' }")]
    public void EachCloudEngineListsTheVoicesOfItsServiceAndPlaysWhatItSpeaks(string id, string credentials)
    {
        var json = JObject.Parse(credentials.Replace("USER", TtsCloudFixture.User).Replace("KEY", TtsCloudFixture.Key));
        if (json["credentialsFile"] != null) json["credentialsFile"] = Path.Combine(_clouds.Folder, (string)json["credentialsFile"]);
        var device = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)[1];
        var engine = new SpeechEngine();
        var done = new ManualResetEventSlim();
        string failure = null;
        engine.SpeechFinished += (s, clip) => done.Set();
        engine.SpeechFailed += (s, clip) => { failure = clip.ExceptionText; done.Set(); };
        try
        {
            Assert.True(engine.AddSynthesizerAsync(id, json).Result);
            var voices = engine.GetSynthesizerVoices(id);
            Assert.Equal(Espeak.Voices.Count, voices.Count);

            engine.AddToQueue("Hello from the speaker bot.", voices.First(v => v.Name.Contains("America")).Name, pitch: 0,
                deviceId: Guid.Parse(device.ID.Split('.')[4].Trim('{', '}')));

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(failure);
            using (var wave = new WaveFileReader(WasapiOut.FileOf(device)))
            {
                // Sound for most of a second or more, in a file of the length of one short sentence.
                Assert.InRange(wave.TotalTime.TotalSeconds, 0.8, 5);
                var samples = wave.ToSampleProvider();
                var window = new float[wave.WaveFormat.SampleRate * wave.WaveFormat.Channels / 100];
                var loud = 0;
                while (samples.Read(window, 0, window.Length) == window.Length)
                    if (window.Max(Math.Abs) > 0.05f) loud++;
                Assert.InRange(loud / 100.0, 0.5, 5);
            }
        }
        finally
        {
            engine.ShutdownAsync().Wait();
        }
    }

    [Fact]
    public void AWrongPasswordIsRefusedAtLogInAndTheEngineIsNotLoaded()
    {
        var engine = new SpeechEngine();
        Assert.False(engine.AddSynthesizerAsync("acapela", new JObject { ["email"] = TtsCloudFixture.User, ["password"] = "wrong" }).Result);

        Assert.Empty(engine.Synthesizers);
        engine.ShutdownAsync().Wait();
    }

    [Fact]
    public void AWrongAllaVelPasswordAtStartIsReportedAsUnableToConnect()
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SpeechServiceTests).TypeHandle);
        var settings = new TtsSettings();
        settings.textToSpeech.AllaVelUsername = TtsCloudFixture.User;
        settings.textToSpeech.AllaVelPassword = "wrong";
        var speech = new SpeechService(settings, new ViewerRegistry(settings, new SpeakerPersistence()), new VoiceHistory(), new SpeechEngine());
        string error = null;
        speech.ErrorOccurred += (s, message) => error = message;

        Assert.False(speech.ConnectAllaVelAsync().Result);
        Assert.Equal("Unable to connect to AllaVel.", error);
    }
}

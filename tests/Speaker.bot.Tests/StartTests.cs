using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// The built program in a folder of its own: `--headless` runs the bot until `--dotnet8` asks it to stop, a second copy
// in the same folder stops at once, and the next start reads back the settings that the first one saved.
public class StartTests
{
    private static Process Start(string folder, string arguments) =>
        Process.Start(new ProcessStartInfo("mono", "Speaker.bot.exe " + arguments)
        {
            WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
        });

    private static string Log(string folder) =>
        string.Concat(Directory.GetFiles(Path.Combine(folder, "SourceFolder"), "bot-*.log").Select(file =>
        {
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }));

    private static void RunHeadlessAndStop(string folder, int run)
    {
        var bot = Start(folder, "--headless");
        try
        {
            bot.BeginOutputReadLine();
            bot.BeginErrorReadLine();
            for (var i = 0; i < 600 && (!Directory.Exists(Path.Combine(folder, "SourceFolder"))
                || Log(folder).Split(new[] { "Still waiting" }, StringSplitOptions.None).Length <= run); i++)
                Thread.Sleep(100);
            using (var second = Start(folder, "--headless"))
                Assert.True(second.WaitForExit(60000));
            Assert.False(bot.HasExited);
            using (var stop = Start(folder, "--dotnet8"))
                Assert.True(stop.WaitForExit(60000));
            Assert.True(bot.WaitForExit(60000));
            Assert.Equal(0, bot.ExitCode);
        }
        finally
        {
            if (!bot.HasExited) bot.Kill();
            bot.Dispose();
        }
    }

    [Fact]
    public void HeadlessRunsUntilAskedToStopAndTheNextStartReadsTheSavedSettings()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "speakerbot-start-" + Guid.NewGuid().ToString("N"))).FullName;
        foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory)
                     .Where(f => f.EndsWith(".dll") || Path.GetFileName(f).StartsWith("Speaker.bot.exe")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        // The cloud client's release look-up goes to a closed port on this machine.
        Directory.CreateDirectory(Path.Combine(folder, "OutputFolder"));
        File.WriteAllText(Path.Combine(folder, "OutputFolder", "cloud.json"), "{\"baseApiUrl\":\"http://127.0.0.1:9/\"}");

        RunHeadlessAndStop(folder, 1);
        var saved = (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "OutputFolder", "settings.json")))["instanceId"];
        RunHeadlessAndStop(folder, 2);

        var log = Log(folder);
        Assert.Equal(2, log.Split(new[] { "Starting Speaker.bot" }, StringSplitOptions.None).Length - 1);
        Assert.Equal(2, log.Split(new[] { "Speaker.bot application closed" }, StringSplitOptions.None).Length - 1);
        Assert.Equal(2, log.Split(new[] { "Instance id: " + saved }, StringSplitOptions.None).Length - 1);
        Directory.Delete(folder, true);
    }
}

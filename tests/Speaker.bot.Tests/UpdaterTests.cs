using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Semver;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

// The updater against the release server stand-in, with the program's folder in a temporary place: it finds the newer
// release, downloads it, backs the running version up and installs the new files; the restart is the main window's.
[Collection("Speech output")]
public class UpdaterTests : ILogEventSink
{
    private readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();

    void ILogEventSink.Emit(LogEvent logEvent) => _log.Enqueue(logEvent.RenderMessage());

    [Fact]
    public void UpdaterInstallsANewerReleaseOverTheProgramAfterBackingItUp()
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CoreDataTests).TypeHandle);
        var root = FileArchiver.BaseDirectory;
        FileArchiver.MoveMatchingFiles();
        FileArchiver.CreateZipArchive();
        File.WriteAllText(Path.Combine(root, "Speaker.bot.txt"), "1.0.0");
        var release = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "speakerbot-release-" + Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(release, "Speaker.bot.txt"), "9.9.9");
        File.WriteAllText(Path.Combine(release, "Added.txt"), "new");
        using var server = new ReleaseServer.ReleaseServer(0, "release", "9.9.9", "## Fixes", release);
        server.Start();
        File.WriteAllText(FileArchiver.CombineWithOutput("cloud.json"), server.CloudSettings.ToString());
        Program.CurrentVersion = SemVersion.Parse("1.0.0", SemVersionStyles.Strict);
        var services = new ServiceCollection();
        services.AddSingleton(new TtsSettings()).AddSingleton(TokenStore2.Open()).AddSingleton<StreamerBotClient>();
        services.AddLazyTransient<UpdateForm>();
        Program.Services = services.BuildServiceProvider();
        Program.Services.GetRequiredService<StreamerBotClient>();
        File.Delete(FileArchiver.CombineWithOutput("cloud.json"));
        var logger = Log.Logger;
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();
        string offered = null;

        DialogTests.OnWindowThread(() =>
        {
            var updater = Program.Services.GetRequiredService<IValueSource<UpdateForm>>().Resolve();
            Assert.True(updater.CheckForPatches(title => offered = title).GetAwaiter().GetResult());
            updater.Show();
            var button = DialogTests.Find<Button>(updater, "button2");
            button.PerformClick();
            DialogTests.WaitFor(() => button.Enabled && button.Text == "Install");
            button.PerformClick();
            DialogTests.WaitFor(() => updater.IsDisposed);
        });
        Log.Logger = logger;

        Assert.Equal("Speaker.bot 9.9.9", offered);
        Assert.Equal("9.9.9", File.ReadAllText(Path.Combine(root, "Speaker.bot.txt")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(root, "Added.txt")));
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(root, "_new_1.0.0", "Speaker.bot.txt")));
        var backup = Directory.GetFiles(FileArchiver.ArchiveDirectory, "1.0.0_*.zip").Single();
        using (var zip = ZipFile.OpenRead(backup))
            Assert.Contains("Speaker.bot.txt", zip.Entries.Select(e => e.Name));
        Assert.Contains(_log, line => line.EndsWith(" with --updated " + Process.GetCurrentProcess().Id + " 1.0.0"));
    }
}

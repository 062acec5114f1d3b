using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The main window, resolved with the services that the start registers, on a window thread of its own.
[Collection("Speech output")]
public class MainFormTests
{
    private static MainForm Resolve(TtsSettings settings)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CoreDataTests).TypeHandle);
        // The cloud client's release look-up goes to a closed port on this machine.
        File.WriteAllText(FileArchiver.CombineWithOutput("cloud.json"), "{\"baseApiUrl\":\"http://127.0.0.1:9/\"}");
        settings.windowSettings.CloseConfirmation = false;
        var presets = new SpeakerPersistence();
        var devices = new DeviceNotifier();
        devices.RefreshDevices();
        var dispatcher = new EventDispatcher();
        var services = new ServiceCollection();
        services.AddSingleton(settings).AddSingleton(TokenStore2.Open()).AddSingleton(presets).AddSingleton(dispatcher)
            .AddSingleton(new ViewerRegistry(settings, presets)).AddSingleton(new VoiceHistory()).AddSingleton(devices)
            .AddSingleton(new UsageTracker()).AddSingleton(new RewardRedemptionStore()).AddSingleton<SpeechEngine>()
            .AddSingleton<SpeechService>().AddSingleton<UdpDiscoveryListener>().AddSingleton<PageLoader>()
            .AddSingleton<EventBridge>().AddSingleton<DonationSpeechClient>().AddSingleton<BotWebSocketHost>()
            .AddSingleton<StreamerBotClient>().AddSingleton<ServiceLocator>().AddSingleton<MainForm>();
        services.AddTransient<ProfileEditorForm>();
        services.AddLazyTransient<DeviceSelectionForm>();
        services.AddLazyTransient<UpdateForm>();
        Program.Services = services.BuildServiceProvider();
        var form = Program.Services.GetRequiredService<MainForm>();
        File.Delete(FileArchiver.CombineWithOutput("cloud.json"));
        return form;
    }

    [Fact]
    public void MainWindowShowsATabForEachArea()
    {
        string[] tabs = null;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(new TtsSettings());
            form.Show();
            Application.DoEvents();
            tabs = DialogTests.Find<TabControl>(form).TabPages.Cast<TabPage>().Select(page => page.Text).ToArray();
            form.Close();
        });
        Assert.Equal(new[] { "General", "Voices", "Speakers", "Viewers", "Commands", "Events", "Filters", "Settings", "Connections", "Log", "Twitch" }, tabs);
    }

    [Fact]
    public void BadWordModeChosenInTheWindowIsTheFilterSetting()
    {
        var settings = new TtsSettings();
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            form.Show();
            var mode = (ComboBox)typeof(MainForm).GetField("filterModeBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            mode.SelectedIndex = (int)ProfanityFilterMode.YeetAll;
            form.Close();
        });
        Assert.Equal(ProfanityFilterMode.YeetAll, settings.BadWordFilter);
    }
}

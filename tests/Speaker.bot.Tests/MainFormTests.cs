using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Speaker.Enums;
using Xunit;

// The main window, resolved with the services that the start registers, on a window thread of its own.
[Collection("Speech output")]
public class MainFormTests
{
    private static volatile bool started;

    private static MainForm Resolve(TtsSettings settings)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CoreDataTests).TypeHandle);
        // The cloud client's release look-up goes to a closed port on this machine.
        File.WriteAllText(FileArchiver.CombineWithOutput("cloud.json"), "{\"baseApiUrl\":\"http://127.0.0.1:9/\"}");
        settings.windowSettings.CloseConfirmation = false;
        // The start's own registrations; no stored sign-ins (the data folder holds the other tests' tokens), so nothing
        // connects to a real service.
        var services = Program.SetupServices(settings);
        services.AddSingleton(new TokenStore2());
        Program.Services = services.BuildServiceProvider();
        started = false;
        Program.Services.GetRequiredService<SpeechService>().Started += (s, e) => started = true;
        var form = Program.Services.GetRequiredService<MainForm>();
        File.Delete(FileArchiver.CombineWithOutput("cloud.json"));
        return form;
    }

    // Shows the window and lets the speech service it started finish loading the voices, as the window shows them.
    private static void ShowStarted(MainForm form)
    {
        form.Show();
        DialogTests.WaitFor(() => started);
        Application.DoEvents();
    }

    private static T Field<T>(MainForm form, string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    [Fact]
    public void MainWindowShowsATabForEachArea()
    {
        string[] tabs = null;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(new TtsSettings());
            ShowStarted(form);
            tabs = DialogTests.Find<TabControl>(form).TabPages.Cast<TabPage>().Select(page => page.Text).ToArray();
            form.Close();
        });
        Assert.Equal(new[] { "General", "Voices", "Speakers", "Viewers", "Commands", "Events", "Filters", "Settings", "Connections", "Log", "Twitch" }, tabs);
    }

    [DllImport("libX11")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
    [DllImport("libX11")] private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int count);
    [DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

    // The virtual display has no window manager: mark the window's top-level X window hidden, as one does when it
    // iconifies a window that asked to be minimised.
    private static void IconifyAsTheWindowManagerDoes(Form form)
    {
        var display = XOpenDisplay(IntPtr.Zero);
        var window = form.Handle;
        while (XQueryTree(display, window, out var root, out var parent, out _, out _) != 0 && parent != root)
            window = parent;
        XChangeProperty(display, window, XInternAtom(display, "_NET_WM_STATE", false), XInternAtom(display, "ATOM", false), 32, 0,
            new[] { XInternAtom(display, "_NET_WM_STATE_HIDDEN", false) }, 1);
        XCloseDisplay(display);
    }

    [Fact]
    public void MinimisedWindowGoesToTheTrayAndTheTrayExitClosesItWithTheIconHidden()
    {
        var settings = new TtsSettings();
        settings.windowSettings.MinimizeToTray = true;
        bool hidden = false, shown = false, closed = false, left = true;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            ShowStarted(form);
            var trayIcon = Field<NotifyIcon>(form, "trayIcon");
            form.WindowState = FormWindowState.Minimized;
            IconifyAsTheWindowManagerDoes(form);
            DialogTests.WaitFor(() => !form.Visible);
            hidden = !form.Visible;
            shown = trayIcon.Visible;
            form.FormClosed += (s, e) => closed = true;
            trayIcon.ContextMenuStrip.Items[2].PerformClick();
            Application.DoEvents();
            left = trayIcon.Visible;
        });
        Assert.True(hidden);
        Assert.True(shown);
        Assert.True(closed);
        Assert.False(left);
    }

    [Fact]
    public void BadWordModeChosenInTheWindowIsTheFilterSetting()
    {
        var settings = new TtsSettings();
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            ShowStarted(form);
            Field<ComboBox>(form, "filterModeBox").SelectedIndex = (int)ProfanityFilterMode.YeetAll;
            form.Close();
        });
        Assert.Equal(ProfanityFilterMode.YeetAll, settings.BadWordFilter);
    }

    [Fact]
    public void BadWordAddedTwiceInTheWindowIsStoredOnce()
    {
        var settings = new TtsSettings();
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            ShowStarted(form);
            DialogTests.Find<TabControl>(form).SelectedIndex = 6;
            for (var i = 0; i < 2; i++)
            {
                Field<TextBox>(form, "filterTextBox").Text = "darn";
                Field<Button>(form, "addBadWordButton").PerformClick();
            }
            form.Close();
        });
        Assert.Equal(new[] { "darn" }, settings.badWords);
    }

    [Fact]
    public void ReplacementRuleEditedInTheWindowIsSavedAndShownInItsRow()
    {
        var settings = new TtsSettings();
        string[] row = null;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            ShowStarted(form);
            var rules = Field<ListView>(form, "entryListView");
            Control page = rules;
            while (!(page is TabPage)) page = page.Parent;
            DialogTests.Find<TabControl>(form).SelectedTab = (TabPage)page;
            Field<TextBox>(form, "replaceTextBox").Text = "lol";
            Field<TextBox>(form, "replacementTextBox").Text = "laugh";
            Field<Button>(form, "addButton").PerformClick();
            rules.Items[rules.Items.Count - 1].Selected = true;
            Field<TextBox>(form, "replacementTextBox").Text = "laughing out loud";
            Field<Button>(form, "saveButton").PerformClick();
            row = rules.Items[rules.Items.Count - 1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray();
            form.Close();
        });
        Assert.Equal(("lol", "laughing out loud"), (settings.replacements.Last().Replace, settings.replacements.Last().With));
        Assert.Equal(new[] { "lol", "laughing out loud" }, row.Skip(1));
    }

    [Fact]
    public void EmptiedMideMexQualityBoxKeepsTheStoredQuality()
    {
        var settings = new TtsSettings();
        settings.textToSpeech.MideMexMinimumQuality = 3;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            ShowStarted(form);
            Field<TextBox>(form, "mideMexQualityTextBox").Text = "";
            form.Close();
        });
        Assert.Equal(3, settings.textToSpeech.MideMexMinimumQuality);
    }

    [Fact]
    public void TestMessageSentFromTheWindowIsSpokenAndItsAudioSavedAsWave()
    {
        var folder = Path.Combine(Path.GetTempPath(), "speakerbot-saved-" + Guid.NewGuid().ToString("N"));
        var settings = new TtsSettings { Enabled = true, SayEverything = true, SaveAudio = true, AudioFolder = folder };
        settings.textToSpeech.Engines.Add(VoiceType.Windows);
        settings.Permissions |= UserRoles.Viewer;
        DialogTests.OnWindowThread(() =>
        {
            var form = Resolve(settings);
            var speakers = Program.Services.GetRequiredService<SpeakerPersistence>();
            var speaker = speakers.AddSpeaker("Bot voice");
            speakers.AddVoice(speaker, new VoicePreset { Name = SpeechServiceTests.Voice, Volume = 1, Rate = 1, Pitch = 1 });
            settings.DefaultVoice = speaker.Id;
            ShowStarted(form);
            Field<TextBox>(form, "testMessagesTextBox").Text = "Hello from the test box.";
            Field<ComboBox>(form, "modeComboBox").SelectedIndex = 0;
            Field<Button>(form, "sendTestButton").PerformClick();
            DialogTests.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.wav").Any());
            form.Close();
        });
        using var wave = new NAudio.Wave.WaveFileReader(Directory.GetFiles(folder, "*.wav").Single());
        Assert.InRange(wave.TotalTime.TotalSeconds, 0.5, 15);
    }
}

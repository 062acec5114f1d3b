using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

// The dialogs that the main window opens, resolved and driven as the program does.
[Collection("Speech output")]
public class DialogTests
{
    // Runs a window's work on a thread of its own, as the program's window thread.
    internal static void OnWindowThread(Action action)
    {
        Exception error = null;
        var thread = new Thread(() =>
        {
            try { action(); }
            catch (Exception ex) { error = ex; }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(thread.Join(60000));
        if (error != null) throw new Exception(error.Message, error);
    }

    internal static T Find<T>(Control parent, string name = null) where T : Control =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find<T>(c, name) }))
            .FirstOrDefault(c => c != null && (name == null || c.Name == name));

    internal static void WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 600 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
    }

    [Fact]
    public void SettingsEditorReturnsTheEngineCredentialsOnceEveryFieldIsFilled()
    {
        JObject result = null;
        bool enabledEmpty = true, enabledHalf = true, enabledFull = false;
        OnWindowThread(() =>
        {
            var editor = new JsonEditorForm();
            editor.Shown += (s, e) =>
            {
                var apply = Find<Button>(editor, "Apply");
                var boxes = Find<TableLayoutPanel>(editor).Controls.OfType<TextBox>().ToList();
                enabledEmpty = apply.Enabled;
                boxes[0].Text = "key-1";
                enabledHalf = apply.Enabled;
                boxes[1].Text = "westeurope";
                enabledFull = apply.Enabled;
                apply.PerformClick();
            };
            result = editor.ShowEditor(null, "azure", new JObject());
        });

        Assert.False(enabledEmpty);
        Assert.False(enabledHalf);
        Assert.True(enabledFull);
        Assert.Equal(new JObject { ["subscriptionKey"] = "key-1", ["serviceRegion"] = "westeurope" }, result);
    }

    [Fact]
    public void ViewerVoiceDialogSavesTheChosenVoiceAsTheViewersSpeaker()
    {
        var speech = SpeechServiceTests.Start();
        var presets = new SpeakerPersistence();
        var viewer = new Viewer { Id = "7", Name = "ann", Display = "Ann" };
        var saved = false;
        OnWindowThread(() =>
        {
            var dialog = new DeviceSelectionForm(speech, new TtsSettings(), presets);
            dialog.Shown += (s, e) =>
            {
                var voices = Find<ComboBox>(dialog, "_voiceComboBox");
                voices.SelectedIndex = voices.Items.Cast<object>().ToList().FindIndex(v => v is VoiceInfo i && i.Name == SpeechServiceTests.Voice);
                Find<TextBox>(dialog, "_rateTextBox").Text = "2";
                Find<Button>(dialog, "_okButton").PerformClick();
            };
            saved = dialog.ShowDialogFor(null, viewer);
        });
        speech.Shutdown();

        Assert.True(saved);
        var speaker = presets.FindSpeakerByName("User ann");
        Assert.Equal(speaker.Id, viewer.Voice);
        Assert.Equal(new VoicePreset { Name = SpeechServiceTests.Voice, Rate = 2, Volume = 1, Pitch = 1 }, Assert.Single(speaker.Voices));
    }

    [Fact]
    public void TestSpeechWindowSpeaksItsTextAndKeepsItInItsHistory()
    {
        var speech = SpeechServiceTests.Start();
        var services = new ServiceCollection();
        services.AddSingleton(speech).AddSingleton(new TtsSettings()).AddSingleton(new SpeakerPersistence());
        services.AddLazyTransient<ProfileEditorForm>();
        services.AddSingleton<ServiceLocator>();
        var provider = services.BuildServiceProvider();
        OnWindowThread(() =>
        {
            var window = provider.GetRequiredService<ServiceLocator>().GetDeviceForm();
            window.ShowAsChild(null);
            var voices = Find<ComboBox>(window, "comboBox1");
            voices.SelectedIndex = voices.Items.Cast<object>().ToList().FindIndex(v => v is VoiceInfo i && i.Name == SpeechServiceTests.Voice);
            Find<TextBox>(window, "textBox2").Text = "Testing the voice.";
            Find<Button>(window, "button1").PerformClick();
            var history = Find<ListBox>(window, "listBox1");
            WaitFor(() => history.Items.Count > 0);

            var clip = Assert.IsType<VoiceClip>(Assert.Single(history.Items));
            Assert.Equal(("Testing the voice.", SpeechServiceTests.Voice), (clip.Text, clip.VoiceName));
            Assert.Equal("Idle", Find<Label>(window, "label1").Text);
            window.Close();
        });
        speech.Shutdown();
    }
}

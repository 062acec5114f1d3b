using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using NAudio.Wave;
using Serilog;
using Speaker.Enums;

/// <summary>
/// Members of the main window that its pieces call and that no file holds (missing from the first commit): the
/// decompiled helper wrappers that no helper file has, the closures of the speech-event handlers in MainForm.SpeechEventsAndViewerMenus.cs,
/// written from their callers and from the same handlers of the window's other versions, and the Watson log-in,
/// written in the pattern of the other engines' log-in buttons.
/// </summary>
public partial class MainForm
{
    private bool NeedsInvoke()
    {
        return InvokeRequired;
    }

    internal static IAsyncResult BeginInvokeDelegate(Control control, Delegate method, params object[] args)
    {
        return control.BeginInvoke(method, args);
    }

    private void GetWindowHandle()
    {
        _ = Handle;
    }

    internal static TreeNode CreateTreeNode(string text)
    {
        return new TreeNode(text);
    }

    internal static int AddTreeNode(TreeNodeCollection nodes, TreeNode node)
    {
        return nodes.Add(node);
    }

    internal static ToolStripItemCollection GetToolStripItems(ToolStrip toolStrip)
    {
        return toolStrip.Items;
    }

    internal static int AddToolStripItem(ToolStripItemCollection items, ToolStripItem item)
    {
        return items.Add(item);
    }

    internal static ListBox.ObjectCollection GetListBoxItems(ListBox listBox)
    {
        return listBox.Items;
    }

    internal static int GetSelectedIndex(ListControl listControl)
    {
        return listControl.SelectedIndex;
    }

    internal static string GetNewLine()
    {
        return Environment.NewLine;
    }

    internal static string[] SplitText(string text, string[] separators, StringSplitOptions options)
    {
        return text.Split(separators, options);
    }

    internal static ListViewItem AddListViewItem(ListView.ListViewItemCollection items, ListViewItem item)
    {
        return items.Add(item);
    }

    internal static void ClearSelectedListViewItems(ListView.SelectedListViewItemCollection items)
    {
        items.Clear();
    }

    internal static bool IsControlEnabled(Control control)
    {
        return control.Enabled;
    }

    internal static void BindMouseDown(Control control, MouseEventHandler handler)
    {
        control.MouseDown += handler;
    }

    internal static MouseButtons GetMouseButton(MouseEventArgs e)
    {
        return e.Button;
    }

    internal static WaveFormat GetAudioWaveFormat(AudioSession session)
    {
        return ((VoiceClip)session).Format;
    }

    internal static byte[] GetAudioBytes(AudioSession session)
    {
        return ((VoiceClip)session).Audio;
    }

    internal static void SetAudioBytes(AudioSession session, byte[] audio)
    {
        ((VoiceClip)session).Audio = audio;
    }

    internal static void SetAudioWaveFormat(AudioSession session, WaveFormat format)
    {
        ((VoiceClip)session).Format = format;
    }

    /// <summary>The test-speech window opened from the speakers tab (MainForm.VoiceSettingsWindow.cs), while it is open.</summary>
    private ProfileEditorForm deviceForm;

    internal static void BindFormClosed(Form form, EventHandler handler)
    {
        form.Closed += handler;
    }

    internal static void UnbindFormClosed(Form form, EventHandler handler)
    {
        form.Closed -= handler;
    }

    /// <summary>Starts AsyncWorkflow (MainForm.Nested.cs): the cloud session, then the update check at start. OnLoad
    /// runs it on the thread pool; it starts on the window's thread, as the updater window it creates must.</summary>
    private Task RunSpeakLoopAsync()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Func<Task>(RunSpeakLoopAsync));
            return Task.CompletedTask;
        }
        var workflow = new AsyncWorkflow { Builder = AsyncTaskMethodBuilder.Create(), Owner = this, State = -1 };
        workflow.Builder.Start(ref workflow);
        return workflow.Builder.Task;
    }

    /// <summary>Starts ShowDialogStateMachine (MainForm.DesignerHelpers.cs): the update check asked for from the menu.</summary>
    private void OnCheckForUpdatesClick(object sender, EventArgs e)
    {
        var machine = new ShowDialogStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, State = -1 };
        machine.Builder.Start(ref machine);
    }

    private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
    {
        BeginInvoke(new Action(ReloadVoices));
    }

    /// <summary>Closes the window without asking and starts the program again with these arguments (the updater's
    /// restart); as WinApp/Controls/Controls/ServerEventLog.cs has it.</summary>
    internal void Shutdown(string arguments)
    {
        hasPendingChanges = true;
        Invoke(new Action(Close));
        System.Diagnostics.Process.Start(Application.ExecutablePath, arguments);
    }

    /// <summary>The speech controls of the general tab (J5): SpeechService's pause, resume, skip (the message being
    /// spoken) and clear (what waits), which no piece of the window gives a control.</summary>
    private void OnPauseSpeechClick(object sender, EventArgs e) => EventSource.Pause();

    private void OnResumeSpeechClick(object sender, EventArgs e) => EventSource.Resume();

    private void OnSkipSpeechClick(object sender, EventArgs e) => EventSource.StopSpeaking();

    private void OnClearQueueClick(object sender, EventArgs e) => EventSource.ClearQueue();

    private Task RunResetAsync()
    {
        return source.ConnectAsync(true);
    }

    private async void OnStartClickedAsync(object sender, EventArgs e)
    {
        await source.StartAsync();
    }

    private async void OnStreamElementsConnectClickAsync(object sender, EventArgs e)
    {
        if (streamElementsClient.IsConnected)
        {
            return;
        }
        await streamElementsClient.ConnectAsync();
        settings.Save();
    }

    private async void OnStreamlabsConnectClickAsync(object sender, EventArgs e)
    {
        if (!tokenStore.TryGetToken(KnownGuids.ThirdId, out var token) || string.IsNullOrEmpty(token.AccessToken))
        {
            Log("Streamlabs", "No Streamlabs token.", null);
            return;
        }
        startButton.Enabled = false;
        streamlabsTokenTextBox.ReadOnly = true;
        if (streamlabsClient.IsConnected)
        {
            streamlabsClient.Disconnect(true);
        }
        await streamlabsClient.ConnectAsync();
    }

    private void OnStreamlabsTokenChanged(object sender, EventArgs e)
    {
        tokenStore.SaveToken(KnownGuids.ThirdId, streamlabsTokenTextBox.Text, null, 0);
    }

    private async void OnCloudLoginClickAsync(object sender, EventArgs e)
    {
        cloudLoginButton.Enabled = false;
        if (streamerBotClient.IsAuthenticated)
        {
            streamerBotClient.Disconnect();
        }
        else
        {
            await streamerBotClient.ReceiveAsync(true);
        }
        cloudLoginButton.Enabled = true;
    }

    /// <summary>The cloud connection changed: logged, and its button usable again.</summary>
    private sealed class StatusDisplayClosure
    {
        public MainForm Host;

        public ConnectionStateEventArgs Item;

        internal void ShowCloudConnectionState()
        {
            Host.Log("Cloud", Item.Reason, null);
            Host.EnableCloudLoginButton();
        }
    }

    private async void AddWatsonButton_Click(object sender, EventArgs e)
    {
        if (voiceTypes.Contains(VoiceType.IBM_Watson))
        {
            return;
        }
        if (string.IsNullOrEmpty(watsonServiceFileTextBox.Text))
        {
            MessageBox.Show("Please select the Watson credentials file.", "IBM Watson Login", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        settings.textToSpeech.WatsonServiceFile = watsonServiceFileTextBox.Text;
        try
        {
            if (await EventSource.ConnectWatsonAsync(true))
            {
                settings.textToSpeech.Engines.Add(VoiceType.IBM_Watson);
                addWatsonButton.Enabled = false;
                voiceTypes.Add(VoiceType.IBM_Watson);
                deleteButton2.Enabled = true;
            }
        }
        catch (VoiceFailureException ex)
        {
            MessageBox.Show(ex.Message, "IBM Watson Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            Log("watson", ex.Message, null);
            Serilog.Log.Error("{Error}", ex);
        }
        settings.Save();
    }

    /// <summary>The text box watched by the debounce of TextChangeWatcher.WaitForTextChange.</summary>
    private sealed partial class TextChangeWatcher
    {
        public TextBox InputBox;
    }

    /// <summary>LoadVoices on the window's thread; each loaded engine is listed and its log-in button disabled.</summary>
    private sealed class VoiceTypeSelectionHandler
    {
        public MainForm Host;

        public object Sender;

        public EventArgs Args;

        internal void Handle()
        {
            Host.LoadVoices(Sender, Args);
        }

        internal void SetVoiceSelection(VoiceType type)
        {
            if (!Host.voiceTypes.Contains(type))
            {
                Host.voiceTypes.Add(type);
            }

            if (Host.voiceButtons.TryGetValue(type, out Button button))
            {
                button.Enabled = false;
            }

            Host.deleteButton2.Enabled = true;
        }
    }

    /// <summary>A queued message joins the queue list.</summary>
    private sealed class NodeBuilder
    {
        public MainForm Form;

        public AudioSession Item;

        internal void BuildNodes()
        {
            Form.channels.Add(Item);
        }
    }

    /// <summary>A message being spoken joins the list of spoken messages (its report, for speaking it again).</summary>
    private sealed class CollectionAddHandler
    {
        public MainForm Form;

        public AudioSession Item;

        internal void AddItem()
        {
            if (((VoiceClip)Item).Context is ReportBase report)
            {
                Form.presets.Add(report);
            }
        }
    }

    /// <summary>A rendered message leaves the queue list; it is logged, its usage recorded and its audio saved.</summary>
    private sealed class ListItemRemovalLogger
    {
        public MainForm Form;

        public AudioSession Item;

        internal void LogRemoval()
        {
            Form.sessionListBox.ClearSelected();
            Form.channels.Remove(Item);
            var report = ((VoiceClip)Item).Context as ReportBase;
            Form.Log("Speak", report?.ToString() ?? ((VoiceClip)Item).Text, report);
            Form.usageTracker.RecordUsage((report as MeasurementReport)?.Unit?.Id ?? string.Empty, Item);
            Form.SaveAudioFile(Item);
        }
    }
}

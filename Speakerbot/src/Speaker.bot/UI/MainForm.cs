/*
 * Drives a settings form that rewrites note text with user regex rules, edits a word list and
 * reflects connection state. ApplyReplacements runs each enabled rule in order over NotesBox and
 * writes the result to hostTextBox. Word-list edits change PatternList and settings.badWords
 * together and save at once. BindConnectionEvents must run before connectionService events reach
 * the form. Each connection handler re-posts itself to the UI thread before setting the log entry
 * and button states.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private void ApplyReplacements()
    {
        var text = NotesBox.Text;
        // Empty notes clear the output and skip all rules.
        if (string.IsNullOrEmpty(text))
        {
            hostTextBox.Text = string.Empty;
            return;
        }

        // Each rule works on the previous rule's output, so order matters: rules "a"→"b" then
        // "b"→"c" turn "a" into "c".
        foreach (var spell in settings.replacements)
        {
            if (!spell.Enabled) continue;

            try
            {
                text = Regex.Replace(text, spell.Replace, spell.With);
            }
            catch (ArgumentException regexException)
            {
                // A bad pattern is logged and skipped, and the text keeps the results of the
                // earlier rules.
                Log.Error(string.Concat("Replacement ", spell.Replace, " isn't valid regex: ", regexException.Message));
            }
        }

        hostTextBox.Text = text;
    }

    private void HandleApplyClick(object sender, EventArgs e)
    {
        ApplyReplacements();
    }

    private void HandleEntryTextChanged(object sender, EventArgs e)
    {
        // Enables the control only while SearchBox holds text; HandleAddEntryClick disables it
        // again after adding.
        _jNeQYu3BlG4JUH6gQyUderw6Vy.Enabled = !string.IsNullOrEmpty(SearchBox.Text);
    }

    private void HandleAddEntryClick(object sender, EventArgs e)
    {
        var text = SearchBox.Text;
        // An entry that is already listed is added again.
        if (string.IsNullOrEmpty(text)) return;

        // PatternList and settings.badWords are changed together and saved on every edit, so the
        // list shown and the stored list stay in step.
        PatternList.Items.Add(text);
        settings.badWords.Add(text);
        settings.SaveSettings();
        SearchBox.Text = string.Empty;
        _jNeQYu3BlG4JUH6gQyUderw6Vy.Enabled = false;
    }

    private void HandleRemoveEntryClick(object sender, EventArgs e)
    {
        string value;
        // With nothing selected, SelectedIndex is -1 and the click does nothing.
        if (PatternList.SelectedIndex < 0)
        {
            return;
        }

        value = PatternList.SelectedItem as string;
        // ListBox.Items.Remove drops the first item equal to the value, so with repeated entries
        // only one copy goes.
        PatternList.Items.Remove(value);
        settings.badWords.Remove(value);
        settings.SaveSettings();
        PatternList.SelectedItem = null;
    }

    private void HandleFilterModeChanged(object sender, EventArgs e)
    {
        // The combo index is cast directly to the enum, so the combo's item order must match the
        // ProfanityFilterMode values.
        settings.BadWordFilter = (ProfanityFilterMode) ((ComboBox) sender).SelectedIndex;
        settings.SaveSettings();
    }

    private void HandleEntrySelectionChanged(object sender, EventArgs e)
    {
        // ClearButton can only be pressed while an entry is selected.
        ClearButton.Enabled = ((ListBox) sender).SelectedItem != null;
    }

    public void BindConnectionEvents()
    {
        connectionService.SessionStarted += new EventHandler<StatusEventArgs>(HandleConnectionStatusChanged);
        connectionService.Ready += HandleConnectionFailed;
        connectionService.Heartbeat += HandleConnectionLost;
        // The checkbox is set before CheckedChanged is attached below, so loading the stored value
        // does not write back through HandleAutoConnectChanged.
        _e5yK545ItabgWkmhNYs7PyROl0C.Checked = settings.streamElements.AutoConnect;
        connectionService.Reconnecting += HandleSessionEnded;
        connectionService.Stopped += HandleConnected;
        connectionService.MessageReceived += new EventHandler<Tuple<string, string>>(HandleMessageReceived);
        connectionService.Closed += HandleClosed;
        _e5yK545ItabgWkmhNYs7PyROl0C.CheckedChanged += HandleAutoConnectChanged;
        // Set before its CheckedChanged handler is attached, for the same reason as the
        // auto-connect box.
        autoReconnectCheckBox2.Checked = settings.streamElements.AutoReconnect;
        autoReconnectCheckBox2.CheckedChanged += HandleAutoReconnectChanged;
        printPreviewButton.Click += HandleConnectRequestAsync;
        disconnectButton.Click += HandleShutdownRequested;
    }

    public void UnbindConnectionEvents()
    {
        connectionService.SessionStarted -= new EventHandler<StatusEventArgs>(HandleConnectionStatusChanged);
        connectionService.Ready -= HandleConnectionFailed;
        connectionService.Heartbeat -= HandleConnectionLost;
        connectionService.Reconnecting -= HandleSessionEnded;
        connectionService.Stopped -= HandleConnected;
        connectionService.Closed -= HandleClosed;
    }

    private void HandleConnectionFailed(object sender, EventArgs e)
    {
        // Service events may arrive on another thread; BeginInvoke queues this same call on the UI
        // thread without waiting, and the return stops this call from touching controls.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleConnectionFailed(sender, e)));
            return;
        }

        AddEntry("Connection", "Connection failed", null);
        MessageBox.Show("Something got fucked up, try to look into logs", string.Empty, MessageBoxButtons.OK,
            MessageBoxIcon.Hand);
        printPreviewButton.Text = "Connect";
        printPreviewButton.Enabled = true;
        disconnectButton.Enabled = true;
    }

    private void HandleConnectionLost(object sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleConnectionLost(sender, e)));
            return;
        }

        AddEntry("Session", "Connection lost", null);
        printPreviewButton.Text = "Connect";
        printPreviewButton.Enabled = true;
        disconnectButton.Enabled = false;
    }

    private void HandleConnectionStatusChanged(object sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleConnectionStatusChanged(sender, e)));
            return;
        }

        AddEntry("Session", "Session started", null);
        printPreviewButton.Text = "Connected";
        printPreviewButton.Enabled = true;
        disconnectButton.Enabled = true;
    }

    private void HandleSessionEnded(object sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleSessionEnded(sender, e)));
            return;
        }

        AddEntry("Session", "Reconnecting", null);
        printPreviewButton.Text = "Reconnecting...";
        // Both buttons stay disabled while reconnecting; a later SessionStarted, Stopped or Closed
        // event enables them again.
        printPreviewButton.Enabled = false;
        disconnectButton.Enabled = false;
    }

    private void HandleConnected(object sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleConnected(sender, e)));
            return;
        }

        Log.Information("Connection stopped");
        AddEntry("Connection", "Connection stopped", null);
        printPreviewButton.Text = "Connect";
        printPreviewButton.Enabled = true;
        disconnectButton.Enabled = true;
    }

    private void HandleClosed(object sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => HandleClosed(sender, e)));
            return;
        }

        AddEntry("Socket", "Connection closed", null);
        printPreviewButton.Text = "Connect";
        printPreviewButton.Enabled = true;
        disconnectButton.Enabled = true;
    }

    private void HandleAutoConnectChanged(object sender, EventArgs e)
    {
        // Only changes settings in memory; SaveSettings runs in HandleShutdownRequested.
        settings.streamElements.AutoConnect = ((CheckBox) sender).Checked;
    }

    private void HandleAutoReconnectChanged(object sender, EventArgs e)
    {
        settings.streamElements.AutoReconnect = ((CheckBox) sender).Checked;
        if (!settings.streamElements.AutoReconnect)
        {
            // Turning auto-reconnect off also stops the service's heartbeat at once.
            connectionService.StopHeartbeat();
        }
    }

    private void HandleShutdownRequested(object sender, EventArgs e)
    {
        // Shutdown runs before the save, which also stores any checkbox changes made since the
        // last save.
        connectionService.Shutdown();
        settings.SaveSettings();
    }
}

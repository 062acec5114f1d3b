/*
 * Partial class of the main window that holds handlers copying check box and combo box state into
 * the shared settings object, plus methods that switch buttons between enabled and disabled states
 * with fixed captions. Several of the button methods log and release a timer before changing
 * captions. Two null-aware checks compare a device or profile id with the value stored in
 * settings. RefreshUi reads the viewer list and shows it while holding a lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Serilog;
using Serilog.Events;
using Timer = System.Windows.Forms.Timer;

public partial class MainForm : Form
{
    /// <summary>
    /// Set back to null after disposal, so a null value means no timer is left to stop.
    /// </summary>
    private Timer refreshTimer;
    private bool refreshActive;

    private readonly BotSettings2 settings;
    private readonly ViewerCache voiceCatalog;
    private readonly SpeechService appEvents;

    private static readonly Color defaultBackColor = Color.FromArgb(232, 232, 232);
    /// <summary>
    /// Seeded from the millisecond part of the current UTC time, so the seed lies between 0 and
    /// 999.
    /// </summary>
    private static Random random = CreateRandom(DateTime.UtcNow.Millisecond);

    private CheckBox speakCheckBox;
    private CheckBox enabledCheckBox;
    private CheckBox stickyVoiceCheckBox;
    private Button disconnectButton;
    private Button refreshButton;
    private Button closeButton2;
    private Button statusButton;
    private ComboBox logLevelComboBox;

	/// <summary>
	/// Each handler writes the new checked state straight into settings, so settings follow the
	/// boxes on every click.
	/// </summary>
	void SpeakCheckBox_CheckedChanged(object sender, EventArgs e) => settings.Events.Speak = speakCheckBox.Checked;

	void EnabledCheckBox_CheckedChanged(object sender, EventArgs e) => settings.Enabled = enabledCheckBox.Checked;
	void StickyVoiceCheckBox_CheckedChanged(object sender, EventArgs e) => settings.StickyRandomVoice = stickyVoiceCheckBox.Checked;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void EnableStatusButton()
    {
        statusButton.Text = "Recheck devices";
        statusButton.Enabled = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void EnableTesting()
    {
        LogMessage("MainForm", "Testing enabled", null);
        StopRefreshTimer();

        closeButton2.Text = "Stop test";
        closeButton2.Enabled = true;
        refreshActive = false;
        // After disposal the field is nulled, so a second call skips this block instead of
        // disposing twice.
        if(refreshTimer != null)
        {
            refreshTimer.Stop();
            refreshTimer.Dispose();
            refreshTimer = null;
        }
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	void DisableTesting()
	{
		refreshActive = false;
		closeButton2.Text = "Not working";
		closeButton2.Enabled = false;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	void DisableAllowMultiple()
    {
        LogMessage("MainForm", "Allow multiple disabled", null);
        ReleaseRefreshTimer();

        refreshButton.Text = "Allow multiple";
        refreshButton.Enabled = true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void BlockAllowMultiple()
    {
        refreshButton.Text = "This feature, crashes";
        refreshButton.Enabled = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void EnableAll()
    {
        LogMessage("MainForm", "All enabled", null);
        ReleasePollTimer();
        disconnectButton.Text = "Recheck devices";
        disconnectButton.Enabled = true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void BlockDisconnect()
    {
        disconnectButton.Text = "I have not a well code";
        disconnectButton.Enabled = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void LogLevelComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        // SelectedItem is cast directly, so every item in the combo box must be a LogEventLevel; a
        // null selection would throw while unboxing.
        var level = (LogEventLevel)logLevelComboBox.SelectedItem;
        Log.Information("logLevel", level);
        SetLogLevel(Program.ConsoleLevelSwitch, level);
        // Keeps the file sink at Debug or above: choosing Verbose gives the console Verbose and
        // the file Debug, while choosing Information gives both Information.
        SetLogLevel(Program.FileLevelSwitch, level == LogEventLevel.Verbose ? LogEventLevel.Debug : level);
        settings.LogLevel = level;
    }

    /// <summary>
    /// Two missing ids count as a match: both null gives true, exactly one null gives false,
    /// otherwise the values are compared.
    /// </summary>
    bool IsSelectedDevice(AudioDevice b)
    {
        var x = b.Id;
        var y = settings.TextToSpeech.DeviceGuid;
        if(x == null && y == null)
			return true;
        
        if(x == null || y == null)
			return false;

        return x.Value == y.Value;
    }

    private void RefreshUi()
    {
        // Holding userLock across both the fetch and the display keeps other code that locks
        // userLock from running between them.
        lock (userLock)
        {
            List<Viewer> viewers = voiceCatalog.GetAllViewers();
            ShowViewers(viewers);
        }
    }

    private void UpdateStatusBar() => appEvents.PlayQueueAsync();

    /// <summary>
    /// Applies the same null rules as IsSelectedDevice, with the settings value as the left
    /// operand.
    /// </summary>
    bool IsIgnoredProfile(ItemViewModel b)
    {
        var x = settings.IgnoredVoicesProfile;
        var y = b.Id;
        if(x == null && y == null)
			return true;
        
        if(x == null || y == null)
			return false;

        return x.Value == y.Value;
    }
}

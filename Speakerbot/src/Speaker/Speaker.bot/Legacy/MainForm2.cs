/*
 * Event handlers for a WinForms form that save settings after a connection test, assign a new
 * instance identifier, toggle a connection and start discovery. Each handler checks a
 * precondition, updates control states, then calls or awaits another component, with the shared
 * settings object persisted through Save.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm2 : Form
{
	private async void SaveSettings_Click(object A_0, EventArgs A_1)
	{
		// An empty API key shows an error box and returns before anything is added or saved.
		if (string.IsNullOrEmpty(apiKeyTextBox.Text))
		{
			MessageBox.Show("", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		try
		{
			// VoiceType.None is added before the test, so it remains even if the test returns
			// false or throws.
			voiceTypes.Add(VoiceType.None);
			if (await catalog2.TestConnectionAsync())
			{
				settings.Tts.EnabledVoices.Add(VoiceType.None);
				enableVoiceButton.Enabled = false;
				PlayButton.Enabled = true;
			}
		}
		catch (OperationException ex)
		{
			MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry("", ex.Message, null);
			Log.Error("", ex);
		}
		// Save runs after success, a false test result or a caught OperationException; any other
		// exception skips it.
		settings.Save();
	}

	private async void NewInstanceId_Click(object A_0, EventArgs A_1)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("" + Program.AppName + "");
		stringBuilder.AppendLine("");
		stringBuilder.AppendLine("");
		if (new MessageDialog().ShowMessage(this, "" + Program.AppName + "", stringBuilder.ToString(), MessageBoxIcon.Question) == DialogResult.OK)
		{
			// The new Guid is only created, saved and sent after the user answers OK.
			settings.InstanceId = Guid.NewGuid();
			instanceIdLabel.Text = settings.InstanceId.ToString();
			Text = string.Format("", Program.AppName, settings.InstanceName, Program.AppVersion);
			settings.Save();
			streamerBotClient.SendMessage(settings.InstanceId.ToString());
		}
	}

	private async void ToggleConnection()
	{
		// Both buttons are disabled whichever branch runs, and this method never re-enables them.
		connectButton2.Enabled = false;
		disconnectButton.Enabled = false;
		if (connection.IsConnected)
		{
			Log.Information("");
			connection.Disconnect(true);
		}
		else
		{
			connectButton2.Text = "";
			Log.Information("");
			await connection.ConnectAsync(false).ConfigureAwait(continueOnCapturedContext: false);
		}
	}

	private async void StartButton_Click(object A_0, EventArgs A_1)
	{
		// Starting needs a ServiceId channel entry with non-empty text; otherwise only a log entry
		// is added and no control changes.
		if (!channelInfos.TryGetValue(WellKnownIds.ServiceId, out ChannelInfo2 channelInfo) || string.IsNullOrEmpty(channelInfo.GetText()))
		{
			AddLogEntry("", "", null);
			return;
		}
		startButton.Enabled = false;
		searchTextBox.ReadOnly = true;
		// A running discovery is stopped before StartAsync is called.
		if (discovery.IsRunning)
		{
			discovery.Stop(true);
		}
		startButton.Text = "";
		await discovery.StartAsync();
	}
}

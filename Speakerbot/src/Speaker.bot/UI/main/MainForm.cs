/*
 * Keeps a bad-word list and filter mode in sync with saved settings, and wires the client's
 * connection events to the reconnect and retry buttons. Adding or removing a word updates the list
 * box and settings.BadWords together and saves at once. SubscribeClientEvents attaches the client
 * handlers and loads both auto-connect checkboxes from settings before hooking their change
 * events, so that first assignment does not write back. Each client handler re-posts itself to the
 * UI thread before touching controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
	private void AddWordButtonClick(object sender, EventArgs e)
	{
		string word = _4MqjuR5nokNCULcLUnKIsm1DBIM.Text;
		// Empty or whitespace-only input is ignored, so nothing reaches the list or the settings.
		if (string.IsNullOrWhiteSpace(word))
			return;

		// No duplicate check is made, so adding the same word twice stores it twice in both the
		// list box and settings.BadWords.
		wordListBox.Items.Add(word);
		settings.BadWords.Add(word);
		settings.Save();
		_4MqjuR5nokNCULcLUnKIsm1DBIM.Text = string.Empty;
		addButton4.Enabled = false;
	}

	private void RemoveWordButtonClick(object sender, EventArgs e)
	{
		// SelectedIndex is -1 when nothing is selected.
		if (wordListBox.SelectedIndex < 0)
			return;

		string word = wordListBox.SelectedItem as string;
		// ListBox item removal drops only the first matching entry, so a duplicated word needs one
		// removal per copy.
		wordListBox.Items.Remove(word);
		settings.BadWords.Remove(word);
		settings.Save();
		wordListBox.SelectedItem = null;
	}

	private void FilterModeChanged(object sender, EventArgs e)
	{
		// The combo index is cast straight to SpamFilterMode, so the item order must match the
		// enum's numeric values: index 2 becomes the enum value 2.
		settings.BadWordFilter = (SpamFilterMode)((ComboBox)sender).SelectedIndex;
		settings.Save();
	}

	private void WordSelectionChanged(object sender, EventArgs e)
	{
		removeButton.Enabled = ((ListBox)sender).SelectedItem != null;
	}

	public void SubscribeClientEvents()
	{
		client.TipReceived += HandleConnectError;
		client.Reconnecting += HandleConnectionLost;
		client.Connected += HandleStatusChanged;
		client.Connecting += HandleReconnecting;
		client.Started += HandleReconnectFailed;
		client.Closed += HandleClosed;
		client.LogMessage += HandleClientLog;
		// Checked is set before CheckedChanged is hooked, so loading the saved value does not run
		// AutoConnectCheckChanged.
		autoConnectCheckBox2.Checked = settings.StreamElements.AutoConnect;
		autoConnectCheckBox2.CheckedChanged += AutoConnectCheckChanged;
		autoReconnectCheckBox.Checked = settings.StreamElements.AutoReconnect;
		autoReconnectCheckBox.CheckedChanged += AutoReconnectCheckChanged;
		reconnectButton.Click += ReconnectClick;
		retryButton.Click += ConnectClick;
	}

	public void UnsubscribeClientEvents()
	{
		client.TipReceived -= HandleConnectError;
		client.Reconnecting -= HandleConnectionLost;
		client.Connected -= HandleStatusChanged;
		client.Connecting -= HandleReconnecting;
		client.Started -= HandleReconnectFailed;
		client.Closed -= HandleClosed;
	}

	private void HandleConnectionLost(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			// BeginInvoke queues the same call with the same arguments on the form's thread and
			// returns at once, so the event source is not blocked.
			BeginInvoke(new Action(() => HandleConnectionLost(sender, e)));
			return;
		}

		LogMessage("", "", null);
		MessageBox.Show("", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		reconnectButton.Text = "";
		reconnectButton.Enabled = true;
		retryButton.Enabled = true;
	}

	private void HandleStatusChanged(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleStatusChanged(sender, e)));
			return;
		}

		LogMessage("", "", null);
		reconnectButton.Text = "";
		reconnectButton.Enabled = true;
		retryButton.Enabled = false;
	}

	private void HandleConnectError(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleConnectError(sender, e)));
			return;
		}

		LogMessage("", "", null);
		reconnectButton.Text = "";
		reconnectButton.Enabled = true;
		retryButton.Enabled = true;
	}

	private void HandleReconnecting(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleReconnecting(sender, e)));
			return;
		}

		LogMessage("", "", null);
		reconnectButton.Text = "";
		reconnectButton.Enabled = false;
		retryButton.Enabled = false;
	}

	private void HandleReconnectFailed(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleReconnectFailed(sender, e)));
			return;
		}

		// Also writes a Serilog warning in addition to the form log.
		Log.Warning("");
		LogMessage("", "", null);
		reconnectButton.Text = "";
		reconnectButton.Enabled = true;
		retryButton.Enabled = true;
	}

	private void HandleClosed(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleClosed(sender, e)));
			return;
		}

		LogMessage("", "", null);
		reconnectButton.Text = "";
		reconnectButton.Enabled = true;
		retryButton.Enabled = true;
	}

	private void AutoConnectCheckChanged(object sender, EventArgs e)
	{
		// Not saved here; the value is written by the next settings.Save call, such as the one in
		// ConnectClick.
		settings.StreamElements.AutoConnect = ((CheckBox)sender).Checked;
	}

	private void AutoReconnectCheckChanged(object sender, EventArgs e)
	{
		settings.StreamElements.AutoReconnect = ((CheckBox)sender).Checked;
		// Turning auto-reconnect off also stops any pending reconnect timer on the client.
		if (!settings.StreamElements.AutoReconnect)
			client.StopReconnectTimer();
	}

	private void ConnectClick(object sender, EventArgs e)
	{
		// Already connected means no connect attempt and no save.
		if (client.IsConnected)
			return;

		client.Connect();
		// Saving after Connect also persists any auto-connect checkbox changes made since the last
		// save.
		settings.Save();
	}

	public void SubscribeNetworkEvents()
	{
		_EBfHsdI1dXOrld3EpxW1hAnb4Ki.ConnectionStateChanged += StartDeferredLoad;
		_EBfHsdI1dXOrld3EpxW1hAnb4Ki.LogRaised += HandleNetworkError;
		logoPictureBox2.Image = AppResources.Logo;
		logoPictureBox2.BringToFront();
		titleLabel.Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold);
		_Sk24CioBAnphOWggMW2XhEUPHyCA.Click += OnFormShownAsync;
		closeButton.Click += ReconnectIfNeeded;
	}

	private void HandleNetworkError(object sender, ErrorEventArgs e)
	{
		Log.Error(e.Message);
		MessageBox.Show(e.Message, e.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		// MessageBox.Show blocks until it is dismissed, and only then is RefreshConnectionState
		// queued on the form's thread.
		BeginInvoke(new Action(RefreshConnectionState));
	}

	public void UnsubscribeNetworkEvents()
	{
		_EBfHsdI1dXOrld3EpxW1hAnb4Ki.ConnectionStateChanged -= StartDeferredLoad;
		_EBfHsdI1dXOrld3EpxW1hAnb4Ki.LogRaised -= HandleNetworkError;
	}
}

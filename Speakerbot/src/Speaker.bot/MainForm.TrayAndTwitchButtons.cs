using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void OnChatClosed(object sender, PageLoader.SpeakerStatus status)
	{
		SecondTimerSetup setup = new SecondTimerSetup();
		setup.Source = status;
		setup.Form = this;
		BeginInvoke(new Action(setup.ShowChatClosed));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnChatCountdownTick(object sender, EventArgs e)
	{
		if (!chatCountdownRunning)
			return;
		chatCountdownSeconds--;
		chatReconnectButton.Text = string.Format(Module.t<string>(2123783949), (object)chatCountdownSeconds);
		if (chatCountdownSeconds > 0)
			return;
		StopChatCountdown();
	}

	private void StopPubSubCountdown()
	{
		if (pubSubCountdownTimer != null)
		{
			pubSubCountdownTimer.Tick -= new EventHandler(OnPubSubCountdownTick);
			pubSubCountdownTimer.Stop();
			pubSubCountdownTimer.Dispose();
			pubSubCountdownTimer = null;
		}
		pubSubCountdownRunning = false;
	}

	private void StopEventSubCountdown()
	{
		if (eventSubCountdownTimer != null)
		{
			eventSubCountdownTimer.Tick -= new EventHandler(OnEventSubCountdownTick);
			eventSubCountdownTimer.Stop();
			eventSubCountdownTimer.Dispose();
			eventSubCountdownTimer = null;
		}
		eventSubCountdownRunning = false;
	}

	private void StopChatCountdown()
	{
		if (chatCountdownTimer != null)
		{
			chatCountdownTimer.Tick -= new EventHandler(OnChatCountdownTick);
			chatCountdownTimer.Stop();
			chatCountdownTimer.Dispose();
			chatCountdownTimer = null;
		}
		chatCountdownRunning = false;
	}

	private async void OnTwitchConnectClick(object sender, EventArgs e)
	{
		SetEnabled(twitchConnectButton, false);
		if (source.IsReady)
		{
			await source.DisconnectAsync(true);
		}
		else
		{
			await source.StartAsync();
		}
		SetEnabled(twitchConnectButton, true);
	}

	private async void OnTwitchLogOutClick(object sender, EventArgs e)
	{
		await source.LogOutAsync();
	}

	private async void OnPubSubReconnectClick(object sender, EventArgs e)
	{
		StopPubSubCountdown();
		await source.ConnectAsync(true);
	}

	private async void OnEventSubReconnectClick(object sender, EventArgs e)
	{
		StopEventSubCountdown();
		await source.ConnectAsync(true);
	}

	private async void OnChatReconnectClick(object sender, EventArgs e)
	{
		StopChatCountdown();
		await source.ConnectAsync(true);
	}

	private void RemoveEventItem(ListViewItem item, bool refresh = true)
	{
		rewardListView.Items.Remove(item);
		rewardListView.SelectedItems.Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeTray()
	{
		trayIcon.Icon = Icon;
		Resize += new EventHandler(OnFormResize);
		trayIcon.DoubleClick += new EventHandler(OnNotifyIconDoubleClick);
		SetNotifyIconText(trayIcon, Text);
		trayIcon.ContextMenuStrip = new ContextMenuStrip();
		trayIcon.ContextMenuStrip.Items.Add(BuildMenuItem(Module.q<string>(222362539), new EventHandler(OnShowMenuClick), true, true, false, null));
		trayIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
		trayIcon.ContextMenuStrip.Items.Add(BuildMenuItem(Module.q<string>(-1309349664), new EventHandler(OnExitMenuClick), true, true, false, null));
		minimizeToTrayCheckBox.DataBindings.Add(Module.r<string>(-756301498), settings.windowSettings, Module.s<string>(-1608226622), false, DataSourceUpdateMode.OnPropertyChanged);
		closeConfirmationCheckBox.DataBindings.Add(Module.s<string>(-1024325640), settings.windowSettings, Module.s<string>(-51375437), false, DataSourceUpdateMode.OnPropertyChanged);
		instanceIdLabel.Text = settings.InstanceId.ToString();
		instanceNameTextBox.Text = settings.InstanceName;
		saveNameButton.Enabled = false;
		actionButton.Click += new EventHandler(OnActionButtonClick);
		instanceNameTextBox.TextChanged += new EventHandler(OnInstanceNameChanged);
		saveNameButton.Click += new EventHandler(OnSaveNameClick);
	}

	private ToolStripMenuItem BuildMenuItem(
		string text,
		EventHandler onClick = null,
		bool enabled = true,
		bool visible = true,
		bool isChecked = false,
		object tag = null)
	{
		ToolStripMenuItem item = new ToolStripMenuItem(text);
		item.Enabled = enabled;
		if (onClick != null)
			item.Click += onClick;
		item.Tag = tag;
		item.Visible = visible;
		item.Checked = isChecked;
		return item;
	}

	private void OnInstanceNameChanged(object sender, EventArgs e)
	{
		bool unchanged = instanceNameTextBox.Text == settings.InstanceName;
		bool empty = string.IsNullOrEmpty(instanceNameTextBox.Text);
		saveNameButton.Enabled = !unchanged && !empty;
	}

	private void OnSaveNameClick(object sender, EventArgs e)
	{
		settings.InstanceName = instanceNameTextBox.Text;
		settings.Save();
		saveNameButton.Enabled = false;
	}

	private void OnActionButtonClick(object sender, EventArgs e)
	{
		var message = new StringBuilder();
		message.AppendLine(Module.t<string>(-23192381) + Program.AssemblyNameText + Module.t<string>(1235106246));
		message.AppendLine("");
		message.AppendLine(Module.t<string>(257554784));
		if (new MessageDialog().ShowSimpleDialog(this, Module.p<string>(102873244) + Program.AssemblyNameText + Module.r<string>(-191473717), message.ToString(), MessageBoxIcon.Question) == DialogResult.OK)
		{
			settings.InstanceId = Guid.NewGuid();
			instanceIdLabel.Text = settings.InstanceId.ToString();
			Text = string.Format(Module.q<string>(1988782558), Program.AssemblyNameText, settings.InstanceName, Program.CurrentVersion);
			settings.Save();
			streamerBotClient.SendMessage(settings.InstanceId.ToString());
		}
	}

	private void OnFormResize(object sender, EventArgs e)
	{
		if (settings.windowSettings.MinimizeToTray)
		{
			if (WindowState == FormWindowState.Minimized)
			{
				Hide();
				trayIcon.Visible = true;
			}
		}
	}

	private void OnNotifyIconDoubleClick(object sender, EventArgs e)
	{
		Show();
		WindowState = FormWindowState.Normal;
		trayIcon.Visible = false;
	}

	private void OnShowMenuClick(object sender, EventArgs e)
	{
		Show();
		WindowState = FormWindowState.Normal;
		trayIcon.Visible = false;
	}

	private void OnExitMenuClick(object sender, EventArgs e)
	{
		exitRequested = true;
		trayIcon.Visible = false;
		Close();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeViewerList()
	{
		filterCheck.CheckedChanged += new EventHandler(OnFilterCheckChanged);
		regularCheck.Click += new EventHandler(OnRegularChanged);
		ignoredCheck.Click += new EventHandler(OnIgnoredChanged);
		forcedCheck.Click += new EventHandler(OnForcedChanged);
		makeViewerVoiceMenuItem.Click += new EventHandler(SyncVoiceSelection);
		addToViewerVoiceMenuItem.Click += new EventHandler(ApplyVoiceSelection);
		viewerList.MouseDown += new MouseEventHandler(OnViewerListMouseDown);
		viewerList.SelectedIndexChanged += new EventHandler(OnViewerListSelectedIndexChanged);
		voiceCombo2.DropDown += new EventHandler(AdjustDropDownWidth);
		pastVoicesListView.MouseDown += new MouseEventHandler(OnPastVoicesMouseDown);
		voiceCombo2.SelectedIndexChanged += new EventHandler(OnVoiceSelected);
		voiceCombo2.KeyDown += new KeyEventHandler(OnComboKeyDown);
		ReloadVoiceCombo(voiceCombo2);
		Catalog.LoadFromLocalDatabase();
		viewerTable = new DataTable(Module.t<string>(1659638321));
		viewerTable.Columns.Add(Module.s<string>(-2102535052), typeof(int));
		viewerTable.Columns.Add(Module.p<string>(-877461152), typeof(string));
		viewerTable.Columns.Add(Module.p<string>(1835561105), typeof(DateTime));
		viewerTable.Columns.Add(Module.t<string>(614770579), typeof(bool));
		viewerTable.Columns.Add(Module.s<string>(1569691770), typeof(Viewer));
		filterView = new DataView(viewerTable);
		filterView.Sort = Module.p<string>(1484586469);
		filterView.RowFilter = Module.q<string>(-1742241523);
		filterView.ListChanged += new ListChangedEventHandler(OnViewersListChanged);
		viewerList.DisplayMember = Module.p<string>(-877461152);
		Catalog.ViewerChanged += new EventHandler<Viewer>(BindViewer);
		Catalog.ViewersChanged += new EventHandler<IList<Viewer>>(BindViewers);
		viewerList.DataSource = filterView;
	}
}

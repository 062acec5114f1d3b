/*
 * Sets up the main window's settings side: tray-icon behaviour, the instance-name editor, control
 * bindings and the table and view behind the group list. BindControls and
 * InitializeInstanceHandlers attach the event handlers; the other methods are those handlers or
 * small helpers. Viewer updates go through an unbounded single-reader channel that a long-running
 * background task drains. The two Release methods tear down timers so that they can be called more
 * than once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void ReleaseRefreshTimer()
	{
		// The handler is detached before Stop and Dispose, and the field is nulled, so a second
		// call skips this block. The flag below is cleared even when no timer existed.
		if (this.refreshTimer2 != null)
		{
			this.refreshTimer2.Tick -= this.TickCancelCountdown;
			this.refreshTimer2.Stop();
			this.refreshTimer2.Dispose();
			this.refreshTimer2 = null;
		}

		this.refreshEnabled = false;
	}

	private void ReleasePollTimer()
	{
		if (this.pollTimer != null)
		{
			this.pollTimer.Tick -= this.TickRetryCountdown;
			this.pollTimer.Stop();
			this.pollTimer.Dispose();
			this.pollTimer = null;
		}

		this.pollEnabled = false;
	}

	private void ActivateIfReady(object sender, EventArgs e)
	{
		// Activate is reached only while the helper is not yet ready; once IsReady is true, this
		// handler does nothing.
		if (this.activationHelper.IsReady)
		{
			return;
		}

		this.activationHelper.Activate();
	}

	private void AddListItem(ListViewItem item, bool autoScroll = true)
	{
		this.itemList.Items.Add(item);
		this.itemList.SelectedItems.Clear();
	}

	private void BindControls()
	{
		this.trayIcon.Icon = this.Icon;
		this.Resize += this.OnResizeMinimizeToTray;
		this.trayIcon.DoubleClick += this.OnTrayIconDoubleClick;

		NotifyIconExtensions.SetTooltipText(this.trayIcon, this.Text);
		this.trayIcon.ContextMenuStrip = new ContextMenuStrip();
		// The first entry restores the window and the last one exits; the separator sits between
		// them.
		this.trayIcon.ContextMenuStrip.Items.Add(this.CreateMenuItem("", this.OnTrayShowClick, true, true, false, null));
		this.trayIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
		this.trayIcon.ContextMenuStrip.Items.Add(this.CreateMenuItem("", this.OnTrayExitClick, true, true, false, null));

		this._UaXw3H5tPaDBoFCzgFIctg4Swg.DataBindings.Add("", this.settings.Window, "", false, DataSourceUpdateMode.OnPropertyChanged);
		this.startMinimizedCheckBox.DataBindings.Add("", this.settings.Window, "", false, DataSourceUpdateMode.OnPropertyChanged);

		this._37JU9rVsI7rWOnQinOdemsE5MhA.Text = this.settings.InstanceId.ToString();
		this._smsNDAAiEu1NOaINhS3mqmO0er.Text = this.settings.InstanceName;
		this._smsNDAAiEu1NOaINhS3mqmO0er.TextChanged += this.OnInstanceNameChanged;
		this.stopButton.Click += this.OnApplyClicked;
		// Starts disabled because the name box still matches the saved name; OnInstanceNameChanged
		// turns it on.
		this.stopButton.Enabled = false;
		this.applyButton.Click += this.OnStopClickedAsync;

		this.minimizeToTrayCheckBox.Checked = this.settings.Window.MinimizeToTrayEnabled;
		this.minimizeToTrayCheckBox.CheckedChanged += this.OnMinimizeToTrayChanged;
	}

	private void OnMinimizeToTrayChanged(object sender, EventArgs e)
	{
		this.settings.Window.MinimizeToTrayEnabled = this.minimizeToTrayCheckBox.Checked;
	}

	private ToolStripMenuItem CreateMenuItem(
		string text,
		EventHandler onClick = null,
		bool enabled = true,
		bool visible = true,
		bool isChecked = false,
		object tag = null
	)
	{
		var item = new ToolStripMenuItem(text);
		item.Tag = tag;

		// A null handler leaves the item with no Click subscriber.
		if (onClick != null)
		{
			item.Click += onClick;
		}

		item.Enabled = enabled;
		item.Visible = visible;
		item.Checked = isChecked;
		return item;
	}

	private void OnInstanceNameChanged(object sender, EventArgs e)
	{
		// The button is enabled only for a real change. If the saved name is "Main", typing
		// "Main2" enables it, typing back "Main" disables it, and whitespace alone also disables
		// it.
		bool unchanged = this._smsNDAAiEu1NOaINhS3mqmO0er.Text == this.settings.InstanceName;
		bool empty = string.IsNullOrWhiteSpace(this._smsNDAAiEu1NOaINhS3mqmO0er.Text);
		this.stopButton.Enabled = !unchanged && !empty;
	}

	private void OnApplyClicked(object sender, EventArgs e)
	{
		this.settings.InstanceName = this._smsNDAAiEu1NOaINhS3mqmO0er.Text;
		// After the save, the box text equals InstanceName, so the button stays off until the text
		// changes again.
		this.settings.Save();
		this.stopButton.Enabled = false;
	}

	private void OnResizeMinimizeToTray(object sender, EventArgs e)
	{
		if (this.settings.Window.MinimizeToTray)
		{
			// Hiding happens only on a minimize; other resizes leave the window and tray icon as
			// they are.
			if (this.WindowState == FormWindowState.Minimized)
			{
				this.Hide();
				this.trayIcon.Visible = true;
			}
		}
	}

	private void OnTrayIconDoubleClick(object sender, EventArgs e)
	{
		// The tray icon is hidden again once the window is back in Normal state.
		this.Show();
		this.WindowState = FormWindowState.Normal;
		this.trayIcon.Visible = false;
	}

	private void OnTrayShowClick(object sender, EventArgs e)
	{
		this.Show();
		this.WindowState = FormWindowState.Normal;
		this.trayIcon.Visible = false;
	}

	private void OnTrayExitClick(object sender, EventArgs e)
	{
		// Set before Close, so the flag is already true while the form is closing.
		this.exitRequested = true;
		this.Close();
	}

	private void InitializeInstanceHandlers()
	{
		this.topmostCheckBox.CheckedChanged += this.OnTopmostChanged;
		this.logCheckBox.Click += this.OnLogClick;
		this.closeToTrayCheckBox.Click += this.OnCloseToTrayClick;

		this.autoRefreshCheckBox.Click += this.OnAutoRefreshClick;
		this.groupList.SelectedIndexChanged += this.OnGroupListSelectedIndexChanged;
		this.groupList.MouseDown += this.OptionsMouseDown;
		this.ReloadComboItems(this._JpO1QubC2cgvbIBeadYn2HRO4Mq);
		this._JpO1QubC2cgvbIBeadYn2HRO4Mq.SelectedIndexChanged += this.OnComboSelectedIndexChanged;

		this._JpO1QubC2cgvbIBeadYn2HRO4Mq.KeyDown += this.OnComboKeyDown;
		this._JpO1QubC2cgvbIBeadYn2HRO4Mq.DropDown += this.UpdateComboWidth;
		this.instanceList.MouseDown += this.OnPastVoicesMouseDown;

		this.removeMenuItem.Click += this.OnVoiceListItemEdited;
		this._dO1nP02s9jvKYzuiFQBuImojRSH.Click += this.OnVoiceListSelectionChanged;

		this.instanceTable = new DataTable("");
		this.instanceTable.Columns.Add("", typeof(string));
		this.instanceTable.Columns.Add("", typeof(DateTime));
		this.instanceTable.Columns.Add("", typeof(bool));
		this.instanceTable.Columns.Add("", typeof(string));
		this.instanceTable.Columns.Add("", typeof(int));

		this.instanceView = new DataView(this.instanceTable);
		this.instanceView.Sort = "";
		this.instanceView.RowFilter = "";

		var options = new UnboundedChannelOptions();
		// Marks the channel as read by one consumer, the task started below.
		options.SingleReader = true;
		this._0LhH8N8subjaMdepU3xJo1ZjTee = Channel.CreateUnbounded<IList<Viewer>>(options);
		// StartNew with an async delegate returns a Task<Task>. The outer task finishes once the
		// reader's first await yields; the read loop keeps running as the inner task. Neither task
		// is kept or awaited here.
		Task.Factory.StartNew<Task>(this.ReadViewerUpdatesAsync, TaskCreationOptions.LongRunning);

		this.voiceCatalog.ViewerChanged += this.OnViewerChanged;
		this.voiceCatalog.ViewerUpdated += this.OnViewerUpdated;
		this.voiceCatalog.ViewersChanged += this.OnViewersChanged;
		this.voiceCatalog.ViewersUpdated += this.OnViewersUpdated;
		this.instanceView.ListChanged += this.OnInstanceViewListChanged;

		// DisplayMember is set before DataSource, and the handlers above are already attached.
		// Binding the view may therefore raise SelectedIndexChanged and ListChanged straight away.
		this.groupList.DisplayMember = "";
		this.groupList.DataSource = this.instanceView;
	}
}

/*
 * Sets up the main window on load and keeps its controls in step with settings and child forms.
 * OnLoad may drop a tab, fills the user tree from userEntries, subscribes to later changes, then
 * starts background tasks, some of them gated by settings flags. OnSettingChanged moves to the UI
 * thread and copies the changed setting into its control. The combo helpers rebind a box to a
 * shared binding list, and UpdateComboWidth sizes its drop-down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private readonly List<ItemArgs> presetList;
	private readonly BindingList<ItemArgs> presetBindingList;
	private readonly Dictionary<string, ItemArgs> presetsByKey;
	private int reconnectCount;
	private int retryCount;
	private int maxItems;
	private int elapsedSeconds;
	private readonly ConcurrentDictionary<string, DataRow> rowCache;
	private readonly object queueLock;
	private readonly object stateLock;
	private readonly List<object> pendingEvents;
	private readonly List<AudioDevice> channelList;
	private readonly ObservableCollection<global::LogEntry> userEntries;
	private readonly object userLock;
	private readonly BindingList<ProfileSnapshot> profileBindings;
	private readonly List<AudioDevice> channelCache;
	private readonly BindingList<EventData> queueItems;
	private readonly BindingList<ItemCategory> categoryItems;
	private System.Timers.Timer pollTimer2;
	private readonly object timerLock;
	private readonly BindingList<ItemViewModel> presetItems;

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		if (settings.Window.CompactMode)
		{
			// In compact mode the page is removed and disposed, so later code must not use
			// tabPage.
			tabControl.TabPages.Remove(tabPage);
			tabPage.Dispose();
		}
		Application.DoEvents();
		userTreeView.BackColor = SystemColors.Window;
		foreach (global::LogEntry entry in userEntries)
		{
			TreeNode node = new TreeNode(entry.Resource);
			// The colour is picked before Add, so Nodes.Count is this node's index. With 0 or 2
			// nodes present the node keeps its own colour, and with 1 or 3 it gets
			// defaultBackColor, which gives alternating rows.
			node.BackColor = ((userTreeView.Nodes.Count % 2 == 1) ? defaultBackColor : node.BackColor);
			userTreeView.Nodes.Add(node);
			node.EnsureVisible();
		}
		// Entries already present are drawn by the loop above; only later changes reach
		// OnUsersChanged.
		userEntries.CollectionChanged += OnUsersChanged;
		if (!settings.Window.CompactMode)
		{
			this.Invoke(new Action(RefreshUi));
		}
		// These tasks run on the thread pool and are not awaited, so OnLoad returns before they
		// finish and their exceptions are not seen here.
		Task.Run(() => UpdateStatusBar());
		Task.Run(() => StartPollingAsync());
		Task.Run(() => voiceController.Start());
		if (settings.Websockets.AutoStart)
		{
			Task.Run(() => chatService.StartServer());
		}
		if (settings.Streamlabs.AutoConnect)
		{
			Task.Run(() => LoadChannelsAsync());
		}
		if (settings.StreamElements.AutoConnect)
		{
			Task.Run(() => LoadUsersAsync());
		}
		Task.Run(() => ShutdownAsync());
	}

	private void OnFormClosed(object sender, FormClosedEventArgs e)
	{
		UpdateForm updateForm = sender as UpdateForm;
		if (updateForm != null)
		{
			updateForm.ChannelChanged -= OnChannelChanged;
			updateForm.FormClosed -= OnFormClosed;
			updateForm.Dispose();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnChannelChanged(object sender, string version)
	{
		// The old label is removed before the check, so a null or empty version leaves no version
		// label.
		toolStrip.Items.Remove(statusLabel2);
		if (string.IsNullOrEmpty(version))
		{
			return;
		}
		statusLabel2 = new ToolStripLabel(string.Format(Module.r<string>(230993848), version));
		statusLabel2.Margin = new Padding(0, 0, 10, 0);
		statusLabel2.Alignment = ToolStripItemAlignment.Right;
		toolStrip.Items.Add(statusLabel2);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSettingChanged(object sender, PropertyChangedEventArgs e)
	{
		// Invoke re-enters this method on the UI thread and blocks the raising thread until the
		// controls are updated.
		if (InvokeRequired)
		{
			this.Invoke(new Action(() => OnSettingChanged(sender, e)));
			return;
		}
		if (e.PropertyName == Module.q<string>(-29270959))
		{
			enabledCheckBox.Checked = settings.Enabled;
		}
		else if (e.PropertyName == Module.s<string>(882616771))
		{
			stickyVoiceCheckBox.Checked = settings.StickyRandomVoice;
		}
		else if (e.PropertyName == Module.t<string>(-1356257579))
		{
			// FindIndex gives -1 when no item has this VoiceId, and a SelectedIndex of -1 clears
			// the selection.
			int index = presetItems.ToList().FindIndex((ItemViewModel item) => item.Id == settings.VoiceId);
			channelComboBox.SelectedIndex = index;
		}
		else if (e.PropertyName == Module.s<string>(-263244897))
		{
			speakCheckBox.Checked = settings.Events.Speak;
		}
		else if (e.PropertyName == Module.r<string>(-1312807723))
		{
			// Permissions is a flags value, so each role is tested on its own. Moderator|Vip
			// checks those two boxes and clears the other three.
			moderatorCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Moderator);
			subscriberCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Subscriber);
			vipCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Vip);
			regularCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Regular);
			viewerCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Viewer);
		}
	}

	private void OnComboKeyDown(object sender, KeyEventArgs e)
	{
		if (sender is ComboBox comboBox)
		{
			comboBox.DroppedDown = false;
		}
	}

	private void RestoreComboSelection(ComboBox comboBox, Guid? id)
	{
		int index = profileBindings.ToList().FindIndex((ProfileSnapshot profile) => profile.Id == id);
		// A fresh BindingContext gives this box its own position, so boxes bound to the same list
		// do not move together. A null or unmatched id gives index -1, which means no selection.
		comboBox.BindingContext = new BindingContext();
		comboBox.DataSource = profileBindings;
		comboBox.SelectedIndex = index;
	}

	private void ReloadComboItems(ComboBox comboBox)
	{
		comboBox.BindingContext = new BindingContext();
		comboBox.DataSource = profileBindings;
	}

	private void FillComboItems(ComboBox comboBox)
	{
		comboBox.BindingContext = new BindingContext();
		comboBox.DataSource = channelBindings;
	}

	private void UpdateComboWidth(object sender, EventArgs e)
	{
		ComboBox comboBox = sender as ComboBox;
		int maxWidth = 0;
		foreach (object item in comboBox.Items)
		{
			int width = TextRenderer.MeasureText(comboBox.GetItemText(item), comboBox.Font).Width;
			if (width > maxWidth)
			{
				maxWidth = width;
			}
		}
		// Adding the scroll bar width keeps the longest item from being clipped. With no items,
		// the width is just the scroll bar width.
		comboBox.DropDownWidth = maxWidth + SystemInformation.VerticalScrollBarWidth;
	}
}

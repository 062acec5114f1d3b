/*
 * Keeps the main window in step with its data. On load it builds the channel tree from the rooms
 * collection, subscribes to later changes and starts background work. Other handlers update status
 * text and settings-bound controls. Room and participant changes are passed to the form's thread
 * through BeginInvoke, using small context objects that carry the event data. Each device combo
 * box gets a fresh BindingContext before binding, and its drop-down is sized to fit the widest
 * item text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

// ReSharper disable ArrangeMethodOrOperatorBody
// ReSharper disable ArrangeThisQualifier

public partial class MainForm : Form {
    private readonly List<IListItem> roomEntries;
    private readonly BindingList<IListItem> roomEntryList;
    private readonly Dictionary<string, IListItem> roomEntriesByKey;
    private int reconnectAttempts;
    private int maxReconnectAttempts;
    private int pollIntervalMs;
    private int selectedIndex;
    private readonly ConcurrentDictionary<string, DataRow> rowCache;
    private readonly object stateLock;
    private readonly object pendingLock;
    private readonly List<object> pendingActions;
    private readonly List<DeviceInfo> participantSnapshot;
    private readonly ObservableCollection<LogEntry> rooms;
    private readonly object channelLock;
    private readonly BindingList<AudioSourceView> devices;
    private readonly List<DeviceInfo> activeParticipants;
    private readonly BindingList<DataEventArgs> logEntries2;
    private readonly BindingList<ReportBase> chatMessages;
    private Timer pollTimer;
    private readonly object syncRoot;
    private readonly BindingList<ModelWrapper> sessions;

    #region UI Callbacks

    /// <summary>
    /// In minimal mode the main tab is removed and disposed before anything else. Then the tree is
    /// built and the tasks are launched. Tasks started with Task.Run are not awaited, so they run
    /// on the thread pool and may finish in any order.
    /// </summary>
    protected override void OnLoad(EventArgs b) {
        base.OnLoad(b);
        if (this.settings.WindowSettings.MinimalMode) {
            this.mainTabs.TabPages.Remove(this.mainTab);
            this.mainTab.Dispose();
        }
        // Reading Handle makes sure the window handle exists, since BeginInvoke needs one, both
        // here and in OnRoomsChanged.
        _ = this.Handle;
        this.channelTree.Font = SystemFonts.MessageBoxFont;
        foreach (var room in this.rooms) {
            var node = new TreeNode(room.FormattedLine);
            // Count is read before Add, so rows alternate. The first node (count 0) keeps the
            // default colour and the second (count 1) gets activeColor.
            node.BackColor = this.channelTree.Nodes.Count % 2 == 1 ? activeColor : node.BackColor;
            this.channelTree.Nodes.Add(node);
            node.EnsureVisible();
        }
        // Subscribing after the initial loop means existing rooms are not added a second time by
        // the change handler.
        this.rooms.CollectionChanged += this.OnRoomsChanged;
        if (!this.settings.WindowSettings.MinimalMode) {
            this.BeginInvoke(new Action(this.SpeakQueuedItems));
        }
        Task.Run(this.ReleaseResources);
        Task.Run(this.InitializeAsync);
        Task.Run(this.channelManager.Start);
        if (this.settings.server.AutoStart) {
            Task.Run<bool>(this.connection.Start);
        }
        if (this.settings.streamlabs.AutoConnect) {
            Task.Run(this.LoadProfilesAsync);
        }
        if (this.settings.streamElements.AutoConnect) {
            Task.Run(this.ConnectAsync);
        }
        Task.Run(this.SpeakAsync);
    }

    /// <summary>
    /// Only UpdateForm senders are handled. Both handlers are unhooked before Dispose, so the
    /// closed form no longer keeps this one referenced through its events.
    /// </summary>
    private void OnSessionClosed(object _, FormClosedEventArgs x) {
        if (_ is UpdateForm page) {
            page.StatusTextChanged -= this.OnUpdateStatusChanged;
            page.FormClosed -= this.OnSessionClosed;
            page.Dispose();
        }
    }

    /// <summary>
    /// The change arguments are captured in a context object, and the node update is deferred to
    /// the form's thread through SyncNodes.
    /// </summary>
    private void OnRoomsChanged(object _, NotifyCollectionChangedEventArgs e) {
        var context = new RoomsChangeContext { ChangeArgs = e, Owner = this };
        this.BeginInvoke(new Action(context.SyncNodes));
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnUpdateStatusChanged(object _, string header) {
        // The previous label is removed on every call. A null or empty header leaves the strip
        // with no status label at all.
        this.mainToolStrip.Items.Remove(this.statusLabel);
        if (!String.IsNullOrEmpty(header)) {
            this.statusLabel = new ToolStripLabel(Module.p<string>(-2011747383) + header);
            this.mainToolStrip.Items.Add(this.statusLabel);
            this.statusLabel.Alignment = ToolStripItemAlignment.Right;
            this.statusLabel.Padding = new Padding(0, 0, 10, 0);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnParticipantPropertyChanged(object _, PropertyChangedEventArgs e) {
        // Off the UI thread, the same context re-enters through Relay on the form's thread and
        // this call returns. On the UI thread, the property name decides which control is
        // refreshed from settings. Names that match no branch change nothing.
        var context = new ParticipantChangeContext { Owner = this, Sender = _, Args = e };
        if (this.InvokeRequired) {
            this.BeginInvoke(new Action(context.Relay));
            return;
        }
        var name = e.PropertyName;
        if (name == Module.p<string>(34684051)) {
            this.enabledCheck.Checked = this.settings.Enabled;
        } else if (name == Module.p<string>(1937103670)) {
            this.queryRegexCheck.Checked = this.settings.StickyRandomVoice;
        } else if (name == Module.q<string>(791529903)) {
            // FindIndex returns -1 when no session matches, and setting SelectedIndex to -1 clears
            // the selection.
            this.deviceSelector.SelectedIndex = this.sessions.ToList().FindIndex(context.IsIgnoredVoice);
        } else if (name == Module.t<string>(940288340)) {
            this.speakCheckBox.Checked = this.settings.events.Speak;
        } else if (name == Module.t<string>(-521867392)) {
            // Each permission flag is checked on its own with HasFlag, so a combined value ticks
            // several boxes at once.
            this.flagSystemCheck.Checked = this.settings.Permissions.HasFlag(UserPermissions.Moderator);
            this.flagHiddenCheck.Checked = this.settings.Permissions.HasFlag(UserPermissions.Vip);
            this.flagArchiveCheck.Checked = this.settings.Permissions.HasFlag(UserPermissions.Subscriber);
            this.flagReadOnlyCheck.Checked = this.settings.Permissions.HasFlag(UserPermissions.Regular);
            this.queryLiteralCheck.Checked = this.settings.Permissions.HasFlag(UserPermissions.Viewer);
        }
    }

    /// <summary>
    /// Any key press closes an open drop-down. Senders that are not a ComboBox are ignored.
    /// </summary>
    private void OnDeviceKeyDown(object _, KeyEventArgs e) {
        switch (_) {
            case ComboBox combo: combo.DroppedDown = false; break;
        }
    }

    /// <summary>
    /// The index is found before rebinding. When no device matches, it is -1 and nothing ends up
    /// selected.
    /// </summary>
    private void SelectDeviceById(ComboBox combo, Guid? selected) {
        var context = new DeviceSelectionContext { CachedId = selected };
        var index = this.devices.ToList().FindIndex(context.Matches);
        // A fresh BindingContext keeps this combo's current item separate from other controls
        // bound to the same devices list.
        combo.BindingContext = new BindingContext();
        combo.DataSource = this.devices;
        combo.SelectedIndex = index;
    }

    private void RefreshDeviceList(ComboBox b) {
        b.BindingContext = new BindingContext();
        b.DataSource = this.devices;
    }

    private void ResetDeviceItems(ComboBox b) {
        b.BindingContext = new BindingContext();
        b.DataSource = this.deviceItems;
    }

    /// <summary>
    /// Takes the widest measured item text and adds the scrollbar width so the longest entry is not
    /// covered. With no items, the width is the scrollbar width alone.
    /// </summary>
    private void ResizeDeviceComboBox(object _, EventArgs e) {
        var combo = (ComboBox) _;
        var width = 0;
        foreach (var name in combo.Items) {
            var size = TextRenderer.MeasureText(combo.GetItemText(name), combo.Font);
            if (size.Width > width) width = size.Width;
        }
        combo.DropDownWidth = width + SystemInformation.VerticalScrollBarWidth;
    }


    #endregion
}

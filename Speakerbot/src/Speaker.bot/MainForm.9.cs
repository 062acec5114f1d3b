/*
 * Main window logic for a Windows Forms app. On load it fills a log tree from existing entries,
 * starts background service setup and status refresh, and optionally auto-connects Twitch and
 * websocket. Events that may arrive on worker threads (collection changes, settings changes,
 * voice-type changes) are marshalled onto the UI thread with Invoke before any control is touched.
 * Combo boxes are bound to shared binding lists. On closing, the form detaches the handlers it
 * attached to the catalog, discovery, timer and session objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

public partial class MainForm2 : Form
{
    private int voiceIndex;
    private int retryCount;
    private int selectedVolume;
    private int maxUsers;
    private readonly object sessionToken;
    private readonly object selectedUser;
    private readonly List<object> messageQueue;
    private readonly List<AudioDeviceSource> pendingVoices;
    private readonly ObservableCollection<LogEntry> userItems;
    private readonly object syncLock;
    private readonly BindingList<ProfileWrapper> voiceBindings;
    private readonly BindingList<VoiceType> voiceTypes;
    private readonly List<AudioDeviceSource> sortedVoices;
    private readonly BindingList<MeasurementItem> listeners;
    private readonly BindingList<ChannelInfo> channels;
    private Timer reconnectTimer;
    private readonly object lastError;
    private readonly BindingList<SourceProxy> sources;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        ApplyTheme();
        logTreeView.BackColor = SystemColors.Window;
        foreach (var item in userItems)
        {
            var node = new TreeNode(item.DisplayLabel);
            // Nodes.Count is read before Add, so it equals the new node's index: the first node
            // (count 0) keeps its default color, the second (count 1) gets alternateNodeColor, and
            // so on.
            node.BackColor = logTreeView.Nodes.Count % 2 == 1 ? alternateNodeColor : node.BackColor;
            logTreeView.Nodes.Add(node);
            node.EnsureVisible();
        }

        // Subscribing after the loop means entries already in userItems are drawn once here, and
        // only later changes go through OnUserItemsChanged.
        userItems.CollectionChanged += OnUserItemsChanged;
        Invoke(new Action(RefreshDevices));
        // Started with Task.Run and not awaited, so OnLoad returns without waiting for service
        // setup.
        Task.Run(() => InitializeServicesAsync());
        if (settings.Twitch.AutoConnect) Invoke(new Action(ConnectTwitch));
        if (settings.Websocket.AutoConnect) Invoke(new Action(ConnectWebsocket));
        Task.Run(() => RefreshStatusAsync());
    }

    private async Task SubscribeAsync(bool isActive = false)
    {
        await ConnectServicesAsync();
        if (authClient.Api.IsValid) Invoke(new Action(RefreshBotInfo));
    }

    private async void OnReconnectTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        await ReconnectChanges();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnUserNameChanged(object sender, string e)
    {
        // The old label is removed first so repeated name changes never leave more than one label;
        // a null or empty name leaves none.
        statusStrip.Items.Remove(userLabel);
        if (!string.IsNullOrEmpty(e))
        {
            userLabel = new ToolStripLabel($"@{e}")
            {
                Alignment = ToolStripItemAlignment.Right,
                Padding = new Padding(0, 0, 10, 0)
            };
            statusStrip.Items.Add(userLabel);
        }
    }

    private void OnUserItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var context = new CollectionChangeContext { ChangeArgs = e, Owner = this };
        // Invoke runs BuildTreeNodes on the UI thread and blocks the calling thread until it
        // finishes.
        Invoke(new Action(context.BuildTreeNodes));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var relay = new PropertyChangedRelay { Owner = this, Sender = sender, ChangeArgs = e };
        // When raised off the UI thread, the work is handed to the relay through Invoke and this
        // call returns, so controls are only touched on the UI thread.
        if (InvokeRequired)
        {
            Invoke(new Action(relay.RelayPropertyChanged));
            return;
        }

        // Only the control tied to the changed property is refreshed; any other property name is
        // ignored.
        switch (relay.ChangeArgs.PropertyName)
        {
            case nameof(settings.Permissions):
                // Each box mirrors one flag: with Permissions = Subscriber | Vip, only those two
                // boxes end up checked.
                regularCheckBox.Checked = settings.Permissions.HasFlag(ChatterRoles.Regular);
                subscriberCheckBox.Checked = settings.Permissions.HasFlag(ChatterRoles.Subscriber);
                vipCheckBox.Checked = settings.Permissions.HasFlag(ChatterRoles.Vip);
                moderatorCheckBox.Checked = settings.Permissions.HasFlag(ChatterRoles.Moderator);
                viewerCheckBox.Checked = settings.Permissions.HasFlag(ChatterRoles.Viewer);
                break;
            case nameof(settings.Enabled):
                enableCheckBox2.Checked = settings.Enabled;
                break;
            case nameof(settings.Tts.Speak):
                speakCheckBox.Checked = settings.Tts.Speak;
                break;
            case nameof(settings.StickyRandomVoice):
                stickyVoiceCheckBox.Checked = settings.StickyRandomVoice;
                break;
            case nameof(settings.Profile):
                // FindIndex gives -1 when no source matches, which leaves the profile combo with
                // no selection.
                var i = sources.ToList().FindIndex(relay.MatchesIgnoredProfile);
                profileCombo.SelectedIndex = i;
                break;
        }
    }

    private void OnComboBoxKeyDown(object sender, KeyEventArgs e)
    {
        // Pressing any key while a combo has focus collapses its open list.
        if (sender is ComboBox combo) combo.DroppedDown = false;
    }

    private void RefreshDevices(ComboBox combo, Guid? deviceID)
    {
        var matcher = new GuidMatcher { VoiceId = deviceID };
        // The index is found before binding, and SelectedIndex is set only after DataSource,
        // because assigning a data source changes the current selection.
        var i = voiceBindings.ToList().FindIndex(matcher.MatchesVoiceId);
        combo.DropDownStyle = ComboBoxStyle.DropDownList;
        combo.DataSource = voiceBindings;
        combo.SelectedIndex = i;
    }

    private void RefreshComboBox(ComboBox combo)
    {
        combo.DropDownStyle = ComboBoxStyle.DropDownList;
        combo.DataSource = voiceBindings;
    }

    private void RefreshDevices(ComboBox combo)
    {
        combo.DropDownStyle = ComboBoxStyle.DropDownList;
        combo.DataSource = audioDevices;
    }

    private void OnComboBoxDropDown(object sender, EventArgs e)
    {
        // The drop-down is sized to the widest measured item text plus a vertical scrollbar, e.g.
        // a widest item of 180 px gives 180 plus the scrollbar width; with no items only the
        // scrollbar width remains.
        var x = 0;
        foreach (var item in (sender as ComboBox).Items)
        {
            var size = TextRenderer.MeasureText((sender as ComboBox).GetItemText(item), (sender as ComboBox).Font);
            var w = size.Width;
            x = w > x ? w : x;
        }

        (sender as ComboBox).DropDownWidth = x + SystemInformation.VerticalScrollBarWidth;
    }

    private void OnVoiceSourceChanged(object sender, EventArgs e)
    {
        sortedVoices.Clear();
        // sortedVoices is rebuilt from scratch each time, ordered first by LacksMarkerEntry and
        // then by GetSortName.
        sortedVoices.AddRange(voiceSource.OrderBy(DelegateCache.Instance.LacksMarkerEntry).ThenBy(DelegateCache.Instance.GetSortName));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        Log("Form closing...");
        userItems.CollectionChanged -= OnUserItemsChanged;
        UnsubscribeEvents();
        catalog2.SpeakerRemoved -= OnSpeakerRemoved;
        // The timer is closed and unhooked only while enabled; a stopped timer keeps its Elapsed
        // handler.
        if (reconnectTimer.Enabled)
        {
            reconnectTimer.Close();
            reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
        }

        catalog2.SpeakerSelected -= OnSpeakerSelected;
        discovery.MessageLogged -= LogTupleMessage;
        catalog2.StateChanged -= OnStateChanged;
        catalog2.SpeakerActivated -= OnSpeakerActivated;
        catalog2.SpeakerUpdated -= OnSpeakerUpdated;
        catalog2.StatusMessage -= OnStatusMessage;
        UnsubscribeLoginEvents();
        UnsubscribeChatEvents();
        UnsubscribeSessionEvents();
    }

    private void OnRebuildClick(object sender, EventArgs e) => RebuildLists();

    private void OnVoiceTypesChanged(object sender, EventArgs e)
    {
        // Uses the same marshal-and-return pattern as OnSettingsPropertyChanged.
        var relay = new VoiceToggleRelay { Owner = this, Sender = sender, Args = e };
        if (InvokeRequired)
        {
            Invoke(new Action(relay.RelayEvent));
            return;
        }

        // Each catalog voice type is applied through the relay before the list is sorted against
        // voiceTypes.
        catalog2.VoiceTypes.ForEach(relay.ApplyVoiceType);
        voiceTypeList.Sort(voiceTypes);
    }
}

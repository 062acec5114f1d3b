/*
 * Sets up the main window when it loads and tears it down when it closes, and keeps the status
 * strip, check boxes and combo boxes in step with settings and data lists. On load, log entries
 * already buffered in voiceEntries are drawn into the tree view, then the collection's change
 * event is hooked so later entries reach OnVoicesChanged, which posts the work to the UI thread.
 * After that the background loops and any auto-connects are started. Handlers that may be raised
 * off the UI thread check NeedsInvoke and re-post themselves with BeginInvokeDelegate before
 * touching controls. Closing may ask for confirmation, then stops the refresh timer and unhooks
 * the event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Speaker.Enums;
using Timer = System.Timers.Timer;

public partial class MainForm : Form
{
    private int pubSubCountdownSeconds;

    private int eventSubCountdownSeconds;

    private int chatCountdownSeconds;

    private int dropDownWidth;

    private readonly object selectedVoice = new object();

    private readonly object selectedSpeaker = new object();

    private readonly List<object> statusItems = new List<object>();

    private readonly List<NamedItem> filteredVoices = new List<NamedItem>();

    private readonly ObservableCollection<LogEntry> voiceEntries = new ObservableCollection<LogEntry>();

    private readonly object pendingSelection = new object();

    private readonly BindingList<SelectedSpeakerSettings> speakerItems = new BindingList<SelectedSpeakerSettings>();

    private readonly BindingList<VoiceType> voiceTypes = new BindingList<VoiceType>();

    /// <summary>
    /// Cleared and refilled in place by RefreshSortedVoices rather than replaced, so the same list
    /// instance is kept.
    /// </summary>
    private readonly List<NamedItem> sortedVoices = new List<NamedItem>();

    private readonly BindingList<AudioSession> channels = new BindingList<AudioSession>();

    private readonly BindingList<ReportBase> presets = new BindingList<ReportBase>();

    /// <summary>
    /// Stopped, with its Elapsed handler removed, in OnFormClosing, but only if it is enabled at
    /// that point.
    /// </summary>
    private Timer refreshTimer;

    private readonly object loadLock = new object();

    private readonly BindingList<AudioDeviceLocalViewModel> profiles = new BindingList<AudioDeviceLocalViewModel>();

    protected override void OnLoad(EventArgs e)
    {
        TreeNode node = null;
        base.OnLoad(e);
        GetWindowHandle();
        SetControlFont(logTreeView, GetMessageBoxFont());
        // Replays the entries that exist before the change handler is attached; entries added
        // afterwards arrive through OnVoicesChanged.
        IEnumerator<LogEntry> enumerator = voiceEntries.GetEnumerator();
        try
        {
            while (MoveNext(enumerator))
            {
                node = CreateTreeNode(enumerator.Current.FormattedMessage);
                // The count is read before the node is added: the first node (count 0) keeps its
                // own back color, the second (count 1) gets activeColor, and so on alternately.
                SetTreeNodeBackColor(node, (GetTreeNodeCount(GetNodes(logTreeView)) % 2 == 1) ? activeColor : GetTreeNodeBackColor(node));
                AddTreeNode(GetNodes(logTreeView), node);
                EnsureTreeNodeVisible(node);
            }
        }
        finally
        {
            if (enumerator != null)
            {
                DisposeObject(enumerator);
            }
        }
        // Attached only after the replay, so the entries already drawn are not handled a second
        // time.
        voiceEntries.CollectionChanged += OnVoicesChanged;
        // Posted rather than called, so it runs after OnLoad has returned and the form has
        // finished loading.
        BeginInvokeDelegate(this, new Action(ShowAllViewers));
        // Passed to RunAsyncFunc as a Func<Task> and not awaited here, so OnLoad returns without
        // waiting for the loop.
        RunAsyncFunc(new Func<Task>(RunSpeakLoopAsync));
        if (settings.streamlabs.AutoConnect)
        {
            BeginInvokeDelegate(this, new Action(ConnectStreamlabsAtStart));
        }
        if (settings.StreamElements.AutoConnect)
        {
            BeginInvokeDelegate(this, new Action(ConnectStreamElementsAtStart));
        }
        RunAsyncFunc(new Func<Task>(RunResetAsync));
    }

    /// <summary>
    /// Always removes the current label first, so calls do not pile up labels; empty text leaves
    /// the strip with no label.
    /// </summary>
    private void AddStatusLabel(object sender, string text)
    {
        RemoveToolStripItem(GetToolStripItems(statusStrip), statusLabel);
        if (!IsTextEmpty(text))
        {
            statusLabel = CreateToolStripLabel(ConcatenateStrings(Module.p<string>(1263060224), text));
            SetToolStripItemAlignment(statusLabel, ToolStripItemAlignment.Right);
            // The right padding of 10 keeps the label clear of the strip's right edge.
            SetToolStripItemPadding(statusLabel, new Padding(0, 0, 10, 0));
            AddToolStripItem(GetToolStripItems(statusStrip), statusLabel);
        }
    }

    private void OnVoicesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The arguments and owner are captured in a handler object so the change can be applied
        // later on the UI thread, whatever thread raised the event.
        VoiceListChangedHandler sync = new VoiceListChangedHandler();
        sync.ChangeArgs = e;
        sync.Owner = this;
        BeginInvokeDelegate(this, new Action(sync.HandleCollectionChanged));
    }

    private void OnSettingChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyChangedNotifier forwarder = new PropertyChangedNotifier();
        forwarder.Owner = this;
        forwarder.Sender = sender;
        forwarder.ChangedArgs = e;
        // When called off the UI thread, the same arguments are posted through the forwarder and
        // this call returns without touching any control.
        if (NeedsInvoke())
        {
            BeginInvokeDelegate(this, new Action(forwarder.NotifyPropertyChanged));
            return;
        }
        // Each branch refreshes only the control for the named property, reading the current value
        // from settings rather than from the event arguments.
        string propertyName = GetPropertyName(forwarder.ChangedArgs);
        if (StringsEqual(propertyName, Module.r<string>(-347310232)))
        {
            SetChecked(activeCheckBox, settings.Enabled);
        }
        else if (StringsEqual(propertyName, Module.t<string>(-2051366387)))
        {
            SetChecked(stickyCheckBox, settings.StickyRandomVoice);
        }
        else if (StringsEqual(propertyName, Module.p<string>(-1893014523)))
        {
            // FindIndex gives -1 when no profile matches, and that value is passed on unchanged.
            int index = profiles.ToList().FindIndex(forwarder.IsIgnoredProfileMatch);
            SetSelectedIndex(profileComboBox, index);
        }
        else if (StringsEqual(propertyName, Module.q<string>(38711539)))
        {
            SetChecked(enableCheck, settings.events.Speak);
        }
        else if (StringsEqual(propertyName, Module.s<string>(-1322232915)))
        {
            // Permissions is a flag set and each box mirrors one bit; for example, Moderator plus
            // Vip checks exactly those two boxes.
            SetChecked(permModeratorCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Moderator));
            SetChecked(permSubscriberCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Subscriber));
            SetChecked(permVipCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Vip));
            SetChecked(permRegularCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Regular));
            SetChecked(permViewerCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Viewer));
        }
    }

    private void OnComboKeyDown(object sender, KeyEventArgs e)
    {
        ComboBox comboBox = sender as ComboBox;
        if (comboBox != null)
        {
            // Any key press closes the open drop-down list.
            SetComboBoxDroppedDown(comboBox, false);
        }
    }

    private void SelectVoiceById(ComboBox comboBox, Guid? voiceId)
    {
        IgnoredVoiceFilter matcher = new IgnoredVoiceFilter();
        matcher.ProfileId = voiceId;
        // The index is computed before the combo is rebound, against the same speakerItems list
        // that becomes its data source.
        int index = speakerItems.ToList().FindIndex(matcher.IsIgnoredVoice);
        // A fresh BindingContext gives this combo its own currency manager, so its selection is
        // not shared with other combos bound to speakerItems.
        SetControlBindingContext(comboBox, CreateBindingContext());
        SetComboBoxDataSource(comboBox, speakerItems);
        SetSelectedIndex(comboBox, index);
    }

    private void ReloadVoiceCombo(ComboBox comboBox)
    {
        SetControlBindingContext(comboBox, CreateBindingContext());
        SetComboBoxDataSource(comboBox, speakerItems);
    }

    private void ReloadSourceCombo(ComboBox comboBox)
    {
        SetControlBindingContext(comboBox, CreateBindingContext());
        SetComboBoxDataSource(comboBox, voiceList);
    }

    private void AdjustDropDownWidth(object sender, EventArgs e)
    {
        ComboBox comboBox = sender as ComboBox;
        // Ends up as the widest item text; for example, items measuring 120 and 180 give 180, plus
        // the scroll bar width for the final drop-down width.
        int maxWidth = 0;
        IEnumerator enumerator = GetComboBoxEnumerator(GetComboBoxItems(comboBox));
        try
        {
            while (MoveNext(enumerator))
            {
                object item = GetCurrent(enumerator);
                Size size = MeasureTextSize(GetListItemText(comboBox, item), GetControlFont(comboBox));
                int width = size.Width;
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }
        }
        finally
        {
            // Non-generic enumerators need not be disposable, so Dispose is called only when the
            // cast succeeds.
            IDisposable disposable = enumerator as IDisposable;
            if (disposable != null)
            {
                DisposeObject(disposable);
            }
        }
        // An empty list leaves maxWidth at 0, so the drop-down is only as wide as a scroll bar.
        SetComboBoxDropDownWidth(comboBox, maxWidth + GetVerticalScrollBarWidth());
    }

    private void RefreshSortedVoices(object sender, EventArgs e)
    {
        if (NeedsInvoke())
        {
            BeginInvokeDelegate(this, new EventHandler(RefreshSortedVoices), sender, e);
            return;
        }
        sortedVoices.Clear();
        // Keeps every device when showAllDevicesCheckBox is checked, otherwise only those with
        // SuppressSuffix set. It then orders by IsDeviceEnabled (false sorts before true) and then
        // by name. Both delegates are created once and cached in static fields.
        sortedVoices.AddRange(((IEnumerable<NamedItem>)GetRenderDevices(Provider)).Where(device => showAllDevicesCheckBox.Checked || device.SuppressSuffix)
            .OrderBy(DelegateCache.IsNotDisabledFilter ?? (DelegateCache.IsNotDisabledFilter = new Func<NamedItem, bool>(DelegateCache.Instance.IsDeviceEnabled)))
            .ThenBy(DelegateCache.NameTextSelector ?? (DelegateCache.NameTextSelector = new Func<NamedItem, string>(DelegateCache.Instance.GetDeviceName))));
        // Raises a reset on the binding so bound controls reread the rebuilt list.
        voiceList.ResetBindings();
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        bool dontAskAgain = false;
        // Asks only when there are no pending changes, confirmation is switched on and the user
        // started the close.
        if (!hasPendingChanges && settings.windowSettings.CloseConfirmation && GetCloseReason(e) == CloseReason.UserClosing)
        {
            MessageDialog messageBox = new MessageDialog();
            if (messageBox.ShowMessageWithCheckBox(this, ConcatenateStrings(Module.q<string>(1544959515), GetControlText(this)), ConcatenateStrings(Module.t<string>(1895491688), GetControlText(this)), Module.t<string>(-425776531), MessageBoxIcon.Exclamation, out dontAskAgain) == DialogResult.Cancel)
            {
                // Cancelling returns before any teardown, so the form stays fully wired and open.
                SetCancel(e, true);
                return;
            }
            // Ticking the dialog's check box turns future confirmations off.
            settings.windowSettings.CloseConfirmation = !dontAskAgain;
        }
        LogInformation(Module.s<string>(921574766));
        if (IsTimerEnabled(refreshTimer))
        {
            StopElapsedTimer(refreshTimer);
            RemoveTimerElapsed(refreshTimer, new ElapsedEventHandler(OnRefreshTimerElapsed));
        }
        // Detaching these handlers stops the shared event sources and clients from calling into
        // this form once it has closed.
        voiceEntries.CollectionChanged -= OnVoicesChanged;
        UnwireEvents();
        EventSource.SpeechRendered -= ScheduleVoiceUpdate;
        EventSource.SpeechQueued -= ScheduleSpeakerRefresh;
        EventSource.SpeechFailed -= LogSelection;
        EventSource.SpeechStarted -= OnItemSelected;
        EventSource.StateChanged -= OnStateChanged;
        EventSource.ErrorOccurred -= LogMessage;
        streamlabsClient.LogEntryAdded -= LogPair;
        UnsubscribeFromStreamlabsEvents();
        UnsubscribeFromStreamElementsEvents();
        UnsubscribeFromCloudEvents();
    }
}

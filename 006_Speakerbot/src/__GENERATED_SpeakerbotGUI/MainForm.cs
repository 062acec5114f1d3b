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
    private int retryCount;

    private int lastVoiceIndex;

    private int pendingLoads;

    private int dropDownWidth;

    private readonly object selectedVoice = new object();

    private readonly object selectedSpeaker = new object();

    private readonly List<object> statusItems = new List<object>();

    private readonly List<AudioDeviceInfo> filteredVoices = new List<AudioDeviceInfo>();

    private readonly ObservableCollection<LogEntry> voiceEntries = new ObservableCollection<LogEntry>();

    private readonly object pendingSelection = new object();

    private readonly BindingList<SpeakerItem> speakerItems = new BindingList<SpeakerItem>();

    private readonly BindingList<VoiceType> voiceTypes = new BindingList<VoiceType>();

    private readonly List<AudioDeviceInfo> sortedVoices = new List<AudioDeviceInfo>();

    private readonly BindingList<AudioSession> channels = new BindingList<AudioSession>();

    private readonly BindingList<ReportBase> presets = new BindingList<ReportBase>();

    private Timer refreshTimer;

    private readonly object loadLock = new object();

    private readonly BindingList<ProfileItem> profiles = new BindingList<ProfileItem>();

    protected override void OnLoad(EventArgs e)
    {
        TreeNode node = null;
        base.OnLoad(e);
        GetWindowHandle();
        SetControlFont(logTreeView, GetMessageBoxFont());
        IEnumerator<LogEntry> enumerator = voiceEntries.GetEnumerator();
        try
        {
            while (MoveNext(enumerator))
            {
                node = CreateTreeNode(enumerator.Current.FormattedMessage);
                SetNodeBackColor(node, (GetTreeNodeCount(GetNodes(logTreeView)) % 2 == 1) ? grayBackground : GetNodeBackColor(node));
                AddTreeNode(GetNodes(logTreeView), node);
                EnsureNodeVisible(node);
            }
        }
        finally
        {
            if (enumerator != null)
            {
                DisposeObject(enumerator);
            }
        }
        voiceEntries.CollectionChanged += OnVoicesChanged;
        BeginInvokeDelegate(this, new Action(InitializeView));
        RunTaskAsync(new Func<Task>(RunSpeakLoopAsync));
        if (AppSettings.StartupOptions.AutoConnect)
        {
            BeginInvokeDelegate(this, new Action(OnSaveClicked));
        }
        if (settings.Connection.AutoConnect)
        {
            BeginInvokeDelegate(this, new Action(OnPauseClicked));
        }
        RunTaskAsync(new Func<Task>(RunResetAsync));
    }

    private void AddStatusLabel(object sender, string text)
    {
        RemoveToolStripItem(GetToolStripItems(statusStrip), statusLabel);
        if (!IsNullOrEmptyText(text))
        {
            statusLabel = CreateToolStripLabel(ConcatTwoStrings(Module.p<string>(1263060224), text));
            SetToolStripItemAlignment(statusLabel, ToolStripItemAlignment.Right);
            SetToolStripItemPadding(statusLabel, new Padding(0, 0, 10, 0));
            AddToolStripItem(GetToolStripItems(statusStrip), statusLabel);
        }
    }

    private void OnVoicesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        CollectionTreeSync sync = new CollectionTreeSync();
        sync.ChangeArgs = e;
        sync.Owner = this;
        BeginInvokeDelegate(this, new Action(sync.AddNewNodes));
    }

    private void OnSettingChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyChangedForwarder forwarder = new PropertyChangedForwarder();
        forwarder.Host = this;
        forwarder.Sender = sender;
        forwarder.Args = e;
        if (NeedsInvoke())
        {
            BeginInvokeDelegate(this, new Action(forwarder.Forward));
            return;
        }
        string propertyName = GetChangedPropertyName(forwarder.Args);
        if (IsSameText(propertyName, Module.r<string>(-347310232)))
        {
            SetChecked(activeCheckBox, settings.Enabled);
        }
        else if (IsSameText(propertyName, Module.t<string>(-2051366387)))
        {
            SetChecked(stickyCheckBox, settings.StickyRandomVoice);
        }
        else if (IsSameText(propertyName, Module.p<string>(-1893014523)))
        {
            int index = profiles.ToList().FindIndex(forwarder.MatchesIgnoredProfile);
            SetSelectedIndex(profileComboBox, index);
        }
        else if (IsSameText(propertyName, Module.q<string>(38711539)))
        {
            SetChecked(enableCheck, settings.Speech.Speak);
        }
        else if (IsSameText(propertyName, Module.s<string>(-1322232915)))
        {
            SetChecked(moderatorCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Moderator));
            SetChecked(subscriberCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Subscriber));
            SetChecked(vipCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Vip));
            SetChecked(regularCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Regular));
            SetChecked(viewerCheckBox, HasEnumFlag(settings.Permissions, UserRoles.Viewer));
        }
    }

    private void OnComboKeyDown(object sender, KeyEventArgs e)
    {
        ComboBox comboBox = sender as ComboBox;
        if (comboBox != null)
        {
            SetComboBoxDroppedDown(comboBox, false);
        }
    }

    private void SelectVoiceById(ComboBox comboBox, Guid? voiceId)
    {
        VoiceIdMatcher matcher = new VoiceIdMatcher();
        matcher.VoiceId = voiceId;
        int index = speakerItems.ToList().FindIndex(matcher.MatchesVoiceId);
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
        SetComboBoxDataSource(comboBox, sourceItems);
    }

    private void AdjustDropDownWidth(object sender, EventArgs e)
    {
        ComboBox comboBox = sender as ComboBox;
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
            IDisposable disposable = enumerator as IDisposable;
            if (disposable != null)
            {
                DisposeObject(disposable);
            }
        }
        SetComboBoxDropDownWidth(comboBox, maxWidth + GetVerticalScrollBarWidth());
    }

    private void RefreshSortedVoices(object sender, EventArgs e)
    {
        filteredVoices.Clear();
        sortedVoices.AddRange(((IEnumerable<AudioDeviceInfo>)GetRecordItems(Provider))
            .OrderBy(DelegateCache.IsNotMutedFilter ?? (DelegateCache.IsNotMutedFilter = new Func<AudioDeviceInfo, bool>(DelegateCache.Instance.IsNotMuted)))
            .ThenBy(DelegateCache.CaptionSelector ?? (DelegateCache.CaptionSelector = new Func<AudioDeviceInfo, string>(DelegateCache.Instance.GetCaption))));
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        bool dontAskAgain = false;
        if (settings.General.CloseConfirmation && GetCloseReason(e) == CloseReason.UserClosing)
        {
            MessageBoxForm messageBox = new MessageBoxForm();
            if (messageBox.ShowMessageWithCheckBox(this, ConcatTwoStrings(Module.q<string>(1544959515), GetControlText(this)), ConcatTwoStrings(Module.t<string>(1895491688), GetControlText(this)), Module.t<string>(-425776531), MessageBoxIcon.Exclamation, out dontAskAgain) == DialogResult.Cancel)
            {
                SetCancelFlag(e, true);
                return;
            }
            settings.General.CloseConfirmation = !dontAskAgain;
        }
        LogInformation(Module.s<string>(921574766));
        if (IsTimerEnabled(refreshTimer))
        {
            StopElapsedTimer(refreshTimer);
            UnbindTimerElapsed(refreshTimer, new ElapsedEventHandler(OnRefreshTimerElapsed));
        }
        voiceEntries.CollectionChanged -= OnVoicesChanged;
        UnwireEvents();
        EventSource.VoiceUpdated -= ScheduleVoiceUpdate;
        EventSource.SpeakerRefreshRequested -= ScheduleSpeakerRefresh;
        EventSource.SelectionLogged -= LogSelection;
        EventSource.ItemSelected -= OnItemSelected;
        EventSource.StateChanged -= OnStateChanged;
        EventSource.MessageLogged -= LogMessage;
        JobRunner.PairReported -= LogPair;
        UnsubscribeFromConnectionEvents();
        UnsubscribeFromEvents();
        UnsubscribeFromViewEvents();
    }
}

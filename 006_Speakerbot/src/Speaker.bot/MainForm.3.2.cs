using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Serilog;
using Serilog.Events;
using Speaker.Enums;

public partial class MainForm : Form
{
    public MainForm
    (
        System.IServiceProvider serviceProvider,
      TtsSettings    settings,
      TokenStore2            tokenStore,
                          ViewerRegistry   catalog,
        SpeakerPersistence     deviceRegistry,
     VoiceHistory       pastVoiceTracker,
            UsageTracker     usageTracker,
             SpeechService    eventSource,
                              PageLoader   source,
          BotWebSocketClient       webSocketClient,
         DeviceNotifier   provider,
          SocketBridge       socketBridge,
      ServiceLocator            controllerFactory,
           SyncClient   syncClient
    )
    {
        retryCount = 5;
        lastVoiceIndex = 5;
        pendingLoads = 5;
        dropDownWidth = 5;
        selectedVoice = CreateObject();
        selectedSpeaker = CreateObject();
        statusItems = new List<object>();
        filteredVoices = new List<NamedItem>();
        voiceEntries = new ObservableCollection<LogEntry>();
        pendingSelection = CreateObject();
        speakerItems = new BindingList<SelectedSpeakerSettings>();
        voiceTypes = new BindingList<VoiceType>();
        sortedVoices = new List<NamedItem>();
        channels = new BindingList<AudioSession>();
        presets = new BindingList<ReportBase>();
        refreshTimer = CreateTimersTimer();
        loadLock = CreateObject();
        profiles = new BindingList<AudioDeviceLocalViewModel>();
        InitializeComponent();
        {
            this.serviceProvider = serviceProvider;
            this.settings = settings;
            this.tokenStore = tokenStore;
            Catalog = catalog;
            this.deviceRegistry = deviceRegistry;
            this.pastVoiceTracker = pastVoiceTracker;
            this.usageTracker = usageTracker;
            EventSource = eventSource;
            this.source = source;
            this.webSocketClient = webSocketClient;
            Provider = provider;
            this.socketBridge = socketBridge;
            this.controllerFactory = controllerFactory;
            this.syncClient = syncClient;
        }
        Text = string.Format(Module.s<string>(911864893), Program.AssemblyNameText, this.settings.InstanceName, Program.CurrentVersion);
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        logLevelComboBox.Items.Add(LogEventLevel.Information);
        logLevelComboBox.Items.Add(LogEventLevel.Debug);
        logLevelComboBox.Items.Add(LogEventLevel.Verbose);
        logLevelComboBox.SelectedItem = this.settings.LogLevel;
        logLevelComboBox.SelectedIndexChanged += OnLogLevelChanged;
        modeComboBox.SelectedIndex = 0;
        mainTabControl.TabPages.Remove(hiddenTabPage);
        this.settings.PropertyChanged += OnSettingChanged;
        sessionListBox.DataSource = channels;
        speakerListBox.DataSource = presets;
        Serilog.Log.Information(Module.s<string>(-1826251218));
        EventSource.Completed += ScheduleVoiceUpdate;
        EventSource.Queued += ScheduleSpeakerRefresh;
        EventSource.Finished += LogSelection;
        EventSource.Speaking += OnItemSelected;
        EventSource.StateChanged += OnStateChanged;
        EventSource.ErrorOccurred += LogMessage;
        EventSource.Release();
        BindSettings();
        InitializeLayout();
        SubscribeToConnectionEvents();
        SubscribeToEvents();
        SubscribeToViewEvents();
        BindControls3();
        Serilog.Log.Information(Module.t<string>(-1703797245));
        speakerItems.Add(new SelectedSpeakerSettings { SnapshotName = Module.t<string>(153865425), SnapshotAudioDevice = null });
        foreach (var dat in this.deviceRegistry.Speakers)
        {
            speakerItems.Add(new SelectedSpeakerSettings(dat));
            deviceListView.Items.Add(new DeviceListItem(dat));
        }
        this.deviceRegistry.SpeakerAdded += OnDeviceItemChecked;
        UpdateDeviceSelection();
        BindControls2();
        List<ListViewItem> itms = new List<ListViewItem>();
        foreach (var c in this.settings.customCommands.Commands)
        {
            itms.Add(new VoiceItemView(c));
        }
        entryList.Items.AddRange(itms.ToArray());
        moderatorCheckBox.Tag = UserRoles.Moderator;
        subscriberCheckBox.Tag = UserRoles.Subscriber;
        vipCheckBox.Tag = UserRoles.Vip;
        regularCheckBox.Tag = UserRoles.Regular;
        viewerCheckBox.Tag = UserRoles.Viewer;
        moderatorCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Moderator) == UserRoles.Moderator);
        subscriberCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Subscriber) == UserRoles.Subscriber);
        vipCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Vip) == UserRoles.Vip);
        regularCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Regular) == UserRoles.Regular);
        viewerCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Viewer) == UserRoles.Viewer);
        ReloadVoiceCombo(voiceComboBox);
        voiceComboBox.KeyDown += OnComboKeyDown;
        voiceComboBox.DropDown += AdjustDropDownWidth;
        voiceComboBox.SelectedIndexChanged += OnVoiceComboSelectionChanged;
        awsAccessKeyTextBox.Text = this.settings.textToSpeech.AwsAccessKeyId;
        awsSecretKeyTextBox.Text = this.settings.textToSpeech.AwsSecretAccessKey;
        googleJsonTextBox.Text = this.settings.textToSpeech.GoogleJsonConfig;
        watsonServiceFileTextBox.Text = this.settings.textToSpeech.WatsonServiceFile;
        secretTextBox.Text = this.settings.textToSpeech.AzureSubscriptionKey;
        azureRegionTextBox.Text = this.settings.textToSpeech.AzureServiceRegion;
        acapelaUsernameTextBox.Text = this.settings.textToSpeech.AcapelaUsername;
        acapelaPasswordTextBox.Text = this.settings.textToSpeech.AcapelaPassword;
        allaVelUsernameTextBox.Text = this.settings.textToSpeech.AllaVelUsername;
        allaVelPasswordTextBox.Text = this.settings.textToSpeech.AllaVelPassword;
        mideMexClientTextBox.Text = this.settings.textToSpeech.MideMexClient;
        mideMexSecretTextBox.Text = this.settings.textToSpeech.MideMexSecret;
        mideMexQualityTextBox.Text = this.settings.textToSpeech.MideMexMinimumQuality.ToString();
        talteNoApiKeyTextBox.Text = this.settings.textToSpeech.TalteNoApiKey;
        talteNoUserIdTextBox.Text = this.settings.textToSpeech.TalteNoUserId;
        acapelaLoginButton.Click += OnAcapelaLoginClick;
        acapelaUsernameTextBox.TextChanged += OnAcapelaUsernameChanged;
        acapelaPasswordTextBox.TextChanged += OnAcapelaPasswordChanged;
        allaVelLoginButton.Click += OnAllaVelLoginClick;
        allaVelUsernameTextBox.TextChanged += OnAllaVelUsernameChanged;
        allaVelPasswordTextBox.TextChanged += OnAllaVelPasswordChanged;
        mideMexLoginButton.Click += OnMideMexLoginClick;
        mideMexClientTextBox.TextChanged += OnMideMexClientChanged;
        mideMexSecretTextBox.TextChanged += OnMideMexSecretChanged;
        mideMexQualityTextBox.KeyPress += OnMideMexQualityKeyPress;
        mideMexQualityTextBox.TextChanged += OnMideMexQualityChanged;
        talteNoLoginButton.Click += OnTalteNoLoginClick;
        talteNoUserIdTextBox.TextChanged += OnTalteNoUserIdChanged;
        talteNoApiKeyTextBox.TextChanged += OnTalteNoApiKeyChanged;
        EventSource.VoicesUpdated += RefreshSpeakers;
        EventSource.VoicesReloaded += LoadVoices;
        RefreshSpeakers(null, EventArgs.Empty);
        voiceButtons = new Dictionary<VoiceType, Button>()
        {
            {VoiceType.MALE1, male1Button},
            {VoiceType.FEMALE1, female1Button},
            {VoiceType.FEMALE2, female2Button},
            {VoiceType.FEMALE3, female3Button},
            {VoiceType.FEMALE4, female4Button},
            {VoiceType.FEMALE5, female5Button},
            {VoiceType.FEMALE6, female6Button},
            {VoiceType.FEMALE7, female7Button},
            {VoiceType.MALE2, male2Button},
        };
        voiceList = new BindingList<NamedItem>(sortedVoices);
        sortedVoices.AddRange(GetProfileRecords(Provider).OrderBy(v => !v.SuppressSuffix).ThenBy(v => v.Name));
        SubscribeProfilesChanged(Provider, RefreshSortedVoices);
        ConfigureDeviceCombo(outputDeviceComboBox);
        OnShowAllDevicesChanged(null, EventArgs.Empty);
        var ndx = sortedVoices.FindIndex(IsSameDevice);
        if (ndx < 0)
        {
            ndx = 0;
        }
        outputDeviceComboBox.SelectedIndex = ndx;
        outputDeviceComboBox.SelectedIndexChanged += OnOutputDeviceChanged;
        outputDeviceComboBox.DropDown += AdjustDropDownWidth;
        showAllDevicesCheckBox.Click += OnShowAllDevicesChanged;
        foreach (var reward in this.settings.channelPoints.Rewards)
        {
            var model = new SpeechListViewItem(reward);
            eventList.Items.Add(model);
        }
        ReloadVoiceCombo(profileCombo);
        profileCombo.KeyDown += OnComboKeyDown;
        profileCombo.DropDown += AdjustDropDownWidth;
        profileCombo.SelectedIndexChanged += OnVoiceChanged;
        InitializeTray();
        InitializeForm();
        PopulateProfiles();
        InitializeControls();
        volumeTrackBar.Value = (int)(this.settings.Volume * 100f);
        openMenuItem.Click += OnOpenClick;
        exitMenuItem.Click += OnExitClick;
        trayOpenMenuItem.Click += OnOpenClick;
        trayExitMenuItem.Click += OnExitClick;
        optionsMenuItem.Click += OnOptionsClick;
        startMenuItem.Click += OnStartClickedAsync;
        helpMenuItem1.Click += OnHelpMenuItem1Click;
        helpMenuItem2.Click += OnHelpMenuItem2Click;
        helpMenuItem3.Click += OnHelpMenuItem3Click;
        helpMenuItem4.Click += OnHelpMenuItem4Click;
        helpMenuItem5.Click += OnHelpMenuItem5Click;
        refreshTimer.AutoReset = false;
        refreshTimer.Interval = System.TimeSpan.FromHours(12).TotalMilliseconds;
        refreshTimer.Elapsed += OnRefreshTimerElapsed;
    }
}

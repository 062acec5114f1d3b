/*
 * Builds the main window: it stores the injected services, creates the bound collections and a
 * timer, and then connects speech-service events, voice-provider credentials, audio devices,
 * custom-command permissions and channel-point rewards to the controls. Collections are created
 * before InitializeComponent. Services are assigned before anything reads this.settings or
 * EventSource. For the log-level, voice, reward-voice and output-device combo boxes, the initial
 * items or selection are set before their change handlers are attached. The refresh timer is
 * configured last as a one-shot with a twelve-hour interval, and nothing here starts it.
 */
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
          EventBridge       streamlabsClient,
         DeviceNotifier   provider,
          DonationSpeechClient       streamElementsClient,
      ServiceLocator            controllerFactory,
           BotWebSocketHost   syncClient,
           StreamerBotClient   streamerBotClient
    )
    {
        // Fields get their starting values before InitializeComponent, so every collection exists
        // when controls are created and bound further down.
        pubSubCountdownSeconds = 5;
        eventSubCountdownSeconds = 5;
        chatCountdownSeconds = 5;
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
        // Creates the designer controls; every control reference below relies on this having run
        // first.
        InitializeComponent();
        {
            // These assignments must come before the title line, which reads
            // this.settings.InstanceName.
            this.serviceProvider = serviceProvider;
            this.settings = settings;
            this.tokenStore = tokenStore;
            Catalog = catalog;
            this.deviceRegistry = deviceRegistry;
            this.pastVoiceTracker = pastVoiceTracker;
            this.usageTracker = usageTracker;
            EventSource = eventSource;
            this.source = source;
            this.streamlabsClient = streamlabsClient;
            Provider = provider;
            this.streamElementsClient = streamElementsClient;
            this.controllerFactory = controllerFactory;
            this.syncClient = syncClient;
            this.streamerBotClient = streamerBotClient;
        }
        // The title is built from a stored format string, with the assembly name, instance name
        // and current version as its three arguments.
        Text = string.Format(Module.s<string>(911864893), Program.AssemblyNameText, this.settings.InstanceName, Program.CurrentVersion);
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        // Only these three levels are offered. SelectedItem is set before OnLogLevelChanged is
        // attached, so restoring the saved level does not raise it.
        logLevelComboBox.Items.Add(LogEventLevel.Information);
        logLevelComboBox.Items.Add(LogEventLevel.Debug);
        logLevelComboBox.Items.Add(LogEventLevel.Verbose);
        logLevelComboBox.SelectedItem = this.settings.LogLevel;
        logLevelComboBox.SelectedIndexChanged += OnLogLevelChanged;
        modeComboBox.SelectedIndex = 0;
        // The designer creates this tab page, but it is taken out of the tab control, so it is not
        // shown at startup.
        mainTabControl.TabPages.Remove(hiddenTabPage);
        this.settings.PropertyChanged += OnSettingChanged;
        // Both list boxes are bound to BindingLists, so later changes to channels or presets reach
        // the controls without a manual refresh.
        sessionListBox.DataSource = channels;
        spokenListBox.DataSource = presets;
        Serilog.Log.Information(Module.s<string>(-1826251218));
        // The speech-service handlers are attached before ConnectEngines runs, so events raised
        // while engines connect already reach the form.
        EventSource.SpeechRendered += ScheduleVoiceUpdate;
        EventSource.SpeechQueued += ScheduleSpeakerRefresh;
        EventSource.SpeechFailed += LogSelection;
        EventSource.SpeechStarted += OnItemSelected;
        EventSource.StateChanged += OnStateChanged;
        EventSource.ErrorOccurred += LogMessage;
        EventSource.ConnectEngines();
        InitializeLayout();
        SubscribeToStreamlabsEvents();
        SubscribeToStreamElementsEvents();
        SubscribeToCloudEvents();
        BindControls3();
        Serilog.Log.Information(Module.t<string>(-1703797245));
        // speakerItems always begins with one entry whose SnapshotAudioDevice is null, followed by
        // one entry per registered speaker. Real speakers are therefore offset by one: registry
        // speaker 0 sits at speakerItems index 1.
        speakerItems.Add(new SelectedSpeakerSettings { SnapshotName = Module.t<string>(153865425), SnapshotAudioDevice = null });
        foreach (var dat in this.deviceRegistry.Speakers)
        {
            speakerItems.Add(new SelectedSpeakerSettings(dat));
            deviceListView.Items.Add(new DeviceListItem(dat));
        }
        // Speakers already present are added by the loop above, and speakers registered later are
        // added only through this handler.
        this.deviceRegistry.SpeakerAdded += OnDeviceItemChecked;
        BindSettings();
        BindControls2();
        // Command views are collected first and then added to the list in a single AddRange call.
        List<ListViewItem> itms = new List<ListViewItem>();
        foreach (var c in this.settings.customCommands.Commands)
        {
            itms.Add(new VoiceItemView(c));
        }
        entryList.Items.AddRange(itms.ToArray());
        // Each role checkbox carries in its Tag the UserRoles flag it represents.
        moderatorCheckBox.Tag = UserRoles.Moderator;
        subscriberCheckBox.Tag = UserRoles.Subscriber;
        vipCheckBox.Tag = UserRoles.Vip;
        regularCheckBox.Tag = UserRoles.Regular;
        viewerCheckBox.Tag = UserRoles.Viewer;
        // Permissions is a flags value, and each box is checked when its bit is set. For example,
        // Moderator | Vip checks only the moderator and VIP boxes.
        moderatorCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Moderator) == UserRoles.Moderator);
        subscriberCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Subscriber) == UserRoles.Subscriber);
        vipCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Vip) == UserRoles.Vip);
        regularCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Regular) == UserRoles.Regular);
        viewerCheckBox.Checked = ((this.settings.customCommands.Permissions & UserRoles.Viewer) == UserRoles.Viewer);
        ReloadVoiceCombo(voiceComboBox);
        voiceComboBox.KeyDown += OnComboKeyDown;
        voiceComboBox.DropDown += AdjustDropDownWidth;
        voiceComboBox.SelectedIndexChanged += VoiceComboBox_SelectedIndexChanged;
        // Saved credentials fill the text boxes before their TextChanged handlers are attached
        // below, so loading them does not raise those handlers.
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
        elevenLabsApiKeyTextBox.Text = this.settings.textToSpeech.ElevenLabsApiKey;
        // Login buttons use anonymous delegates that ignore sender and event args and call the
        // provider method directly.
        acapelaLoginButton.Click += delegate { AcapelaLogin(); };
        acapelaUsernameTextBox.TextChanged += AcapelaUsernameTextBox_TextChanged;
        acapelaPasswordTextBox.TextChanged += acapelaPasswordTextBox_TextChanged;
        allaVelLoginButton.Click += delegate { AllaVelLogin(); };
        allaVelUsernameTextBox.TextChanged += allaVelUsernameTextBox_TextChanged;
        allaVelPasswordTextBox.TextChanged += allaVelPasswordTextBox_TextChanged;
        mideMexLoginButton.Click += delegate { AddMideMexVoice(); };
        mideMexClientTextBox.TextChanged += mideMexClientTextBox_TextChanged;
        mideMexSecretTextBox.TextChanged += mideMexSecretTextBox_TextChanged;
        // The quality box gets a KeyPress filter in addition to its TextChanged handler, because
        // its value is stored as a number.
        mideMexQualityTextBox.KeyPress += numericTextBox_KeyPress;
        mideMexQualityTextBox.TextChanged += mideMexMinimumQualityTextBox_TextChanged;
        talteNoLoginButton.Click += delegate { AddTalteNoVoice(); };
        talteNoUserIdTextBox.TextChanged += talteNoUserIdTextBox_TextChanged;
        talteNoApiKeyTextBox.TextChanged += talteNoApiKeyTextBox_TextChanged;
        // These handlers cover later loads and starts. The direct call below with a null sender
        // brings the speaker list up to date for the current state.
        EventSource.VoicesLoaded += RefreshSpeakers;
        EventSource.Started += LoadVoices;
        RefreshSpeakers(null, EventArgs.Empty);
        // Maps each of the ten voice providers to the button that adds or connects it.
        voiceButtons = new Dictionary<VoiceType, Button>()
        {
            {VoiceType.Windows, addSapiButton},
            {VoiceType.Amazon, awsLoginButton},
            {VoiceType.Google, addGoogleButton},
            {VoiceType.IBM_Watson, addWatsonButton},
            {VoiceType.Azure, addAzureButton},
            {VoiceType.Acapela, acapelaLoginButton},
            {VoiceType.AllaVel, allaVelLoginButton},
            {VoiceType.MideMex, mideMexLoginButton},
            {VoiceType.TalteNo, talteNoLoginButton},
            {VoiceType.ElevenLabs, elevenLabsConnectButton},
        };
        // Called directly with a null sender, like RefreshSpeakers above, to load voices at
        // construction time.
        LoadVoices(null, EventArgs.Empty);
        // voiceList wraps sortedVoices rather than copying it, so the devices added on the next
        // line are visible through it.
        voiceList = new BindingList<NamedItem>(sortedVoices);
        // Devices with SuppressSuffix set sort first, because false orders before true on the
        // negated key, and name is the tiebreaker. For example, {B, false} and {A, true} become A,
        // B.
        sortedVoices.AddRange(GetRenderDevices(Provider).OrderBy(v => !v.SuppressSuffix).ThenBy(v => v.Name));
        SubscribeDevicesChanged(Provider, RefreshSortedVoices);
        SetComboBoxDataSource(outputDeviceComboBox, voiceList);
        RefreshSortedVoices(null, EventArgs.Empty);
        // Selects the device that IsSameDevice matches and falls back to the first entry when none
        // matches.
        var ndx = sortedVoices.FindIndex(IsSameDevice);
        if (ndx < 0)
        {
            ndx = 0;
        }
        outputDeviceComboBox.SelectedIndex = ndx;
        // The selection handler is attached only after the initial index is set, so the startup
        // choice does not raise it.
        outputDeviceComboBox.SelectedIndexChanged += deviceComboBox_SelectedIndexChanged;
        outputDeviceComboBox.DropDown += AdjustDropDownWidth;
        // The show-all checkbox reuses RefreshSortedVoices, the same handler used for
        // device-change notifications.
        showAllDevicesCheckBox.Click += RefreshSortedVoices;
        foreach (var reward in this.settings.channelPoints.Rewards)
        {
            var model = new SpeechListViewItem(reward);
            rewardListView.Items.Add(model);
        }
        // Refills the reward voice combo box before attaching OnVoiceChanged, so the initial fill
        // does not raise it.
        ReloadVoiceCombo(rewardVoiceCombo);
        rewardVoiceCombo.KeyDown += OnComboKeyDown;
        rewardVoiceCombo.DropDown += AdjustDropDownWidth;
        rewardVoiceCombo.SelectedIndexChanged += OnVoiceChanged;
        InitializeTray();
        InitializeViewerList();
        InitializeForm();
        PopulateProfiles();
        InitializeControls();
        // Volume is stored as a fraction and the track bar as a percentage, and the int cast
        // truncates: 0.755 becomes 75.
        volumeTrackBar.Value = (int)(this.settings.Volume * 100f);
        openMenuItem.Click += OnShowMenuClick;
        exitMenuItem.Click += OnExitMenuClick;
        trayOpenMenuItem.Click += OnShowMenuClick;
        trayExitMenuItem.Click += OnExitMenuClick;
        checkForUpdatesMenuItem.Click += OnCheckForUpdatesClick;
        startMenuItem.Click += OnStartClickedAsync;
        helpMenuItem5.Click += DelegateCache.Instance.OpenSourceDirectory;
        // With AutoReset false, Elapsed fires once per Start. Twelve hours is 43,200,000
        // milliseconds.
        refreshTimer.AutoReset = false;
        refreshTimer.Interval = System.TimeSpan.FromHours(12).TotalMilliseconds;
        refreshTimer.Elapsed += OnRefreshTimerElapsed;
    }
}

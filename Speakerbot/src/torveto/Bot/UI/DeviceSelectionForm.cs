public partial class DeviceSelectionForm : System.Windows.Forms.Form
{
    private readonly SpeechService _speechService;
    private readonly TtsSettings _settings;
    private readonly SpeakerPersistence _presetStore;
    private readonly System.Collections.Generic.List<object> _voices = new();
    private readonly System.ComponentModel.BindingList<object> _voiceBinding;

    private Viewer? _viewer = null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public DeviceSelectionForm(SpeechService speechService, TtsSettings settings, SpeakerPersistence presetStore)
    {
        // InitializeComponent must run first, because every line below reads or wires controls
        // that it creates.
        InitializeComponent();
        _speechService = speechService;
        _settings = settings;
        _presetStore = presetStore;
        // These subscriptions keep the status label, history list and voice list in step with the
        // speech service while the form exists.
        _speechService.SpeechStarted += OnSpeechPlaying;
        _speechService.SpeechFinished += OnSpeechFinished;
        _speechService.VoicesLoaded += RefreshVoiceList;
        // Index 0 always holds this non-voice entry, so an item that is not a VoiceInfo means no
        // specific voice was chosen.
        _voices.Add(Module.p<string>(1002699618));
        // The binding list wraps _voices, so RefreshVoiceList can change the list in place and
        // then have the combo box re-read it.
        _voiceBinding = new(_voices);
        _voiceComboBox.DataSource = _voiceBinding;
        RefreshVoiceList(null, System.EventArgs.Empty);
        // Subscribed only after construction, so the handler runs for later changes such as
        // dragging the slider or Reset.
        _pitchTrackBar.ValueChanged += PitchTrackBar_ValueChanged;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PitchTrackBar_ValueChanged(object? sender, System.EventArgs e)
    {
        // The slider's 0–200 range maps to 0.0–2.0; for example, 150 gives 1.5.
        float pitch = _pitchTrackBar.Value / 100.0f;
        _pitchValueLabel.Text = string.Format(Module.q<string>(-1954236574), pitch);
    }

    /// <summary>
    /// Each read builds a new VoicePreset from the current control values, falling back to a fixed
    /// name when the first entry is selected.
    /// </summary>
    public VoicePreset CurrentConfig
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get => new VoicePreset
        {
            Name = _voiceComboBox.SelectedItem is VoiceInfo voiceInfo ? voiceInfo.Name : Module.r<string>(1715707841),
            Rate = InvariantDoubleExtensions.ToInvariantDouble(_rateTextBox.Text),
            Volume = (float)InvariantDoubleExtensions.ToInvariantDouble(_volumeTextBox.Text),
            Pitch = _pitchTrackBar.Value / 100.0f
        };
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool ShowDialogFor(System.Windows.Forms.Form owner, Viewer viewer)
    {
        Owner = owner;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        _viewer = viewer;
        Text = Module.s<string>(16513842) + viewer.Display + Module.q<string>(-1251251355);
        _okButton.Text = Module.s<string>(16513842) + viewer.Display + Module.r<string>(1896822454);
        // Any result other than OK, including Cancel or Escape through CancelButton, returns false
        // and stores nothing.
        if (ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
        {
            return false;
        }

        if (CurrentConfig == null)
        {
            return false;
        }

        // The speaker must be added first, because its Id is assigned to the viewer before the
        // voice settings are attached to it.
        DeviceModel profile = _presetStore.AddSpeaker(Module.q<string>(1903710616) + viewer.Name);
        viewer.Voice = profile.Id;
        _presetStore.AddVoice(profile, CurrentConfig);
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RefreshVoiceList(object? sender, System.EventArgs e)
    {
        // The list is rebuilt from scratch with the non-voice entry first, so index 0 keeps its
        // meaning after every reload.
        _voices.Clear();
        _voices.Add(Module.p<string>(1002699618));
        _voices.AddRange(_speechService.Voices.ToArray());
        // Changing the wrapped List directly raises no change events, so ResetBindings is needed
        // to refresh the combo box.
        _voiceBinding.ResetBindings();
        // A count of 1 means only the non-voice entry is present, so testing stays off until at
        // least one real voice loads.
        _testButton.Enabled = _voices.Count > 1;
    }

    private void OnSpeechFinished(object sender, VoiceClip entry)
    {
        // BeginInvoke runs the update on the form's UI thread and needs a live handle, so events
        // arriving before the handle exists or after disposal are dropped.
        if (IsHandleCreated && !IsDisposed)
        {
            BeginInvoke(new System.Action(() =>
            {
                _statusLabel.Text = Module.s<string>(-1315497973);
                // Only clips whose Context is a TargetDisplay, the type built by the Test button,
                // go into the history list.
                if (entry.Context is TargetDisplay)
                {
                    _historyListBox.Items.Add(entry);
                }
            }));
        }
    }

    private void OnSpeechPlaying(object sender, VoiceClip entry)
    {
        if (IsHandleCreated && !IsDisposed)
        {
            BeginInvoke(new System.Action(() => _statusLabel.Text = string.Format(Module.s<string>(-606383287), entry)));
        }
    }

    private void HistoryListBox_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (_historyListBox.SelectedItem is VoiceClip entry)
        {
            _testTextBox.Text = entry.Text.Trim();
            _rateTextBox.Text = entry.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _volumeTextBox.Text = entry.Volume.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // FindString matches by prefix and returns -1 when nothing matches, and that value
            // clears the selection.
            int i = _voiceComboBox.FindString(entry.VoiceName);
            _voiceComboBox.SelectedIndex = i;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ResetButton_Click(object sender, System.EventArgs e)
    {
        _testTextBox.Text = Module.t<string>(683519157);
        _rateTextBox.Text = Module.t<string>(494904392);
        // Setting 100 (pitch 1.0) also fires PitchTrackBar_ValueChanged, which updates the pitch
        // label.
        _pitchTrackBar.Value = 100;
        _volumeTextBox.Text = Module.p<string>(-281347878);
        // Index 0 is the non-voice entry kept by RefreshVoiceList.
        _voiceComboBox.SelectedIndex = 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void TestButton_Click(object? sender, System.EventArgs e)
    {
        TargetDisplay request = new()
        {
            Target = new VoicePreset
            {
                Rate = InvariantDoubleExtensions.ToInvariantDouble(_rateTextBox.Text),
                Volume = (float)InvariantDoubleExtensions.ToInvariantDouble(_volumeTextBox.Text),
                Pitch = _pitchTrackBar.Value / 100.0f
            },
            Label = _testTextBox.Text
        };
        if (_voiceComboBox.SelectedItem is VoiceInfo voiceInfo)
        {
            request.Target.Name = voiceInfo.Name;
        }
        else
        {
            request.Target.Name = Module.t<string>(1661798637);
        }

        // The request is passed along as well, which is how a spoken test clip can come back as a
        // TargetDisplay context and be added to the history.
        _speechService.SpeakText(_testTextBox.Text, request.Target, _settings.textToSpeech.DeviceGuid, request);
    }
}

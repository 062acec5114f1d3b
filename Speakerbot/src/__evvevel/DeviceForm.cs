/*
 * A tool window where the user types a message, picks a voice and sets pitch, rate and volume,
 * then has the speech service speak it on the device named in the settings. The constructor
 * subscribes to three speech-service events. Started and completed notifications are handed to
 * small context objects and run through BeginInvoke, so the status label and history list are
 * changed on the form's UI thread. The voice list is rebuilt from the service whenever voices
 * change, with a placeholder string kept at index 0. Double-clicking a history entry copies its
 * text, pitch, rate and voice back into the inputs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class DeviceForm : Form
{
    private readonly SpeechService _speechService;

    private readonly TtsSettings _settings;

    private readonly _df96fVVWNAG1qD8GiogULXCtXAb _host;

    /// <summary>
    /// Backing list for the voice combo box. Index 0 is always a placeholder string and the later
    /// entries are voice objects, so a Count above 1 means at least one real voice.
    /// </summary>
    private readonly List<object> _voiceItems = new List<object>();

    /// <summary>
    /// Wraps _voiceItems rather than copying it. Code that edits _voiceItems directly must call
    /// ResetBindings, or the combo box will not show the change.
    /// </summary>
    private readonly BindingList<object> _voiceBinding;

    private IContainer components;

    private GroupBox _settingsGroup;

    private Button _resetButton;

    private TextBox _rateTextBox;

    private Label _rateLabel;

    private TextBox _pitchTextBox;

    private Label _pitchLabel;

    private Label _voiceLabel;

    private ComboBox _voiceComboBox;

    private TextBox _messageTextBox;

    private Button _speakButton;

    private GroupBox _historyGroup;

    private ListBox _historyListBox;

    private Label _statusLabel;

    private Label _volumeValueLabel;

    private TrackBar _volumeTrackBar;

    private Label _volumeLabel;

    private Label _messageLabel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DeviceForm(SpeechService speechService, TtsSettings settings, _df96fVVWNAG1qD8GiogULXCtXAb host)
    {
        InitializeComponent();
        _speechService = speechService;
        _settings = settings;
        _host = host;
        _speechService.Completed += this.OnSpeechCompleted;
        _speechService._TtDAeAdGlWFSIariChV86DPp89k += this.OnSpeechStarted;
        _speechService.VoicesUpdated += this.OnVoicesUpdated;
        _voiceItems.Add(Module.q<string>(-1793169977));
        _voiceBinding = new BindingList<object>(_voiceItems);
        _voiceComboBox.DataSource = _voiceBinding;
        // Fills the list from the voices the service already knows, instead of waiting for the
        // first VoicesUpdated event.
        OnVoicesUpdated(null, EventArgs.Empty);
        // Attached after InitializeComponent has set Value to 100, so the label keeps its designer
        // text until the first change.
        _volumeTrackBar.ValueChanged += VolumeTrackBar_ValueChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VolumeTrackBar_ValueChanged(object sender, EventArgs e)
    {
        // The track bar runs from 0 to 200, so the volume factor runs from 0.0 to 2.0; for
        // example, 150 gives 1.5.
        float volume = _volumeTrackBar.Value / 100f;
        _volumeValueLabel.Text = string.Format(Module.s<string>(1277741279), volume);
    }

    public VoicePreset CurrentSettings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            VoicePreset preset = new VoicePreset
            {
                Pitch = InvariantDoubleExtensions.ToInvariantDouble(_pitchTextBox.Text),
                Rate = InvariantDoubleExtensions.ToInvariantDouble(_rateTextBox.Text),
                _KOobU0f7mW9WoFripKUb6G3YeDC = _volumeTrackBar.Value / 100f
            };
            // When the placeholder string is selected, this test fails and the fallback name is
            // used.
            if (_voiceComboBox.SelectedItem is VoiceInfo voice)
            {
                preset.Name = voice._XIFruwTCiEEa4ADZIpGfn14wsKp();
            }
            else
            {
                preset.Name = Module.p<string>(1576664323);
            }
            return preset;
        }
    }

    public void ShowCentered(Form owner)
    {
        Owner = owner;
        StartPosition = FormStartPosition.CenterParent;
        Show();
        Focus();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnVoicesUpdated(object sender, EventArgs e)
    {
        _voiceItems.Clear();
        _voiceItems.Add(Module.s<string>(1515185621));
        _voiceItems.AddRange(_speechService.Voices.ToArray());
        _voiceBinding.ResetBindings();
        // Speaking stays disabled while only the placeholder is present.
        _speakButton.Enabled = _voiceItems.Count > 1;
    }

    private void OnSpeechStarted(object sender, AudioSession session)
    {
        // BeginInvoke needs a live window handle. This stops an event that arrives after the form
        // is closed, or before its handle exists, from throwing.
        if (base.IsDisposed || !IsHandleCreated)
        {
            return;
        }
        LabelUpdateContext context = new LabelUpdateContext();
        context.owner = this;
        context.item = session;
        // Queues the update on the UI thread and returns without waiting for it.
        BeginInvoke(new Action(context.Apply));
    }

    private void OnSpeechCompleted(object sender, AudioSession session)
    {
        if (base.IsDisposed || !IsHandleCreated)
        {
            return;
        }
        StatusUpdateContext context = new StatusUpdateContext();
        context.owner = this;
        context.args = session;
        BeginInvoke(new Action(context.ApplyStatusFormat));
    }

    private void HistoryListBox_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (!(_historyListBox.SelectedItem is AudioSession session))
        {
            return;
        }
        _messageTextBox.Text = session._ufXGnhaPMcS0uAf9PheAKPg31wM().Trim();
        _pitchTextBox.Text = session._Yh1ughM9f6RNLB6OTI8KoZCfpe()
            .ToString();
        _rateTextBox.Text = session._U1AAAfpAbVP5DdXU5DrLS0l8C6v()
            .ToString();
        // FindString returns -1 when no entry's text starts with the stored voice. Setting -1
        // clears the selection, so a later Speak falls back to the default name.
        int index = _voiceComboBox.FindString(session._kxysOGzN4ycjIo0WIjQNHZRqx5C());
        _voiceComboBox.SelectedIndex = index;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ResetButton_Click(object sender, EventArgs e)
    {
        _messageTextBox.Text = Module.r<string>(-1531807590);
        _rateTextBox.Text = Module.t<string>(-1472264510);
        _pitchTextBox.Text = Module.r<string>(721122037);
        _voiceComboBox.SelectedIndex = 0;
        // Setting the value raises ValueChanged, which refreshes the volume label to 1.0.
        _volumeTrackBar.Value = 100;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpeakButton_Click(object sender, EventArgs e)
    {
        // The placeholder entry yields null here.
        VoiceInfo voice = _voiceComboBox.SelectedItem as VoiceInfo;
        VoicePreset preset = new VoicePreset
        {
            Pitch = InvariantDoubleExtensions.ToInvariantDouble(_pitchTextBox.Text),
            Rate = InvariantDoubleExtensions.ToInvariantDouble(_rateTextBox.Text),
            _KOobU0f7mW9WoFripKUb6G3YeDC = _volumeTrackBar.Value / 100f
        };
        if (voice != null)
        {
            preset.Name =
                voice._XIFruwTCiEEa4ADZIpGfn14wsKp();
        }
        else
        {
            preset.Name = Module.t<string>(1661798637);
        }
        // The kind of object LabelUpdateContext.Apply checks for before it adds a started session
        // to the history list.
        TargetDisplay target = new TargetDisplay
        {
            Target = preset,
            Label = _messageTextBox.Text
        };
        _speechService.SpeakText(_messageTextBox.Text, preset,
            _settings.textToSpeech.DeviceGuid, target);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent()
    {
        _settingsGroup = new GroupBox();
        _resetButton = new Button();
        _rateTextBox = new TextBox();
        _rateLabel = new Label();
        _pitchTextBox = new TextBox();
        _pitchLabel = new Label();
        _voiceLabel = new Label();
        _voiceComboBox = new ComboBox();
        _messageTextBox = new TextBox();
        _speakButton = new Button();
        _historyGroup = new GroupBox();
        _historyListBox = new ListBox();
        _statusLabel = new Label();
        _volumeValueLabel = new Label();
        _volumeTrackBar = new TrackBar();
        _volumeLabel = new Label();
        _messageLabel = new Label();
        _settingsGroup.SuspendLayout();
        _historyGroup.SuspendLayout();
        _volumeTrackBar.BeginInit();
        SuspendLayout();
        _settingsGroup.Controls.Add(_resetButton);
        _settingsGroup.Controls.Add(_volumeValueLabel);
        _settingsGroup.Controls.Add(_volumeLabel);
        _settingsGroup.Controls.Add(_volumeTrackBar);
        _settingsGroup.Controls.Add(_pitchLabel);
        _settingsGroup.Controls.Add(_pitchTextBox);
        _settingsGroup.Controls.Add(_rateLabel);
        _settingsGroup.Controls.Add(_rateTextBox);
        _settingsGroup.Controls.Add(_voiceLabel);
        _settingsGroup.Controls.Add(_voiceComboBox);
        _settingsGroup.Location = new Point(11, 11);
        _settingsGroup.Margin = new Padding(2);
        _settingsGroup.Name = Module.q<string>(1009440847);
        _settingsGroup.Padding = new Padding(2);
        _settingsGroup.Size = new Size(622, 89);
        _settingsGroup.TabIndex = 23;
        _settingsGroup.TabStop = false;
        _settingsGroup.Text = Module.q<string>(316502281);
        _resetButton.Location = new Point(552, 49);
        _resetButton.Margin = new Padding(2);
        _resetButton.Name = Module.t<string>(851623526);
        _resetButton.Size = new Size(66, 26);
        _resetButton.Text = Module.p<string>(-1616505361);
        _resetButton.TabIndex = 10;
        _resetButton.UseVisualStyleBackColor = true;
        _resetButton.Click += this.ResetButton_Click;
        _rateTextBox.Location = new Point(116, 53);
        _rateTextBox.Margin = new Padding(2);
        _rateTextBox.Name = Module.s<string>(-2030572060);
        _rateTextBox.Size = new Size(36, 20);
        _rateTextBox.TabIndex = 9;
        _rateTextBox.Text = Module.s<string>(1653327538);
        _rateLabel.AutoSize = true;
        _rateLabel.Location = new Point(82, 56);
        _rateLabel.Margin = new Padding(2, 0, 2, 0);
        _rateLabel.Name = Module.r<string>(-33145835);
        _rateLabel.Size = new Size(30, 13);
        _rateLabel.TabIndex = 8;
        _rateLabel.Text = Module.s<string>(-1773294463);
        _pitchTextBox.Location = new Point(42, 53);
        _pitchTextBox.Margin = new Padding(2);
        _pitchTextBox.Name = Module.q<string>(-1561682231);
        _pitchTextBox.Size = new Size(36, 20);
        _pitchTextBox.TabIndex = 5;
        _pitchTextBox.Text = Module.q<string>(1719350521);
        _pitchLabel.AutoSize = true;
        _pitchLabel.Location = new Point(7, 56);
        _pitchLabel.Margin = new Padding(2, 0, 2, 0);
        _pitchLabel.Name = Module.r<string>(1212147522);
        _pitchLabel.Size = new Size(31, 13);
        _pitchLabel.TabIndex = 4;
        _pitchLabel.Text = Module.s<string>(1587562122);
        _voiceLabel.AutoSize = true;
        _voiceLabel.Location = new Point(4, 20);
        _voiceLabel.Margin = new Padding(2, 0, 2, 0);
        _voiceLabel.Name = Module.t<string>(530598833);
        _voiceLabel.Size = new Size(34, 13);
        _voiceLabel.TabIndex = 3;
        _voiceLabel.Text = Module.p<string>(-1108508846);
        _voiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        _voiceComboBox.DropDownWidth = 500;
        _voiceComboBox.FormattingEnabled = true;
        _voiceComboBox.Location = new Point(42, 17);
        _voiceComboBox.Margin = new Padding(2);
        _voiceComboBox.Name = Module.p<string>(1432136470);
        _voiceComboBox.Size = new Size(576, 21);
        _voiceComboBox.TabIndex = 2;
        _messageTextBox.Location = new Point(14, 121);
        _messageTextBox.Margin = new Padding(2);
        _messageTextBox.Multiline = true;
        _messageTextBox.Name = Module.r<string>(-2135420500);
        _messageTextBox.Size = new Size(619, 110);
        _messageTextBox.TabIndex = 1;
        _messageTextBox.Text = Module.q<string>(338880852);
        _speakButton.Location = new Point(11, 235);
        _speakButton.Margin = new Padding(2);
        _speakButton.Name = Module.q<string>(275600696);
        _speakButton.Size = new Size(622, 26);
        _speakButton.Text = Module.r<string>(-688550171);
        _speakButton.TabIndex = 0;
        _speakButton.UseVisualStyleBackColor = true;
        _speakButton.Click += this.SpeakButton_Click;
        _historyGroup.Controls.Add(_historyListBox);
        _historyGroup.Location = new Point(11, 294);
        _historyGroup.Margin = new Padding(2);
        _historyGroup.Name = Module.q<string>(1144476122);
        _historyGroup.Padding = new Padding(5);
        _historyGroup.Size = new Size(622, 138);
        _historyGroup.TabIndex = 24;
        _historyGroup.TabStop = false;
        _historyGroup.Text = Module.p<string>(216796729);
        _historyListBox.Dock = DockStyle.Fill;
        _historyListBox.FormattingEnabled = true;
        _historyListBox.Location = new Point(5, 18);
        _historyListBox.Margin = new Padding(2);
        _historyListBox.Name = Module.q<string>(-1658137728);
        _historyListBox.Size = new Size(612, 115);
        _historyListBox.TabIndex = 1;
        _historyListBox.MouseDoubleClick += this.HistoryListBox_MouseDoubleClick;
        _statusLabel.AutoSize = true;
        _statusLabel.Location = new Point(11, 275);
        _statusLabel.Margin = new Padding(2, 0, 2, 0);
        _statusLabel.Name = Module.t<string>(567324205);
        _statusLabel.Size = new Size(52, 13);
        _statusLabel.TabIndex = 25;
        _statusLabel.Text = Module.r<string>(-189389529);
        _volumeValueLabel.AutoSize = true;
        _volumeValueLabel.Location = new Point(267, 56);
        _volumeValueLabel.Margin = new Padding(2, 0, 2, 0);
        _volumeValueLabel.Name = Module.s<string>(-1770849976);
        _volumeValueLabel.Size = new Size(37, 13);
        _volumeValueLabel.TabIndex = 96;
        _volumeValueLabel.Text = Module.s<string>(-1453763747);
        _volumeValueLabel.Font = new Font(Module.p<string>(-1274336915), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        _volumeTrackBar.LargeChange = 10;
        _volumeTrackBar.Location = new Point(305, 43);
        _volumeTrackBar.Maximum = 200;
        _volumeTrackBar.Name = Module.q<string>(850475095);
        _volumeTrackBar.Size = new Size(241, 45);
        _volumeTrackBar.TabIndex = 95;
        _volumeTrackBar.TickFrequency = 10;
        _volumeTrackBar.TickStyle = TickStyle.Both;
        _volumeTrackBar.Value = 100;
        _volumeLabel.AutoSize = true;
        _volumeLabel.Location = new Point(227, 56);
        _volumeLabel.Margin = new Padding(2, 0, 2, 0);
        _volumeLabel.Name = Module.q<string>(1380601430);
        _volumeLabel.Size = new Size(42, 13);
        _volumeLabel.Text = Module.r<string>(-652159643);
        _volumeLabel.TabIndex = 94;
        _messageLabel.AutoSize = true;
        _messageLabel.Location = new Point(11, 106);
        _messageLabel.Name = Module.t<string>(-996237144);
        _messageLabel.Size = new Size(74, 13);
        _messageLabel.TabIndex = 26;
        _messageLabel.Text = Module.s<string>(-1590769779);
        Margin = new Padding(2);
        Name = Module.r<string>(-781638208);
        Text = Module.q<string>(723929913);
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(644, 443);
        Controls.Add(_messageLabel);
        Controls.Add(_historyGroup);
        Controls.Add(_settingsGroup);
        Controls.Add(_messageTextBox);
        Controls.Add(_statusLabel);
        Controls.Add(_speakButton);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        _settingsGroup.ResumeLayout(false);
        _settingsGroup.PerformLayout();
        _historyGroup.ResumeLayout(false);
        _volumeTrackBar.EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Carries the form and session into the delegate that BeginInvoke queues, so Apply runs later
    /// on the UI thread with both values.
    /// </summary>
    private sealed class LabelUpdateContext
    {
        public DeviceForm owner;

        public AudioSession item;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Apply()
        {
            owner._statusLabel.Text = Module.q<string>(-2060163949);
            // Only sessions whose checked value is a TargetDisplay are added to the history, so
            // double-clicking an entry can read its fields back.
            if (item._K0huOEFDbtYVUmG0OuceJsQE7D6() is TargetDisplay)
            {
                owner._historyListBox.Items.Add(item);
            }
        }
    }

    private sealed class StatusUpdateContext
    {
        public DeviceForm owner;

        public AudioSession args;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyStatusFormat()
        {
            // The session is inserted into the status text through the format string, using its
            // string form.
            owner._statusLabel.Text = string.Format(Module.t<string>(-1120995393), args);
        }
    }
}

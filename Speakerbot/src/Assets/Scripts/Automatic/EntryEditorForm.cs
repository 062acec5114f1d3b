/*
 * A dialog for trying out speech settings (pitch, rate, volume and a voice choice) and saving them
 * as a new voice for one chatter. The constructor subscribes to the text-to-speech service's
 * playing, finished and queue-emptied events. Their handlers move work onto the UI thread with
 * BeginInvoke, then update the status label, the history list and the combo box contents.
 * EditChatterVoice shows the form modally, and on OK it reads Preset, which is rebuilt from the
 * current controls each time it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class EntryEditorForm : Form
{
	private readonly TextToSpeechService _textToSpeechService;

	private readonly BotSettings _settings;

	private readonly VoiceCatalog _voiceCatalog;

	/// <summary>
	/// Backing list for _voiceBinding; changes made to it reach the combo box only after
	/// ResetBindings is called.
	/// </summary>
	private readonly List<object> _voiceItems = new List<object>();

	private readonly BindingList<object> _voiceBinding;

	private Chatter _chatter;

	private System.ComponentModel.IContainer _components;

	private GroupBox _testGroupBox;

	private Button _resetButton;

	private TextBox _rateTextBox;

	private Label _rateLabel;

	private TextBox _pitchTextBox;

	private Label _pitchLabel;

	private Label _voiceLabel;

	private ComboBox _voiceComboBox;

	private TextBox _messageTextBox;

	private Button _speakButton;

	private GroupBox _historyGroupBox;

	private ListBox _historyListBox;

	private Label _statusLabel;

	private Label _volumeValueLabel;

	private TrackBar _volumeTrackBar;

	private Label _volumeLabel;

	private Button _cancelButton;

	private Button _saveButton;

	public EntryEditorForm(TextToSpeechService textToSpeechService, BotSettings settings, VoiceCatalog voiceCatalog)
	{
		_textToSpeechService = textToSpeechService;
		_settings = settings;
		_voiceCatalog = voiceCatalog;
		_textToSpeechService.SpeechPlaying += OnSpeechPlaying;
		_textToSpeechService.SpeechFinished += OnSpeechFinished;
		_textToSpeechService.QueueEmptied += OnQueueEmptied;
		_voiceItems.Add(Module.p<string>(569714743));
		_voiceBinding = new BindingList<object>(_voiceItems);
		InitializeComponent();
		_voiceComboBox.DataSource = _voiceBinding;
		// Calling the handler directly fills the combo box with the current queue before the form
		// is shown.
		OnQueueEmptied(null, EventArgs.Empty);
		// Attached after InitializeComponent sets Value to 100, so the value label keeps its
		// designer text until the slider moves.
		_volumeTrackBar.ValueChanged += VolumeTrackBar_ValueChanged;
	}

	private void VolumeTrackBar_ValueChanged(object sender, EventArgs e)
	{
		// The slider runs from 0 to 200, so it maps to a volume of 0.0 to 2.0; for example, 150
		// becomes 1.5.
		float volume = (float)_volumeTrackBar.Value / 100f;
		_volumeValueLabel.Text = string.Format(Module.p<string>(1159944786), volume);
	}

	public SpeechPreset Preset
	{
		get
		{
			SpeechPreset preset = new SpeechPreset
			{
				Pitch = StringNumberExtensions.ToInvariantDouble(_pitchTextBox.Text),
				Rate = StringNumberExtensions.ToInvariantDouble(_rateTextBox.Text),
				Volume = (float)_volumeTrackBar.Value / 100f
			};
			// Any selection that is not a NamedItem, such as the fixed first entry, falls back to
			// a constant name.
			if (_voiceComboBox.SelectedItem is NamedItem item)
			{
				preset.Name = item.GetName();
			}
			else
			{
				preset.Name = Module.p<string>(490660019);
			}
			return preset;
		}
	}

	public bool EditChatterVoice(Form owner, Chatter chatter)
	{
		AudioSource source = default(AudioSource);
		Owner = owner;
		StartPosition = FormStartPosition.CenterParent;
		_chatter = chatter;
		Text = Module.p<string>(1065175498) + chatter.Display + Module.s<string>(1024854121);
		_saveButton.Text = Module.p<string>(1065175498) + chatter.Display + Module.r<string>(-1266782966);
		if (ShowDialog(owner) != DialogResult.OK)
		{
			return false;
		}
		// A dialog closed with OK still saves nothing when SpeechPreset.IsEqualTo reports the
		// preset equal to null.
		if (SpeechPreset.IsEqualTo(Preset, null))
		{
			return false;
		}
		// Creates a profile keyed on chatter.Name, stores the preset under it and points the
		// chatter's VoiceId at it.
		source = _voiceCatalog.AddProfile(Module.p<string>(-1719298710) + chatter.Name);
		_voiceCatalog.AddVoice(source, Preset);
		chatter.VoiceId = source.Id;
		return true;
	}

	private void OnQueueEmptied(object sender, EventArgs e)
	{
		// Posts this same call to the UI thread, and drops it when the form has no handle or is
		// disposed.
		if (base.InvokeRequired)
		{
			if (base.IsHandleCreated && !base.IsDisposed)
			{
				BeginInvoke(new Action(delegate
				{
					OnQueueEmptied(sender, e);
				}));
			}
			return;
		}
		// A posted call can run after the form was disposed.
		if (base.IsDisposed)
		{
			return;
		}
		_voiceItems.Clear();
		_voiceItems.Add(Module.q<string>(-1032496280));
		_voiceItems.AddRange(_textToSpeechService.pendingSpeech.ToArray());
		_voiceBinding.ResetBindings();
		// The first entry is fixed, so Speak is enabled only when at least one real item follows
		// it; with an empty queue Count is 1 and the button is disabled.
		_speakButton.Enabled = _voiceItems.Count > 1;
	}

	private void OnSpeechFinished(object sender, DataEventArgs e)
	{
		if (base.IsHandleCreated && !base.IsDisposed)
		{
			BeginInvoke(new Action(delegate
			{
				_statusLabel.Text = Module.s<string>(1707191419);
				// Only events carrying a ValueReport, which SpeakButton_Click attaches, are added
				// to the history.
				if (e.GetState() is ValueReport)
				{
					_historyListBox.Items.Add(e);
				}
			}));
		}
	}

	private void OnSpeechPlaying(object sender, DataEventArgs e)
	{
		if (base.IsHandleCreated && !base.IsDisposed)
		{
			BeginInvoke(new Action(delegate
			{
				_statusLabel.Text = string.Format(Module.q<string>(-902647926), e);
			}));
		}
	}

	private void HistoryListBox_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		int selectedIndex = default(int);
		if (_historyListBox.SelectedItem is DataEventArgs entry)
		{
			_messageTextBox.Text = entry.GetText().Trim();
			_pitchTextBox.Text = entry.GetPitch().ToString();
			_rateTextBox.Text = entry.GetRate().ToString();
			// FindString matches by prefix and returns -1 when nothing matches, which clears the
			// selection.
			selectedIndex = _voiceComboBox.FindString(entry.GetVoiceName());
			_voiceComboBox.SelectedIndex = selectedIndex;
		}
	}

	private void ResetButton_Click(object sender, EventArgs e)
	{
		_messageTextBox.Text = Module.q<string>(1067862095);
		_pitchTextBox.Text = Module.r<string>(-777376410);
		_rateTextBox.Text = Module.p<string>(-137154353);
		// 100 is a volume of 1.0; index 0 selects the fixed first entry.
		_volumeTrackBar.Value = 100;
		_voiceComboBox.SelectedIndex = 0;
	}

	private void SpeakButton_Click(object sender, EventArgs e)
	{
		SpeechPreset preset = new SpeechPreset
		{
			Pitch = StringNumberExtensions.ToInvariantDouble(_pitchTextBox.Text),
			Rate = StringNumberExtensions.ToInvariantDouble(_rateTextBox.Text),
			Volume = (float)_volumeTrackBar.Value / 100f
		};
		if (_voiceComboBox.SelectedItem is NamedItem item)
		{
			preset.Name = item.GetName();
		}
		else
		{
			preset.Name = Module.r<string>(900474964);
		}
		// The report carries the preset and the text so that OnSpeechFinished can add the finished
		// entry to the history.
		var report = new ValueReport
		{
			State = preset,
			Label = _messageTextBox.Text
		};
		_textToSpeechService.QueueSpeech(_messageTextBox.Text, preset, _settings.textToSpeech.DeviceGuid, report, false);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && _components != null)
		{
			_components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout: the test group holds the audition controls, and the volume slider has a
	/// maximum of 200 and starts at 100.
	/// </summary>
	private void InitializeComponent()
	{
		_testGroupBox = new GroupBox();
		_volumeTrackBar = new TrackBar();
		_volumeValueLabel = new Label();
		_historyListBox = new ListBox();
		_statusLabel = new Label();
		_cancelButton = new Button();
		_resetButton = new Button();
		_rateTextBox = new TextBox();
		_rateLabel = new Label();
		_pitchTextBox = new TextBox();
		_pitchLabel = new Label();
		_voiceLabel = new Label();
		_voiceComboBox = new ComboBox();
		_messageTextBox = new TextBox();
		_saveButton = new Button();
		_speakButton = new Button();
		_historyGroupBox = new GroupBox();
		_volumeLabel = new Label();
		_testGroupBox.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)_volumeTrackBar).BeginInit();
		_historyGroupBox.SuspendLayout();
		SuspendLayout();
		_testGroupBox.Controls.Add(_volumeValueLabel);
		_testGroupBox.Controls.Add(_volumeTrackBar);
		_testGroupBox.Controls.Add(_speakButton);
		_testGroupBox.Controls.Add(_volumeLabel);
		_testGroupBox.Controls.Add(_resetButton);
		_testGroupBox.Controls.Add(_rateTextBox);
		_testGroupBox.Controls.Add(_rateLabel);
		_testGroupBox.Controls.Add(_pitchTextBox);
		_testGroupBox.Controls.Add(_pitchLabel);
		_testGroupBox.Controls.Add(_voiceLabel);
		_testGroupBox.Controls.Add(_voiceComboBox);
		_testGroupBox.Controls.Add(_messageTextBox);
		_testGroupBox.Location = new System.Drawing.Point(11, 300);
		_testGroupBox.Margin = new System.Windows.Forms.Padding(2);
		_testGroupBox.Name = Module.s<string>(-1034490684);
		_testGroupBox.Padding = new System.Windows.Forms.Padding(2);
		_testGroupBox.Size = new System.Drawing.Size(622, 102);
		_testGroupBox.TabIndex = 23;
		_testGroupBox.TabStop = false;
		_testGroupBox.Text = Module.s<string>(319355144);
		_volumeTrackBar.LargeChange = 10;
		_volumeTrackBar.Location = new System.Drawing.Point(305, 43);
		_volumeTrackBar.Maximum = 200;
		_volumeTrackBar.Name = Module.r<string>(-1871704089);
		_volumeTrackBar.Size = new System.Drawing.Size(241, 45);
		_volumeTrackBar.TabIndex = 95;
		_volumeTrackBar.TickFrequency = 10;
		_volumeTrackBar.TickStyle = System.Windows.Forms.TickStyle.Both;
		_volumeTrackBar.Value = 100;
		_volumeValueLabel.AutoSize = true;
		_volumeValueLabel.Font = new System.Drawing.Font(Module.s<string>(282775209), 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		_volumeValueLabel.Location = new System.Drawing.Point(267, 73);
		_volumeValueLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_volumeValueLabel.Name = Module.t<string>(728914477);
		_volumeValueLabel.Size = new System.Drawing.Size(37, 13);
		_volumeValueLabel.TabIndex = 96;
		_volumeValueLabel.Text = Module.q<string>(1457412316);
		_historyListBox.Dock = System.Windows.Forms.DockStyle.Fill;
		_historyListBox.FormattingEnabled = true;
		_historyListBox.Location = new System.Drawing.Point(5, 18);
		_historyListBox.Margin = new System.Windows.Forms.Padding(2);
		_historyListBox.Name = Module.t<string>(-122066268);
		_historyListBox.Size = new System.Drawing.Size(612, 249);
		_historyListBox.TabIndex = 1;
		_historyListBox.MouseDoubleClick += HistoryListBox_MouseDoubleClick;
		_statusLabel.AutoSize = true;
		_statusLabel.Location = new System.Drawing.Point(11, 285);
		_statusLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_statusLabel.Name = Module.p<string>(-2080136713);
		_statusLabel.Size = new System.Drawing.Size(52, 13);
		_statusLabel.TabIndex = 25;
		_statusLabel.Text = Module.t<string>(2094042305);
		_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		_cancelButton.Location = new System.Drawing.Point(496, 406);
		_cancelButton.Margin = new System.Windows.Forms.Padding(2);
		_cancelButton.Name = Module.p<string>(-983695371);
		_cancelButton.Size = new System.Drawing.Size(137, 26);
		_cancelButton.TabIndex = 26;
		_cancelButton.Text = Module.p<string>(1552864121);
		_cancelButton.UseVisualStyleBackColor = true;
		_resetButton.Location = new System.Drawing.Point(551, 72);
		_resetButton.Margin = new System.Windows.Forms.Padding(2);
		_resetButton.Name = Module.p<string>(1522598097);
		_resetButton.Size = new System.Drawing.Size(66, 26);
		_resetButton.TabIndex = 10;
		_resetButton.Text = Module.r<string>(1179417977);
		_resetButton.UseVisualStyleBackColor = true;
		_resetButton.Click += ResetButton_Click;
		_rateTextBox.Location = new System.Drawing.Point(113, 76);
		_rateTextBox.Margin = new System.Windows.Forms.Padding(2);
		_rateTextBox.Name = Module.s<string>(-346943845);
		_rateTextBox.Size = new System.Drawing.Size(36, 20);
		_rateTextBox.TabIndex = 9;
		_rateTextBox.Text = Module.t<string>(-1868726915);
		_rateLabel.AutoSize = true;
		_rateLabel.Location = new System.Drawing.Point(79, 79);
		_rateLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_rateLabel.Name = Module.t<string>(-1974651409);
		_rateLabel.Size = new System.Drawing.Size(30, 13);
		_rateLabel.TabIndex = 8;
		_rateLabel.Text = Module.r<string>(-1980563960);
		_pitchTextBox.Location = new System.Drawing.Point(39, 76);
		_pitchTextBox.Margin = new System.Windows.Forms.Padding(2);
		_pitchTextBox.Name = Module.t<string>(152433432);
		_pitchTextBox.Size = new System.Drawing.Size(36, 20);
		_pitchTextBox.TabIndex = 5;
		_pitchTextBox.Text = Module.r<string>(-777376410);
		_pitchLabel.AutoSize = true;
		_pitchLabel.Location = new System.Drawing.Point(4, 79);
		_pitchLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_pitchLabel.Name = Module.p<string>(-1287802242);
		_pitchLabel.Size = new System.Drawing.Size(31, 13);
		_pitchLabel.TabIndex = 4;
		_pitchLabel.Text = Module.t<string>(106049982);
		_voiceLabel.AutoSize = true;
		_voiceLabel.Location = new System.Drawing.Point(4, 20);
		_voiceLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_voiceLabel.Name = Module.t<string>(-1972175241);
		_voiceLabel.Size = new System.Drawing.Size(34, 13);
		_voiceLabel.TabIndex = 3;
		_voiceLabel.Text = Module.s<string>(1001958415);
		_voiceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		_voiceComboBox.DropDownWidth = 500;
		_voiceComboBox.FormattingEnabled = true;
		_voiceComboBox.Location = new System.Drawing.Point(42, 17);
		_voiceComboBox.Margin = new System.Windows.Forms.Padding(2);
		_voiceComboBox.Name = Module.q<string>(651465511);
		_voiceComboBox.Size = new System.Drawing.Size(576, 21);
		_voiceComboBox.TabIndex = 2;
		_messageTextBox.Location = new System.Drawing.Point(4, 46);
		_messageTextBox.Margin = new System.Windows.Forms.Padding(2);
		_messageTextBox.Name = Module.q<string>(-509887982);
		_messageTextBox.Size = new System.Drawing.Size(300, 20);
		_messageTextBox.TabIndex = 1;
		_messageTextBox.Text = Module.s<string>(128891848);
		_saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		_saveButton.Location = new System.Drawing.Point(11, 406);
		_saveButton.Margin = new System.Windows.Forms.Padding(2);
		_saveButton.Name = Module.t<string>(745340114);
		_saveButton.Size = new System.Drawing.Size(481, 26);
		_saveButton.TabIndex = 27;
		_saveButton.Text = Module.s<string>(1718992384);
		_saveButton.UseVisualStyleBackColor = true;
		_speakButton.Location = new System.Drawing.Point(551, 42);
		_speakButton.Margin = new System.Windows.Forms.Padding(2);
		_speakButton.Name = Module.s<string>(-1805821318);
		_speakButton.Size = new System.Drawing.Size(66, 26);
		_speakButton.TabIndex = 0;
		_speakButton.Text = Module.s<string>(628094063);
		_speakButton.UseVisualStyleBackColor = true;
		_speakButton.Click += SpeakButton_Click;
		_historyGroupBox.Controls.Add(_historyListBox);
		_historyGroupBox.Location = new System.Drawing.Point(11, 11);
		_historyGroupBox.Margin = new System.Windows.Forms.Padding(2);
		_historyGroupBox.Name = Module.t<string>(-1337837445);
		_historyGroupBox.Padding = new System.Windows.Forms.Padding(5);
		_historyGroupBox.Size = new System.Drawing.Size(622, 272);
		_historyGroupBox.TabIndex = 24;
		_historyGroupBox.TabStop = false;
		_historyGroupBox.Text = Module.t<string>(-876019109);
		_volumeLabel.AutoSize = true;
		_volumeLabel.Location = new System.Drawing.Point(227, 73);
		_volumeLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		_volumeLabel.Name = Module.q<string>(494770794);
		_volumeLabel.Size = new System.Drawing.Size(42, 13);
		_volumeLabel.TabIndex = 94;
		_volumeLabel.Text = Module.s<string>(-884373851);
		base.AcceptButton = _saveButton;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = _cancelButton;
		base.ClientSize = new System.Drawing.Size(644, 443);
		base.Controls.Add(_historyGroupBox);
		base.Controls.Add(_testGroupBox);
		base.Controls.Add(_statusLabel);
		base.Controls.Add(_saveButton);
		base.Controls.Add(_cancelButton);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		base.Margin = new System.Windows.Forms.Padding(2);
		base.Name = Module.s<string>(808639658);
		Text = Module.p<string>(575047440);
		_testGroupBox.ResumeLayout(false);
		_testGroupBox.PerformLayout();
		((System.ComponentModel.ISupportInitialize)_volumeTrackBar).EndInit();
		_historyGroupBox.ResumeLayout(false);
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}

/*
 * A modal dialog for choosing a chat user's voice, volume, rate and pitch, trying them out, and
 * saving them as a new speech profile. The constructor fills the voice combo from the speech
 * service and subscribes to its voices-loaded, rendered and cancelled events, whose handlers
 * update the status label and history through BeginInvoke. ShowVoiceDialog shows the form and, on
 * OK, turns CurrentSettings into a profile whose id is stored on the user. Double-clicking a
 * history entry copies its text and settings back into the inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public class PageCacheForm : Form
{
	#region Ctor

	public PageCacheForm(SpeechService speech, AppSettings settings, ProfileStore profiles)
	{
		InitializeComponent();

		_speech = speech;
		_settings = settings;
		_profiles = profiles;

		// The placeholder string sits at index 0 and is not a CatalogEntry, so selecting it yields
		// an empty voice name.
		_voiceAndOrDeviceDisplays.Add("<Use TTS Settings By Default>");
		VoiceAndOrDevicesBindingSource = new BindingList<object>(_voiceAndOrDeviceDisplays);
		cbVoices.DataSource = VoiceAndOrDevicesBindingSource;

		_speech.SpeechRendered += Speech_SpeechRendered;
		_speech.SpeechCancelled += Speech_SpeechCancelled;
		_speech.VoicesLoaded += Speech_VoicesLoaded;

		// Runs the handler once now, so voices the service already holds appear without waiting
		// for the event.
		Speech_VoicesLoaded(null, EventArgs.Empty);

		this.tbPitchModifier.ValueChanged += new System.EventHandler(this.tbPitchModifier_ValueChanged);
	}

	private void tbPitchModifier_ValueChanged(object sender, EventArgs e)
	{
		// The track bar spans 0–200, so 150 gives 1.5 and the label reads "1.5%".
		float newPitchModifier = (float)this.tbPitchModifier.Value / 100f;
		this.lbl_PitchShiftValue.Text = string.Format("{0}%", newPitchModifier);
	}
	#endregion

	#region Functions

	public PlaybackSettings CurrentSettings
	{
		get
		{
			PlaybackSettings settings = new PlaybackSettings
			{
				Volume = InvariantParsingExtensions.ParseInvariant(this.tbVolume.Text),
				Rate = InvariantParsingExtensions.ParseInvariant(this.tbRate.Text),
				Pitch = (float)this.tbPitchModifier.Value / 100f
			};

			// The placeholder entry fails this cast, giving an empty name.
			CatalogEntry voice = this.cbVoices.SelectedItem as CatalogEntry;
			if (voice == null)
				settings.Name = string.Empty;
			else
				settings.Name = voice.GetName();

			return settings;
		}
	}

	public bool ShowVoiceDialog(Form owner, ChatUser user)
	{
		this.Owner = owner;
		this.StartPosition = FormStartPosition.CenterParent;
		_user = user;
		this.Text = String.Format("Configure Voice And Preferences For '{0}'", user.Display);

		this.btnOK.Text = String.Format("Set Preferences For '{0}'", user.Display);

		if (this.ShowDialog(owner) != DialogResult.OK)
			return false;
		if (CurrentSettings == null)
			return false;

		// Each save creates a fresh profile named "User " plus the user's name and assigns its id
		// to the user.
		SpeechProfile profile = _profiles.CreateProfile("User " + user.Name);
		_profiles.AddVoiceToProfile(profile, CurrentSettings);
		user.Voice = profile.Id;

		return true;
	}

	void Speech_VoicesLoaded(object sender, EventArgs e)
	{
		_voiceAndOrDeviceDisplays.Clear();
		_voiceAndOrDeviceDisplays.Add("<Use TTS Settings By Default>");
		// The list is rebuilt with the placeholder first, which btnReset_Click relies on when it
		// selects index 0.
		_voiceAndOrDeviceDisplays.AddRange(_speech.Voices.ToArray());
		// Changes made to the underlying List raise no notifications, so the binding must be reset
		// by hand.
		VoiceAndOrDevicesBindingSource.ResetBindings();

		// Test is enabled only when at least one real voice follows the placeholder.
		btnTest.Enabled = _voiceAndOrDeviceDisplays.Count > 1;
	}

	void Speech_SpeechCancelled(object sender, MeasurementItem item)
	{
		// BeginInvoke needs a window handle, so events arriving before creation or after disposal
		// are dropped.
		if (!IsHandleCreated || IsDisposed)
			return;

		BeginInvoke(new Action(() =>
		{
			lblStatus.Text = "Idle";
			// Only cancelled items carrying a DeviceCommand, the command type btnTest_Click sends,
			// enter the history.
			if (item.GetCommand() is DeviceCommand)
			{
				lbHistory.Items.Add(item);
			}
		}));
	}

	void Speech_SpeechRendered(object sender, MeasurementItem item)
	{
		if (!IsHandleCreated || IsDisposed)
			return;

		BeginInvoke(new Action(() =>
		{
			lblStatus.Text = string.Format("Speaking: {0}", item);
		}));
	}

	private void lbHistory_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		MeasurementItem item = lbHistory.SelectedItem as MeasurementItem;
		if (item == null)
			return;

		tbSelectText.Text = item.GetText().Trim();
		tbVolume.Text = item.GetVolume().ToString();
		tbRate.Text = item.GetRate().ToString();

		// FindString returns -1 when no item starts with the name, which leaves no voice selected.
		int voiceIndex = cbVoices.FindString(item.GetVoiceName());
		cbVoices.SelectedIndex = voiceIndex;
	}

	private void btnReset_Click(object sender, EventArgs e)
	{
		tbSelectText.Text = "This is a test message.";
		tbVolume.Text = "1";
		// 100 maps to a pitch of 1.0.
		tbPitchModifier.Value = 100;
		tbRate.Text = "1";
		cbVoices.SelectedIndex = 0;
	}

	private void btnTest_Click(object sender, EventArgs e)
	{
		PlaybackSettings settings = new PlaybackSettings
		{
			Volume = InvariantParsingExtensions.ParseInvariant(this.tbVolume.Text),
			Rate = InvariantParsingExtensions.ParseInvariant(this.tbRate.Text),
			Pitch = (float)this.tbPitchModifier.Value / 100f
		};

		CatalogEntry voice = this.cbVoices.SelectedItem as CatalogEntry;
		if (voice != null)
			settings.Name = voice.GetName();
		else
			settings.Name = string.Empty;

		DeviceCommand command = new DeviceCommand
		{
			Settings = settings,
			Text = tbSelectText.Text
		};

		// The output device comes from the application's TTS settings, not from this form.
		_speech.SpeakText(tbSelectText.Text, settings, _settings.textToSpeech.DeviceGuid, command);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	#endregion

	#region Designer

	private void InitializeComponent()
	{
		this.gbSettings = new GroupBox();
		this.lblPitchCaption = new Label();
		this.btnReset = new Button();
		this.tbRate = new TextBox();
		this.lblRate = new Label();
		this.tbVolume = new TextBox();
		this.lblVolume = new Label();
		this.lblVoice = new Label();
		this.cbVoices = new ComboBox();
		this.tbSelectText = new TextBox();
		this.btnTest = new Button();
		this.gbHistory = new GroupBox();
		this.lbHistory = new ListBox();
		this.lblStatus = new Label();
		this.lbl_PitchShiftValue = new Label();
		this.tbPitchModifier = new TrackBar();
		this.btnCancel = new Button();
		this.btnOK = new Button();
		this.gbSettings.SuspendLayout();
		((ISupportInitialize)this.tbPitchModifier).BeginInit();
		this.gbHistory.SuspendLayout();
		this.SuspendLayout();
		// 
		// gbSettings
		// 
		this.gbSettings.Controls.Add(this.lblPitchCaption);
		this.gbSettings.Controls.Add(this.btnReset);
		this.gbSettings.Controls.Add(this.tbRate);
		this.gbSettings.Controls.Add(this.lblRate);
		this.gbSettings.Controls.Add(this.cbVoices);
		this.gbSettings.Controls.Add(this.tbSelectText);
		this.gbSettings.Controls.Add(this.btnTest);
		this.gbSettings.Controls.Add(this.lbl_PitchShiftValue);
		this.gbSettings.Controls.Add(this.tbPitchModifier);
		this.gbSettings.Controls.Add(this.lblVolume);
		this.gbSettings.Controls.Add(this.tbVolume);
		this.gbSettings.Controls.Add(this.lblVoice);
		this.gbSettings.Location = new Point(11, 300);
		this.gbSettings.Margin = new Padding(2);
		this.gbSettings.Name = "gbSettings";
		this.gbSettings.Padding = new Padding(2);
		this.gbSettings.Size = new Size(622, 102);
		this.gbSettings.TabIndex = 23;
		this.gbSettings.TabStop = false;
		this.gbSettings.Text = "Voice Settings";
		// 
		// lblPitchCaption
		// 
		this.lblPitchCaption.AutoSize = true;
		this.lblPitchCaption.Location = new Point(227, 73);
		this.lblPitchCaption.Margin = new Padding(2, 0, 2, 0);
		this.lblPitchCaption.Name = "lblPitchCaption";
		this.lblPitchCaption.Size = new Size(42, 13);
		this.lblPitchCaption.TabIndex = 94;
		this.lblPitchCaption.Text = "Pitch:";
		// 
		// btnReset
		// 
		this.btnReset.Location = new Point(551, 72);
		this.btnReset.Margin = new Padding(2);
		this.btnReset.Name = "btnReset";
		this.btnReset.Size = new Size(66, 26);
		this.btnReset.TabIndex = 10;
		this.btnReset.Text = "Reset";
		this.btnReset.UseVisualStyleBackColor = true;
		this.btnReset.Click += new EventHandler(this.btnReset_Click);
		// 
		// tbRate
		// 
		this.tbRate.Location = new Point(113, 76);
		this.tbRate.Margin = new Padding(2);
		this.tbRate.Name = "tbRate";
		this.tbRate.Size = new Size(36, 20);
		this.tbRate.TabIndex = 9;
		this.tbRate.Text = "1";
		// 
		// lblRate
		// 
		this.lblRate.AutoSize = true;
		this.lblRate.Location = new Point(79, 79);
		this.lblRate.Margin = new Padding(2, 0, 2, 0);
		this.lblRate.Name = "lblRate";
		this.lblRate.Size = new Size(30, 13);
		this.lblRate.TabIndex = 8;
		this.lblRate.Text = "Rate:";
		// 
		// tbVolume
		// 
		this.tbVolume.Location = new Point(39, 76);
		this.tbVolume.Margin = new Padding(2);
		this.tbVolume.Name = "tbVolume";
		this.tbVolume.Size = new Size(36, 20);
		this.tbVolume.TabIndex = 5;
		this.tbVolume.Text = "1";
		// 
		// lblVolume
		// 
		this.lblVolume.AutoSize = true;
		this.lblVolume.Location = new Point(4, 79);
		this.lblVolume.Margin = new Padding(2, 0, 2, 0);
		this.lblVolume.Name = "lblVolume";
		this.lblVolume.Size = new Size(31, 13);
		this.lblVolume.TabIndex = 4;
		this.lblVolume.Text = "Vol:";
		// 
		// lblVoice
		// 
		this.lblVoice.AutoSize = true;
		this.lblVoice.Location = new Point(4, 20);
		this.lblVoice.Margin = new Padding(2, 0, 2, 0);
		this.lblVoice.Name = "lblVoice";
		this.lblVoice.Size = new Size(34, 13);
		this.lblVoice.TabIndex = 3;
		this.lblVoice.Text = "Voice:";
		// 
		// cbVoices
		// 
		this.cbVoices.DropDownStyle = ComboBoxStyle.DropDownList;
		this.cbVoices.DropDownWidth = 500;
		this.cbVoices.FormattingEnabled = true;
		this.cbVoices.Location = new Point(42, 17);
		this.cbVoices.Margin = new Padding(2);
		this.cbVoices.Name = "cbVoices";
		this.cbVoices.Size = new Size(576, 21);
		this.cbVoices.TabIndex = 2;
		// 
		// tbSelectText
		// 
		this.tbSelectText.Location = new Point(4, 46);
		this.tbSelectText.Margin = new Padding(2);
		this.tbSelectText.Name = "tbSelectText";
		this.tbSelectText.Size = new Size(300, 20);
		this.tbSelectText.TabIndex = 1;
		this.tbSelectText.Text = "This is a test message.";
		// 
		// btnTest
		// 
		this.btnTest.Location = new Point(551, 42);
		this.btnTest.Margin = new Padding(2);
		this.btnTest.Name = "btnTest";
		this.btnTest.Size = new Size(66, 26);
		this.btnTest.TabIndex = 0;
		this.btnTest.Text = "Test";
		this.btnTest.UseVisualStyleBackColor = true;
		this.btnTest.Click += new EventHandler(this.btnTest_Click);
		// 
		// gbHistory
		// 
		this.gbHistory.Controls.Add(this.lbHistory);
		this.gbHistory.Location = new Point(11, 11);
		this.gbHistory.Margin = new Padding(2);
		this.gbHistory.Name = "gbHistory";
		this.gbHistory.Padding = new Padding(5);
		this.gbHistory.Size = new Size(622, 272);
		this.gbHistory.TabIndex = 24;
		this.gbHistory.TabStop = false;
		this.gbHistory.Text = "History";
		// 
		// lbHistory
		// 
		this.lbHistory.Dock = DockStyle.Fill;
		this.lbHistory.FormattingEnabled = true;
		this.lbHistory.Location = new Point(5, 18);
		this.lbHistory.Margin = new Padding(2);
		this.lbHistory.Name = "lbHistory";
		this.lbHistory.Size = new Size(612, 249);
		this.lbHistory.TabIndex = 1;
		this.lbHistory.MouseDoubleClick += new MouseEventHandler(this.lbHistory_MouseDoubleClick);
		// 
		// lblStatus
		// 
		this.lblStatus.AutoSize = true;
		this.lblStatus.Location = new Point(11, 285);
		this.lblStatus.Margin = new Padding(2, 0, 2, 0);
		this.lblStatus.Name = "lblStatus";
		this.lblStatus.Size = new Size(52, 13);
		this.lblStatus.TabIndex = 25;
		this.lblStatus.Text = "Idle";
		// 
		// lbl_PitchShiftValue
		// 
		this.lbl_PitchShiftValue.AutoSize = true;
		this.lbl_PitchShiftValue.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.lbl_PitchShiftValue.Location = new Point(267, 73);
		this.lbl_PitchShiftValue.Margin = new Padding(2, 0, 2, 0);
		this.lbl_PitchShiftValue.Name = "lbl_PitchShiftValue";
		this.lbl_PitchShiftValue.Size = new Size(37, 13);
		this.lbl_PitchShiftValue.TabIndex = 96;
		this.lbl_PitchShiftValue.Text = "1%";
		// 
		// tbPitchModifier
		// 
		this.tbPitchModifier.LargeChange = 10;
		this.tbPitchModifier.Location = new Point(305, 43);
		this.tbPitchModifier.Maximum = 200;
		this.tbPitchModifier.Name = "tbPitchModifier";
		this.tbPitchModifier.Size = new Size(241, 45);
		this.tbPitchModifier.TabIndex = 95;
		this.tbPitchModifier.TickFrequency = 10;
		this.tbPitchModifier.TickStyle = TickStyle.Both;
		this.tbPitchModifier.Value = 100;
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(496, 406);
		this.btnCancel.Margin = new Padding(2);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(137, 26);
		this.btnCancel.TabIndex = 26;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = true;
		// 
		// btnOK
		// 
		this.btnOK.DialogResult = DialogResult.OK;
		this.btnOK.Location = new Point(11, 406);
		this.btnOK.Margin = new Padding(2);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new Size(481, 26);
		this.btnOK.TabIndex = 27;
		this.btnOK.Text = "Save";
		this.btnOK.UseVisualStyleBackColor = true;
		// 
		// PageCacheForm
		// 
		this.AcceptButton = this.btnOK;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new Size(644, 443);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.lblStatus);
		this.Controls.Add(this.gbHistory);
		this.Controls.Add(this.gbSettings);
		this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		this.Margin = new Padding(2);
		this.Name = "PageCacheForm";
		this.Text = "Select Voice";
		this.gbSettings.ResumeLayout(false);
		this.gbSettings.PerformLayout();
		((ISupportInitialize)this.tbPitchModifier).EndInit();
		this.gbHistory.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion

	#region Properties

	readonly SpeechService _speech;
	readonly AppSettings _settings;
	readonly ProfileStore _profiles;

	/// <summary>
	/// Wraps _voiceAndOrDeviceDisplays, so the combo sees list edits only after ResetBindings.
	/// </summary>
	readonly BindingList<object> VoiceAndOrDevicesBindingSource;
	readonly List<object> _voiceAndOrDeviceDisplays = new List<object>();

	ChatUser _user;

	private IContainer components;
	private GroupBox gbSettings;
	private Button btnReset;
	private TextBox tbRate;
	private Label lblRate;
	private TextBox tbVolume;
	private Label lblVolume;
	private Label lblVoice;
	private ComboBox cbVoices;
	private TextBox tbSelectText;
	private Button btnTest;
	private GroupBox gbHistory;
	private ListBox lbHistory;
	private Label lblStatus;
	private Label lbl_PitchShiftValue;
	private TrackBar tbPitchModifier;
	private Label lblPitchCaption;
	private Button btnCancel;
	private Button btnOK;

	#endregion
}

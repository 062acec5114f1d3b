/*
 * A modal WinForms dialog for choosing a speech voice with pitch, rate and volume, trying it out,
 * and saving the result as a new speaker assigned to a viewer. The constructor subscribes to the
 * speech service's events and fills a binding list behind the voice combo box from the service's
 * voices. Speech start and completion events are posted to the UI thread through BeginInvoke with
 * small state objects that update the status label and the history list. Double-clicking a history
 * entry copies its text, pitch, rate and voice back into the inputs. EditSpeaker shows the dialog
 * and, only after OK, builds the preset from the controls and writes it to the store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public class SpeakerVoiceForm : Form
	{
		private readonly SpeechService speechService;

		private readonly TtsSettings settings;

		private readonly SpeakerStore store;

		/// <summary>
		/// Wraps voiceItems, so changes made directly to that list appear in the combo box only
		/// after ResetBindings.
		/// </summary>
		private readonly BindingList<object> voiceBinding;

		private Viewer viewer;

		private IContainer components;

		private GroupBox grpTest;

		private Button btnReset;

		private TextBox txtRate;

		private Label lblRate;

		private TextBox txtPitch;

		private Label lblPitch;

		private Label lblVoice;

		private ComboBox cmbVoice;

		private TextBox txtTest;

		private Button btnTest;

		private GroupBox grpHistory;

		private ListBox lstHistory;

		private Label lblStatus;

		private Label lblVolumeValue;

		private TrackBar trkVolume;

		private Label lblVolume;

		private Button btnCancel;

		private Button btnSave;

		/// <summary>
		/// After the first voice refresh, index 0 holds a placeholder string and the service's
		/// voices follow it.
		/// </summary>
		private readonly List<object> voiceItems = new List<object>();

		public SpeakerVoiceForm(SpeechService speechService, TtsSettings settings, SpeakerStore store)
		{
			InitializeComponent();
			this.speechService = speechService;
			this.settings = settings;
			this.store = store;
			this.speechService.Started += OnSpeechStarted;
			this.speechService.Completed += OnSpeechCompleted;
			this.speechService.VoicesUpdated += OnVoicesUpdated;
			voiceItems.Add("C# (Roslyn)");
			voiceBinding = new BindingList<object>(voiceItems);
			cmbVoice.DataSource = voiceBinding;
			trkVolume.ValueChanged += OnVolumeChanged;
			// Called directly so the combo box shows the placeholder plus the current voices and
			// the test button state is set before the dialog opens.
			OnVoicesUpdated(null, EventArgs.Empty);
		}

		private void OnVolumeChanged(object sender, EventArgs e)
		{
			// The track bar spans 0 to 200, so a value of 150 becomes 1.50.
			float volume = (float)trkVolume.Value / 100f;
			lblVolumeValue.Text = string.Format("{0:n2}", volume);
		}

		public VoicePreset Draft
		{
			get
			{
				VoicePreset result = new VoicePreset
				{
					Pitch = InvariantDoubleExtensions.ToInvariantDouble(txtPitch.Text),
					Rate = InvariantDoubleExtensions.ToInvariantDouble(txtRate.Text),
					Volume = (float)trkVolume.Value / 100f
				};
				// Any selection that is not a VoiceInfo, such as the placeholder, gives an empty
				// name.
				VoiceInfo voice = cmbVoice.SelectedItem as VoiceInfo;
				if (voice != null)
				{
					result.Name = voice.GetName();
				}
				else
				{
					result.Name = "";
				}
				return result;
			}
		}

		public bool EditSpeaker(Form owner, Viewer viewer)
		{
			base.Owner = owner;
			StartPosition = FormStartPosition.CenterParent;
			this.viewer = viewer;
			base.Text = "Select Voice for '" + viewer.Display + "'";
			btnSave.Text = "Change Voice for '" + viewer.Display + "'";
			// Cancelling or closing returns false and leaves the store and viewer unchanged.
			if (ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			if (Draft == null)
			{
				return false;
			}
			// Each read of Draft builds a fresh preset from the current control values, so the
			// values saved are those shown when the dialog closed.
			DeviceModel speaker = store.AddSpeaker("Name^" + viewer.Name);
			store.AddVoice(speaker, Draft);
			viewer.Voice = speaker.Id;
			return true;
		}

		private void OnVoicesUpdated(object sender, EventArgs e)
		{
			voiceItems.Clear();
			voiceItems.Add("<Select Language>");
			voiceItems.AddRange(speechService.Voices.ToArray());
			voiceBinding.ResetBindings();
			// Testing is enabled only when at least one real voice follows the placeholder.
			btnTest.Enabled = voiceItems.Count > 1;
		}

		private void OnSpeechStarted(object sender, AudioSession session)
		{
			ListRefreshState state = new ListRefreshState();
			state.ParentForm = this;
			state.Session = session;
			// BeginInvoke needs a live window handle, so events that arrive before the handle
			// exists or after disposal are dropped.
			if (!base.IsHandleCreated || IsDisposed)
			{
				return;
			}
			BeginInvoke(new Action(state.UpdateVoiceList));
		}

		private void OnSpeechCompleted(object sender, AudioSession session)
		{
			StatusUpdateState state = new StatusUpdateState();
			state.ParentForm = this;
			state.Args = session;
			if (!base.IsHandleCreated || IsDisposed)
			{
				return;
			}
			BeginInvoke(new Action(state.UpdateStatusText));
		}

		private void OnHistoryDoubleClick(object sender, MouseEventArgs e)
		{
			AudioSession session = lstHistory.SelectedItem as AudioSession;
			if (session == null)
			{
				return;
			}
			txtTest.Text = session.GetText().Trim();
			txtPitch.Text = session.GetPitch().ToString();
			txtRate.Text = session.GetRate().ToString();
			// FindString returns -1 when no item matches, and setting -1 clears the selection.
			int index = cmbVoice.FindString(session.GetVoiceName());
			cmbVoice.SelectedIndex = index;
		}

		private void OnResetClick(object sender, EventArgs e)
		{
			txtTest.Text = "Predict: Auto Select";
			txtPitch.Text = "1";
			trkVolume.Value = 100;
			txtRate.Text = "0";
			// Index 0 is the placeholder entry, so no voice stays selected.
			cmbVoice.SelectedIndex = 0;
		}

		private void OnTestClick(object sender, EventArgs e)
		{
			VoicePreset preset = new VoicePreset
			{
				Pitch = InvariantDoubleExtensions.ToInvariantDouble(txtPitch.Text),
				Rate = InvariantDoubleExtensions.ToInvariantDouble(txtRate.Text),
				Volume = (float)trkVolume.Value / 100f
			};
			VoiceInfo voice = cmbVoice.SelectedItem as VoiceInfo;
			if (voice == null)
			{
				preset.Name = "";
			}
			else
			{
				preset.Name = voice.GetName();
			}
			TargetDisplay target = new TargetDisplay
			{
				Target = preset,
				Label = txtTest.Text
			};
			// ListRefreshState adds a started session to the history only when that session's
			// state is a TargetDisplay.
			speechService.SpeakText(txtTest.Text, preset, settings.textToSpeech.DeviceGuid, target);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			grpTest = new GroupBox();
			btnReset = new Button();
			txtRate = new TextBox();
			lblRate = new Label();
			txtPitch = new TextBox();
			lblPitch = new Label();
			lblVoice = new Label();
			cmbVoice = new ComboBox();
			txtTest = new TextBox();
			btnTest = new Button();
			grpHistory = new GroupBox();
			lstHistory = new ListBox();
			lblStatus = new Label();
			lblVolumeValue = new Label();
			trkVolume = new TrackBar();
			lblVolume = new Label();
			btnCancel = new Button();
			btnSave = new Button();
			grpTest.SuspendLayout();
			((ISupportInitialize)trkVolume).BeginInit();
			grpHistory.SuspendLayout();
			SuspendLayout();
			grpTest.Controls.Add(lblVolumeValue);
			grpTest.Controls.Add(trkVolume);
			grpTest.Controls.Add(lblVolume);
			grpTest.Controls.Add(btnReset);
			grpTest.Controls.Add(txtRate);
			grpTest.Controls.Add(lblRate);
			grpTest.Controls.Add(txtPitch);
			grpTest.Controls.Add(lblPitch);
			grpTest.Controls.Add(lblVoice);
			grpTest.Controls.Add(cmbVoice);
			grpTest.Controls.Add(txtTest);
			grpTest.Controls.Add(btnTest);
			grpTest.Location = new Point(11, 300);
			grpTest.Margin = new Padding(2);
			grpTest.Name = "groupBox1";
			grpTest.Padding = new Padding(2);
			grpTest.Size = new Size(622, 102);
			grpTest.TabIndex = 23;
			grpTest.TabStop = false;
			grpTest.Text = "Voice Predict:";
			btnReset.Location = new Point(551, 72);
			btnReset.Margin = new Padding(2);
			btnReset.Name = "btnReset";
			btnReset.Size = new Size(66, 26);
			btnReset.TabIndex = 10;
			btnReset.Text = "PLAY!";
			btnReset.UseVisualStyleBackColor = true;
			btnReset.Click += OnResetClick;
			txtRate.Location = new Point(113, 76);
			txtRate.Margin = new Padding(2);
			txtRate.Name = "txtVoiceModifer";
			txtRate.Size = new Size(36, 20);
			txtRate.TabIndex = 9;
			txtRate.Text = "0";
			lblRate.AutoSize = true;
			lblRate.Location = new Point(79, 79);
			lblRate.Margin = new Padding(2, 0, 2, 0);
			lblRate.Name = "lblRate";
			lblRate.Size = new Size(30, 13);
			lblRate.TabIndex = 8;
			lblRate.Text = "Voice:";
			txtPitch.Location = new Point(39, 76);
			txtPitch.Margin = new Padding(2);
			txtPitch.Name = "txtPitch";
			txtPitch.Size = new Size(36, 20);
			txtPitch.TabIndex = 5;
			txtPitch.Text = "1";
			lblPitch.AutoSize = true;
			lblPitch.Location = new Point(4, 79);
			lblPitch.Margin = new Padding(2, 0, 2, 0);
			lblPitch.Name = "label2";
			lblPitch.Size = new Size(31, 13);
			lblPitch.TabIndex = 4;
			lblPitch.Text = "Pitch:";
			lblVoice.AutoSize = true;
			lblVoice.Location = new Point(4, 20);
			lblVoice.Margin = new Padding(2, 0, 2, 0);
			lblVoice.Name = "label1";
			lblVoice.Size = new Size(34, 13);
			lblVoice.TabIndex = 3;
			lblVoice.Text = "Voice:";
			cmbVoice.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbVoice.DropDownWidth = 500;
			cmbVoice.FormattingEnabled = true;
			cmbVoice.Location = new Point(42, 17);
			cmbVoice.Margin = new Padding(2);
			cmbVoice.Name = "cmbVoiceList";
			cmbVoice.Size = new Size(576, 21);
			cmbVoice.TabIndex = 2;
			txtTest.Location = new Point(4, 46);
			txtTest.Margin = new Padding(2);
			txtTest.Name = "txtTest";
			txtTest.Size = new Size(300, 20);
			txtTest.TabIndex = 1;
			txtTest.Text = "Predict: Auto Select";
			btnTest.Location = new Point(551, 42);
			btnTest.Margin = new Padding(2);
			btnTest.Name = "btnAddVoice";
			btnTest.Size = new Size(66, 26);
			btnTest.TabIndex = 0;
			btnTest.Text = "Add";
			btnTest.UseVisualStyleBackColor = true;
			btnTest.Click += OnTestClick;
			grpHistory.Controls.Add(lstHistory);
			grpHistory.Location = new Point(11, 11);
			grpHistory.Margin = new Padding(2);
			grpHistory.Name = "grpHistory";
			grpHistory.Padding = new Padding(5);
			grpHistory.Size = new Size(622, 272);
			grpHistory.TabIndex = 24;
			grpHistory.TabStop = false;
			grpHistory.Text = "Voice Selection:";
			lstHistory.Dock = DockStyle.Fill;
			lstHistory.FormattingEnabled = true;
			lstHistory.Location = new Point(5, 18);
			lstHistory.Margin = new Padding(2);
			lstHistory.Name = "lstHistory";
			lstHistory.Size = new Size(612, 249);
			lstHistory.TabIndex = 1;
			lstHistory.MouseDoubleClick += OnHistoryDoubleClick;
			lblStatus.AutoSize = true;
			lblStatus.Location = new Point(11, 285);
			lblStatus.Margin = new Padding(2, 0, 2, 0);
			lblStatus.Name = "statusLabel";
			lblStatus.Size = new Size(52, 13);
			lblStatus.TabIndex = 25;
			lblStatus.Text = "Status: Ready";
			lblVolumeValue.AutoSize = true;
			lblVolumeValue.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			lblVolumeValue.Location = new Point(267, 73);
			lblVolumeValue.Margin = new Padding(2, 0, 2, 0);
			lblVolumeValue.Name = "lblVolumeValue";
			lblVolumeValue.Size = new Size(37, 13);
			lblVolumeValue.TabIndex = 96;
			lblVolumeValue.Text = "10.0s";
			trkVolume.LargeChange = 10;
			trkVolume.Location = new Point(305, 43);
			trkVolume.Maximum = 200;
			trkVolume.Name = "sldVoiceSelect";
			trkVolume.Size = new Size(241, 45);
			trkVolume.TabIndex = 95;
			trkVolume.TickFrequency = 10;
			trkVolume.TickStyle = TickStyle.Both;
			trkVolume.Value = 100;
			lblVolume.AutoSize = true;
			lblVolume.Location = new Point(227, 73);
			lblVolume.Margin = new Padding(2, 0, 2, 0);
			lblVolume.Name = "lblVolume";
			lblVolume.Size = new Size(42, 13);
			lblVolume.TabIndex = 94;
			lblVolume.Text = "0.50";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(496, 406);
			btnCancel.Margin = new Padding(2);
			btnCancel.Name = "btnDialogOK";
			btnCancel.Size = new Size(137, 26);
			btnCancel.TabIndex = 26;
			btnCancel.Text = "OK";
			btnCancel.UseVisualStyleBackColor = true;
			btnSave.DialogResult = DialogResult.OK;
			btnSave.Location = new Point(11, 406);
			btnSave.Margin = new Padding(2);
			btnSave.Name = "btnSave";
			btnSave.Size = new Size(481, 26);
			btnSave.TabIndex = 27;
			btnSave.Text = "Cancel";
			btnSave.UseVisualStyleBackColor = true;
			AcceptButton = btnSave;
			AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = btnCancel;
			base.ClientSize = new Size(644, 443);
			base.Controls.Add(btnSave);
			base.Controls.Add(btnCancel);
			base.Controls.Add(lblStatus);
			base.Controls.Add(grpHistory);
			base.Controls.Add(grpTest);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.Margin = new Padding(2);
			base.Name = "TestForm";
			Text = "Testing Voice";
			grpTest.ResumeLayout(false);
			grpTest.PerformLayout();
			((ISupportInitialize)trkVolume).EndInit();
			grpHistory.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		private sealed class ListRefreshState
		{
			public SpeakerVoiceForm ParentForm;

			public AudioSession Session;

			internal void UpdateVoiceList()
			{
				ParentForm.lblStatus.Text = "Status: Downloading Voice";
				// Sessions with any other state change the status text but are not listed.
				if (Session.GetState() is TargetDisplay)
				{
					ParentForm.lstHistory.Items.Add(Session);
				}
			}
		}

		private sealed class StatusUpdateState
		{
			public SpeakerVoiceForm ParentForm;

			public AudioSession Args;

			internal void UpdateStatusText()
			{
				// The session is placed in the message through its string form.
				ParentForm.lblStatus.Text = string.Format("Status: Error AddVoice. ({0})", Args);
			}
		}
	}

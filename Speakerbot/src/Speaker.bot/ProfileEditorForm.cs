/*
 * Lets the user type text, pick a voice from the speech service's voice list, set volume, pitch
 * and rate, and have the service speak it on the output device from the settings. The constructor
 * subscribes to the service's started, finished and voices-loaded events, and each handler posts
 * its UI change to the form's thread with BeginInvoke. Finished clips spoken from this editor go
 * into a history list, and double-clicking one copies its text and settings back into the inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class ProfileEditorForm : Form
{
	private readonly SpeechService speechService;

	private readonly TtsSettings settings;

	private readonly SpeakerPersistence presetStore;

	/// <summary>
	/// Index 0 always holds a placeholder entry, followed by the service's voices. voiceBinding
	/// wraps this same list, so edits reach the combo box only after ResetBindings.
	/// </summary>
	private readonly List<object> voiceItems = new List<object>();

	private readonly BindingList<object> voiceBinding;

	private IContainer components;

	private GroupBox groupBox2;

	private Button button1;

	private TextBox textBox3;

	private Label label6;

	private TextBox textBox2;

	private Label label8;

	private Label label10;

	private ComboBox comboBox1;

	private TextBox textBox1;

	private Button buttonReset;

	private GroupBox groupBox1;

	private ListBox listBox1;

	private Label label1;

	private Label label2;

	private TrackBar trackBar1;

	private Label label3;

	private Label label4;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ProfileEditorForm(SpeechService b, TtsSettings x, SpeakerPersistence y)
	{
		InitializeComponent();
		speechService = b;
		settings = x;
		presetStore = y;
		speechService.SpeechStarted += OnSpeechPlaying;
		speechService.SpeechFinished += OnSpeechFinished;
		speechService.VoicesLoaded += OnCleared;
		voiceItems.Add(Module.q<string>(268937517));
		voiceBinding = new BindingList<object>(voiceItems);
		comboBox1.DataSource = voiceBinding;
		// Called directly so the combo box shows the voices the service already holds, without
		// waiting for VoicesLoaded.
		OnCleared(null, EventArgs.Empty);
		trackBar1.ValueChanged += TrackBar1_ValueChanged;
		// Reading Handle forces the window handle to be created, so IsHandleCreated is true and
		// the handlers' BeginInvoke calls are not skipped before the form is shown.
		base.Handle.ToString();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TrackBar1_ValueChanged(object b, EventArgs x)
	{
		// The slider runs from 0 to 200 and maps to a rate of 0.0 to 2.0; for example, 150 gives
		// 1.5.
		float num = trackBar1.Value / 100f;
		label4.Text = string.Format(Module.q<string>(-1954236574), num);
	}

	public VoicePreset CurrentProfile
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			VoicePreset profile = new VoicePreset
			{
				Volume = (float)InvariantDoubleExtensions.ToInvariantDouble(textBox3.Text),
				Pitch = InvariantDoubleExtensions.ToInvariantDouble(textBox1.Text),
				Rate = trackBar1.Value / 100f
			};
			// The placeholder is not a VoiceInfo, so selecting it gives null and a fixed name is
			// used instead.
			VoiceInfo obj = comboBox1.SelectedItem as VoiceInfo;
			if (obj != null)
			{
				profile.Name = obj.Name;
			}
			else
			{
				profile.Name = Module.t<string>(-2131264421);
			}
			return profile;
		}
	}

	public void ShowAsChild(Form b)
	{
		Owner = b;
		StartPosition = FormStartPosition.CenterParent;
		Show();
		Focus();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnCleared(object b, EventArgs x)
	{
		voiceItems.Clear();
		voiceItems.Add(Module.q<string>(268937517));
		voiceItems.AddRange(speechService.Voices.ToArray());
		voiceBinding.ResetBindings();
		// The Enabled change runs on the form's thread whichever thread raised the event. The
		// speak button is enabled only when at least one real voice follows the placeholder.
		if (base.IsHandleCreated)
		{
			BeginInvoke(new Action(delegate
			{
				button1.Enabled = voiceItems.Count > 1;
			}));
		}
	}

	private void OnSpeechFinished(object b, VoiceClip x)
	{
		// BeginInvoke needs a live window handle, so the update is dropped once the form is
		// disposed or before its handle exists.
		if (!base.IsDisposed && base.IsHandleCreated)
		{
			BeginInvoke(new Action(delegate
			{
				label1.Text = Module.q<string>(1379432806);
				// Only clips whose context is a TargetDisplay enter the history, which is what
				// lets the double-click handler cast Context safely.
				if (x.Context is TargetDisplay)
				{
					listBox1.Items.Add(x);
				}
			}));
		}
	}

	private void OnSpeechPlaying(object b, VoiceClip x)
	{
		if (!base.IsDisposed && base.IsHandleCreated)
		{
			BeginInvoke(new Action(delegate
			{
				label1.Text = string.Format(Module.s<string>(-606383287), x);
			}));
		}
	}

	private void ListBox1_MouseDoubleClick(object b, MouseEventArgs x)
	{
		VoiceClip obj = listBox1.SelectedItem as VoiceClip;
		if (obj != null)
		{
			textBox2.Text = obj.Text.Trim();
			textBox3.Text = obj.Volume.ToString(CultureInfo.InvariantCulture);
			// Volume comes from the clip, but pitch and rate come from the preset stored in the
			// context; a rate of 1.25 puts the slider at 125.
			VoicePreset target = ((TargetDisplay)obj.Context).Target;
			textBox1.Text = target.Pitch.ToString(CultureInfo.InvariantCulture);
			trackBar1.Value = (int)Math.Round(target.Rate * 100f);
			// FindString returns -1 when no entry matches, which leaves the combo box with no
			// selection.
			comboBox1.SelectedIndex = comboBox1.FindString(obj.VoiceName);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ButtonReset_Click(object b, EventArgs x)
	{
		textBox2.Text = Module.p<string>(21830003);
		textBox3.Text = Module.p<string>(-1483223770);
		// A slider value of 100 means a rate of 1.0, and index 0 selects the placeholder voice
		// entry.
		trackBar1.Value = 100;
		textBox1.Text = Module.s<string>(-177027340);
		comboBox1.SelectedIndex = 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Button1_Click(object b, EventArgs x)
	{
		VoicePreset obj2 = new VoicePreset
		{
			Volume = (float)InvariantDoubleExtensions.ToInvariantDouble(textBox3.Text),
			Pitch = InvariantDoubleExtensions.ToInvariantDouble(textBox1.Text),
			Rate = trackBar1.Value / 100f
		};
		VoiceInfo obj = comboBox1.SelectedItem as VoiceInfo;
		if (obj == null)
		{
			obj2.Name = Module.t<string>(1661798637);
		}
		else
		{
			obj2.Name = obj.Name;
		}
		TargetDisplay request = new TargetDisplay
		{
			Target = obj2,
			Label = textBox2.Text
		};
		// The TargetDisplay travels with the request as the clip's context, so OnSpeechFinished
		// can recognise the clip and add it to the history list.
		speechService.SpeakText(textBox2.Text, obj2, settings.textToSpeech.DeviceGuid, request);
	}

	protected override void Dispose(bool b)
	{
		if (b && components != null)
		{
			components.Dispose();
		}
		base.Dispose(b);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		groupBox2 = new GroupBox();
		textBox3 = new TextBox();
		label6 = new Label();
		textBox2 = new TextBox();
		label8 = new Label();
		label10 = new Label();
		comboBox1 = new ComboBox();
		textBox1 = new TextBox();
		buttonReset = new Button();
		groupBox1 = new GroupBox();
		listBox1 = new ListBox();
		label1 = new Label();
		label2 = new Label();
		trackBar1 = new TrackBar();
		label3 = new Label();
		label4 = new Label();
		button1 = new Button();
		groupBox2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)trackBar1).BeginInit();
		groupBox1.SuspendLayout();
		SuspendLayout();
		groupBox2.Controls.Add(label4);
		groupBox2.Controls.Add(label3);
		groupBox2.Controls.Add(trackBar1);
		groupBox2.Controls.Add(textBox3);
		groupBox2.Controls.Add(label6);
		groupBox2.Controls.Add(label8);
		groupBox2.Controls.Add(label10);
		groupBox2.Controls.Add(comboBox1);
		groupBox2.Controls.Add(textBox1);
		groupBox2.Controls.Add(buttonReset);
		groupBox2.Location = new System.Drawing.Point(11, 11);
		groupBox2.Margin = new Padding(2);
		groupBox2.Name = Module.p<string>(-1472568174);
		groupBox2.Padding = new Padding(2);
		groupBox2.Size = new System.Drawing.Size(622, 89);
		groupBox2.TabIndex = 23;
		groupBox2.TabStop = false;
		groupBox2.Text = Module.r<string>(-1872702978);
		textBox3.Location = new System.Drawing.Point(42, 53);
		textBox3.Margin = new Padding(2);
		textBox3.Name = Module.s<string>(-1113236154);
		textBox3.Size = new System.Drawing.Size(36, 20);
		textBox3.TabIndex = 5;
		textBox3.Text = Module.r<string>(-800451270);
		label6.AutoSize = true;
		label6.Location = new System.Drawing.Point(7, 56);
		label6.Margin = new Padding(2, 0, 2, 0);
		label6.Name = Module.t<string>(727684045);
		label6.Size = new System.Drawing.Size(31, 13);
		label6.TabIndex = 4;
		label6.Text = Module.r<string>(595531457);
		label8.AutoSize = true;
		label8.Location = new System.Drawing.Point(82, 56);
		label8.Margin = new Padding(2, 0, 2, 0);
		label8.Name = Module.s<string>(-881348748);
		label8.Size = new System.Drawing.Size(30, 13);
		label8.TabIndex = 8;
		label8.Text = Module.q<string>(-698008825);
		label10.AutoSize = true;
		label10.Location = new System.Drawing.Point(4, 20);
		label10.Margin = new Padding(2, 0, 2, 0);
		label10.Name = Module.t<string>(1987116653);
		label10.Size = new System.Drawing.Size(34, 13);
		label10.TabIndex = 3;
		label10.Text = Module.q<string>(-164074609);
		comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
		comboBox1.DropDownWidth = 500;
		comboBox1.FormattingEnabled = true;
		comboBox1.Location = new System.Drawing.Point(42, 17);
		comboBox1.Margin = new Padding(2);
		comboBox1.Name = Module.r<string>(-1322620066);
		comboBox1.Size = new System.Drawing.Size(576, 21);
		comboBox1.TabIndex = 2;
		textBox1.Location = new System.Drawing.Point(116, 53);
		textBox1.Margin = new Padding(2);
		textBox1.Name = Module.s<string>(1248593067);
		textBox1.Size = new System.Drawing.Size(36, 20);
		textBox1.TabIndex = 9;
		textBox1.Text = Module.p<string>(-281347878);
		buttonReset.Location = new System.Drawing.Point(552, 49);
		buttonReset.Margin = new Padding(2);
		buttonReset.Name = Module.r<string>(-1314151421);
		buttonReset.Size = new System.Drawing.Size(66, 26);
		buttonReset.TabIndex = 10;
		buttonReset.Text = Module.q<string>(-1765145671);
		buttonReset.UseVisualStyleBackColor = true;
		buttonReset.Click += ButtonReset_Click;
		groupBox1.Controls.Add(listBox1);
		groupBox1.Location = new System.Drawing.Point(11, 294);
		groupBox1.Margin = new Padding(2);
		groupBox1.Name = Module.t<string>(-1843205328);
		groupBox1.Padding = new Padding(5);
		groupBox1.Size = new System.Drawing.Size(622, 138);
		groupBox1.TabIndex = 24;
		groupBox1.TabStop = false;
		groupBox1.Text = Module.t<string>(416775177);
		listBox1.Dock = DockStyle.Fill;
		listBox1.FormattingEnabled = true;
		listBox1.Location = new System.Drawing.Point(5, 18);
		listBox1.Margin = new Padding(2);
		listBox1.Name = Module.r<string>(1437014304);
		listBox1.Size = new System.Drawing.Size(612, 115);
		listBox1.TabIndex = 1;
		listBox1.MouseDoubleClick += ListBox1_MouseDoubleClick;
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(11, 275);
		label1.Margin = new Padding(2, 0, 2, 0);
		label1.Name = Module.s<string>(2122087031);
		label1.Size = new System.Drawing.Size(52, 13);
		label1.TabIndex = 25;
		label1.Text = Module.p<string>(-1707118991);
		textBox2.Location = new System.Drawing.Point(14, 121);
		textBox2.Margin = new Padding(2);
		textBox2.Multiline = true;
		textBox2.Name = Module.r<string>(102620475);
		textBox2.Size = new System.Drawing.Size(619, 110);
		textBox2.TabIndex = 1;
		textBox2.Text = Module.q<string>(-808948616);
		label2.AutoSize = true;
		label2.Location = new System.Drawing.Point(11, 106);
		label2.Name = Module.q<string>(441996500);
		label2.Size = new System.Drawing.Size(74, 13);
		label2.TabIndex = 26;
		label2.Text = Module.r<string>(568974761);
		trackBar1.LargeChange = 10;
		trackBar1.Location = new System.Drawing.Point(305, 43);
		trackBar1.Maximum = 200;
		trackBar1.Name = Module.q<string>(1399106913);
		trackBar1.Size = new System.Drawing.Size(241, 45);
		trackBar1.TabIndex = 95;
		trackBar1.TickFrequency = 10;
		trackBar1.TickStyle = TickStyle.Both;
		trackBar1.Value = 100;
		label3.AutoSize = true;
		label3.Location = new System.Drawing.Point(227, 56);
		label3.Margin = new Padding(2, 0, 2, 0);
		label3.Name = Module.p<string>(-1427825137);
		label3.Size = new System.Drawing.Size(42, 13);
		label3.TabIndex = 94;
		label3.Text = Module.p<string>(-1796921174);
		label4.AutoSize = true;
		label4.Font = new Font(Module.t<string>(892461714), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		label4.Location = new System.Drawing.Point(267, 56);
		label4.Margin = new Padding(2, 0, 2, 0);
		label4.Name = Module.s<string>(-1508838037);
		label4.Size = new System.Drawing.Size(37, 13);
		label4.TabIndex = 96;
		label4.Text = Module.s<string>(175898724);
		button1.Location = new System.Drawing.Point(11, 235);
		button1.Margin = new Padding(2);
		button1.Name = Module.q<string>(340894887);
		button1.Size = new System.Drawing.Size(622, 26);
		button1.TabIndex = 0;
		button1.Text = Module.t<string>(-791947946);
		button1.UseVisualStyleBackColor = true;
		button1.Click += Button1_Click;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(644, 443);
		Controls.Add(label2);
		Controls.Add(label1);
		Controls.Add(groupBox1);
		Controls.Add(button1);
		Controls.Add(textBox2);
		Controls.Add(groupBox2);
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		Margin = new Padding(2);
		Name = Module.r<string>(1674522238);
		Text = Module.r<string>(-2073449138);
		groupBox2.ResumeLayout(performLayout: false);
		groupBox2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)trackBar1).EndInit();
		groupBox1.ResumeLayout(performLayout: false);
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}

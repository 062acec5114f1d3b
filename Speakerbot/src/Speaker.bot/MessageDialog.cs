/*
 * Shows a modal Windows Forms message dialog with a caption, a message and a standard system icon,
 * in three forms: one with a checkbox whose state is handed back, a plain one, and an OK-only one
 * that can count down and then close itself as if OK were pressed. Each Show method sets the
 * owner, texts and icon, removes the controls its form does not use, then blocks in ShowDialog and
 * returns the resulting DialogResult. The countdown shares _countdownTimer, _countdownActive and
 * _remainingSeconds between StartCountdown, the tick handler and StopCountdown.
 * InitializeComponent builds the nested docked panels once, and the static helpers below it each
 * wrap a single property set or call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class MessageDialog : Form
{
	/// <summary>
	/// Created only by StartCountdown; StopCountdown disposes it and sets it back to null, and
	/// OkButton_Click checks for null to decide whether there is a countdown to tear down.
	/// </summary>
	private Timer _countdownTimer;

	/// <summary>
	/// Lets the tick handler ignore a tick that is still delivered after StopCountdown has run.
	/// </summary>
	private bool _countdownActive;

	private IContainer components;

	private Button _cancelButton;

	private Button _okButton;

	private CheckBox _checkBox;

	private Label _messageLabel;

	private PictureBox _iconPictureBox;

	private Panel _iconPanel;

	private Panel _contentPanel;

	private Panel _messagePanel;

	private Panel _checkBoxPanel;

	private Panel _buttonPanel;

	private Panel _buttonSpacerPanel;

	private Panel _iconSpacerPanel;

	/// <summary>
	/// Plain OK caption; the countdown text is formatted from it plus the remaining seconds, and it
	/// is put back when the count reaches zero.
	/// </summary>
	private string _okButtonText = string.Empty;

	/// <summary>
	/// Only the tick handler reads this, and that handler is attached only after StartCountdown
	/// overwrites the value, so the initial 5 is never read.
	/// </summary>
	private int _remainingSeconds = 5;

	public MessageDialog()
	{
		InitializeComponent();
		// Applied after InitializeComponent so it replaces the designer font; child controls with
		// no font of their own inherit it from the form.
		SetFont(this, GetMessageBoxFont());
		// Only the Cancel button has its own DialogResult, so OK needs this handler to set the
		// form's result and close the modal dialog.
		AddClickHandler(_okButton, OkButton_Click);
	}

	private void OkButton_Click(object sender, EventArgs e)
	{
		if (_countdownTimer != null)
		{
			StopCountdown();
		}
		// Setting DialogResult on a form shown with ShowDialog closes it and makes ShowDialog
		// return OK.
		SetDialogResult(this, DialogResult.OK);
	}

	private void SetMessageIcon(MessageBoxIcon icon)
	{
		// Error and Stop share the Hand value, Warning shares Exclamation and Information shares
		// Asterisk; any other value, such as None, leaves the picture box empty and the form icon
		// unchanged.
		switch (icon)
		{
		case MessageBoxIcon.Hand:
			SetImage(_iconPictureBox, IconToBitmap(GetErrorIcon()));
			SetIcon(this, GetErrorIcon());
			break;
		case MessageBoxIcon.Question:
			SetImage(_iconPictureBox, IconToBitmap(GetQuestionIcon()));
			SetIcon(this, GetQuestionIcon());
			break;
		case MessageBoxIcon.Exclamation:
			SetImage(_iconPictureBox, IconToBitmap(GetWarningIcon()));
			SetIcon(this, GetWarningIcon());
			break;
		case MessageBoxIcon.Asterisk:
			SetImage(_iconPictureBox, IconToBitmap(GetInformationIcon()));
			SetIcon(this, GetInformationIcon());
			break;
		}
	}

	/// <summary>
	/// isChecked is read only after ShowDialog returns, so it reflects the box at close time
	/// whether the user chose OK or Cancel.
	/// </summary>
	public DialogResult ShowMessageWithCheckBox(Form owner, string caption, string message, string checkBoxText, MessageBoxIcon icon, out bool isChecked)
	{
		SetOwner(this, owner);
		SetText(this, caption);
		SetText(_messageLabel, message);
		SetMessageIcon(icon);
		isChecked = false;
		SetText(_checkBox, checkBoxText);
		DialogResult result = RunDialog(this);
		isChecked = GetChecked(_checkBox);
		return result;
	}

	public DialogResult ShowSimpleDialog(Form owner, string caption, string message, MessageBoxIcon icon)
	{
		SetOwner(this, owner);
		SetText(this, caption);
		SetText(_messageLabel, message);
		SetMessageIcon(icon);
		SetEnabled(_checkBox, false);
		// Taking the checkbox panel out of the auto-sizing content panel closes the gap it would
		// leave above the buttons.
		RemoveControl(GetControlCollection(_contentPanel), _checkBoxPanel);
		return RunDialog(this);
	}

	/// <summary>
	/// Removes Cancel and its spacer so only OK stays. With seconds = 5, the button shows the base
	/// text formatted with 5 and the timer starts before ShowDialog; its ticks are handled once the
	/// modal loop is pumping messages. Without seconds, OK shows the plain text and nothing closes
	/// the dialog automatically.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DialogResult ShowCountdownDialog(Form owner, string caption, string message, MessageBoxIcon icon, int? seconds = null)
	{
		SetOwner(this, owner);
		SetMessageIcon(icon);
		SetText(this, caption);
		SetText(_messageLabel, message);
		SetEnabled(_checkBox, false);
		RemoveControl(GetControlCollection(_contentPanel), _checkBoxPanel);
		RemoveControl(GetControlCollection(_buttonPanel), _cancelButton);
		RemoveControl(GetControlCollection(_buttonPanel), _buttonSpacerPanel);
		_okButtonText = Module.t<string>(-1746356313);
		// A value of 0 or less is not rejected: the first tick takes it to -1 or lower, which
		// fails the > 0 test and closes the dialog after about one second.
		if (seconds.HasValue)
		{
			SetText(_okButton, FormatText(Module.q<string>(-2126566220), _okButtonText, seconds.Value));
			StartCountdown(seconds.Value);
		}
		else
		{
			SetText(_okButton, _okButtonText);
		}
		return RunDialog(this);
	}

	private void StartCountdown(int seconds)
	{
		_remainingSeconds = seconds;
		_countdownActive = true;
		_countdownTimer = CreateTimer();
		// 1000 ms, so the first tick arrives about one second after the start and each tick stands
		// for one elapsed second.
		SetTimerInterval(_countdownTimer, 1000);
		AddTimerTick(_countdownTimer, CountdownTimer_Tick);
		StartTimer(_countdownTimer);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void CountdownTimer_Tick(object sender, EventArgs e)
	{
		if (!_countdownActive)
		{
			return;
		}
		// Example with 3 seconds: the button shows 3, then 2 after the first tick, then 1 after
		// the second; the third tick reaches 0, restores the plain text and closes the dialog
		// about three seconds after it opened.
		_remainingSeconds--;
		if (_remainingSeconds > 0)
		{
			SetText(_okButton, FormatText(Module.t<string>(-406125847), _okButtonText, _remainingSeconds));
		}
		else
		{
			SetText(_okButton, _okButtonText);
			// Goes through the same path as a user click, so the timer is stopped and disposed
			// before the dialog result is set.
			OkButton_Click(null, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Unsubscribes before stopping and disposing the timer so no queued tick reaches the handler;
	/// a second call finds the timer null and only clears the flag.
	/// </summary>
	private void StopCountdown()
	{
		if (_countdownTimer != null)
		{
			RemoveTimerTick(_countdownTimer, CountdownTimer_Tick);
			StopTimer(_countdownTimer);
			DisposeComponent(_countdownTimer);
			_countdownTimer = null;
		}
		_countdownActive = false;
	}

	protected override void Dispose(bool disposing)
	{
		// The designer container is released only on an explicit Dispose, not during finalization.
		if (disposing && components != null)
		{
			DisposeObject(components);
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The form holds _iconPanel docked left and _contentPanel filling the rest. Inside the content
	/// panel, the message panel fills the space while the checkbox and button panels dock to the
	/// bottom. Docking handles controls in reverse order of adding, so Cancel is placed rightmost
	/// in the 294-wide button panel at 294 - 75 = 219, the spacer at 219 - 6 = 213, and OK at 213 -
	/// 75 = 138. The label's maximum width of 294 with height 0 makes long text wrap and grow
	/// downward, and the form then auto-sizes around it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		_cancelButton = CreateButton();
		_okButton = CreateButton();
		_checkBox = CreateCheckBox();
		_messageLabel = CreateLabel();
		_iconPictureBox = CreatePictureBox();
		_iconPanel = CreatePanel();
		_contentPanel = CreatePanel();
		_messagePanel = CreatePanel();
		_checkBoxPanel = CreatePanel();
		_buttonPanel = CreatePanel();
		_buttonSpacerPanel = CreatePanel();
		_iconSpacerPanel = CreatePanel();
		BeginInit(_iconPictureBox);
		SuspendControlLayout(_iconPanel);
		SuspendControlLayout(_contentPanel);
		SuspendControlLayout(_messagePanel);
		SuspendControlLayout(_checkBoxPanel);
		SuspendControlLayout(_buttonPanel);
		SuspendFormLayout(this);
		SetButtonResult(_cancelButton, DialogResult.Cancel);
		SetDock(_cancelButton, DockStyle.Right);
		SetLocation(_cancelButton, new Point(219, 0));
		SetName(_cancelButton, Module.s<string>(-894862663));
		SetSize(_cancelButton, new Size(75, 28));
		SetTabIndex(_cancelButton, 0);
		SetText(_cancelButton, Module.q<string>(-1107702408));
		SetUseVisualStyleBackColor(_cancelButton, true);
		SetDock(_okButton, DockStyle.Right);
		SetLocation(_okButton, new Point(138, 0));
		SetName(_okButton, Module.r<string>(-1396143614));
		SetSize(_okButton, new Size(75, 28));
		SetTabIndex(_okButton, 1);
		SetText(_okButton, Module.s<string>(-835209253));
		SetUseVisualStyleBackColor(_okButton, true);
		SetAutoSize(_checkBox, true);
		SetDock(_checkBox, DockStyle.Fill);
		SetLocation(_checkBox, new Point(0, 0));
		SetName(_checkBox, Module.q<string>(1149537264));
		SetSize(_checkBox, new Size(294, 17));
		SetTabIndex(_checkBox, 2);
		SetText(_checkBox, Module.q<string>(1110734366));
		SetUseVisualStyleBackColor(_checkBox, true);
		SetAutoSize(_messageLabel, true);
		SetDock(_messageLabel, DockStyle.Fill);
		SetLocation(_messageLabel, new Point(0, 0));
		SetMaximumSize(_messageLabel, new Size(294, 0));
		SetName(_messageLabel, Module.s<string>(957717052));
		SetSize(_messageLabel, new Size(162, 13));
		SetTabIndex(_messageLabel, 3);
		SetText(_messageLabel, Module.r<string>(-955002326));
		SetDock(_iconPictureBox, DockStyle.Top);
		SetLocation(_iconPictureBox, new Point(12, 12));
		SetMinimumSize(_iconPictureBox, new Size(32, 32));
		SetName(_iconPictureBox, Module.p<string>(-116868597));
		SetSize(_iconPictureBox, new Size(32, 32));
		SetPictureSizeMode(_iconPictureBox, PictureBoxSizeMode.Zoom);
		SetPictureTabIndex(_iconPictureBox, 4);
		SetPictureTabStop(_iconPictureBox, false);
		SetAutoSize(_iconPanel, true);
		SetPanelAutoSizeMode(_iconPanel, AutoSizeMode.GrowAndShrink);
		AddControl(GetControlCollection(_iconPanel), _iconSpacerPanel);
		AddControl(GetControlCollection(_iconPanel), _iconPictureBox);
		SetDock(_iconPanel, DockStyle.Left);
		SetLocation(_iconPanel, new Point(0, 0));
		SetMinimumSize(_iconPanel, new Size(44, 0));
		SetName(_iconPanel, Module.r<string>(-2125604706));
		SetPadding(_iconPanel, new Padding(12, 12, 0, 12));
		SetSize(_iconPanel, new Size(44, 109));
		SetTabIndex(_iconPanel, 5);
		SetAutoSize(_contentPanel, true);
		SetPanelAutoSizeMode(_contentPanel, AutoSizeMode.GrowAndShrink);
		AddControl(GetControlCollection(_contentPanel), _messagePanel);
		AddControl(GetControlCollection(_contentPanel), _checkBoxPanel);
		AddControl(GetControlCollection(_contentPanel), _buttonPanel);
		SetDock(_contentPanel, DockStyle.Fill);
		SetLocation(_contentPanel, new Point(44, 0));
		SetName(_contentPanel, Module.p<string>(-9864639));
		SetPadding(_contentPanel, new Padding(12));
		SetSize(_contentPanel, new Size(318, 109));
		SetTabIndex(_contentPanel, 6);
		SetAutoSize(_messagePanel, true);
		SetPanelAutoSizeMode(_messagePanel, AutoSizeMode.GrowAndShrink);
		AddControl(GetControlCollection(_messagePanel), _messageLabel);
		SetDock(_messagePanel, DockStyle.Fill);
		SetLocation(_messagePanel, new Point(12, 12));
		SetName(_messagePanel, Module.q<string>(-1746564445));
		SetPadding(_messagePanel, new Padding(0, 0, 0, 12));
		SetSize(_messagePanel, new Size(294, 34));
		SetTabIndex(_messagePanel, 4);
		SetAutoSize(_checkBoxPanel, true);
		AddControl(GetControlCollection(_checkBoxPanel), _checkBox);
		SetDock(_checkBoxPanel, DockStyle.Bottom);
		SetLocation(_checkBoxPanel, new Point(12, 46));
		SetName(_checkBoxPanel, Module.t<string>(967228285));
		SetPadding(_checkBoxPanel, new Padding(0, 0, 0, 6));
		SetSize(_checkBoxPanel, new Size(294, 23));
		SetTabIndex(_checkBoxPanel, 5);
		AddControl(GetControlCollection(_buttonPanel), _okButton);
		AddControl(GetControlCollection(_buttonPanel), _buttonSpacerPanel);
		AddControl(GetControlCollection(_buttonPanel), _cancelButton);
		SetDock(_buttonPanel, DockStyle.Bottom);
		SetLocation(_buttonPanel, new Point(12, 69));
		SetName(_buttonPanel, Module.t<string>(-987874639));
		SetSize(_buttonPanel, new Size(294, 28));
		SetTabIndex(_buttonPanel, 6);
		SetDock(_buttonSpacerPanel, DockStyle.Right);
		SetLocation(_buttonSpacerPanel, new Point(213, 0));
		SetName(_buttonSpacerPanel, Module.t<string>(1840765464));
		SetSize(_buttonSpacerPanel, new Size(6, 28));
		SetTabIndex(_buttonSpacerPanel, 2);
		SetDock(_iconSpacerPanel, DockStyle.Fill);
		SetLocation(_iconSpacerPanel, new Point(12, 44));
		SetName(_iconSpacerPanel, Module.s<string>(-282418009));
		SetSize(_iconSpacerPanel, new Size(32, 53));
		SetTabIndex(_iconSpacerPanel, 5);
		SetAutoScaleDimensions(this, new SizeF(6f, 13f));
		SetAutoScaleMode(this, AutoScaleMode.Font);
		SetAutoSize(this, true);
		SetFormAutoSizeMode(this, AutoSizeMode.GrowAndShrink);
		SetCancelButton(this, _cancelButton);
		SetClientSize(this, new Size(362, 109));
		AddControl(GetFormControlCollection(this), _contentPanel);
		AddControl(GetFormControlCollection(this), _iconPanel);
		SetFormBorderStyle(this, FormBorderStyle.FixedDialog);
		SetMaximizeBox(this, false);
		SetMinimizeBox(this, false);
		SetMinimumSize(this, new Size(378, 39));
		SetControlName(this, Module.s<string>(-711109155));
		SetStartPosition(this, FormStartPosition.CenterParent);
		SetText(this, Module.r<string>(1027053339));
		EndInit(_iconPictureBox);
		ResumeControlLayout(_iconPanel, false);
		ResumeControlLayout(_contentPanel, false);
		PerformControlLayout(_contentPanel);
		ResumeControlLayout(_messagePanel, false);
		PerformControlLayout(_messagePanel);
		ResumeControlLayout(_checkBoxPanel, false);
		PerformControlLayout(_checkBoxPanel);
		ResumeControlLayout(_buttonPanel, false);
		ResumeFormLayout(this, false);
		PerformFormLayout(this);
	}

	/// <summary>
	/// The font the system uses for its own message boxes, so this dialog matches them.
	/// </summary>
	internal static Font GetMessageBoxFont()
	{
		return SystemFonts.MessageBoxFont;
	}

	internal static void SetFont(Control control, Font font)
	{
		control.Font = font;
	}

	internal static void AddClickHandler(Control control, EventHandler handler)
	{
		control.Click += handler;
	}

	internal static void SetDialogResult(Form form, DialogResult result)
	{
		form.DialogResult = result;
	}

	internal static Icon GetWarningIcon()
	{
		return SystemIcons.Warning;
	}

	/// <summary>
	/// Each call makes a new bitmap, so SetMessageIcon creates a fresh one every time it assigns
	/// the picture box.
	/// </summary>
	internal static Bitmap IconToBitmap(Icon icon)
	{
		return icon.ToBitmap();
	}

	internal static void SetImage(PictureBox pictureBox, Image image)
	{
		pictureBox.Image = image;
	}

	internal static void SetIcon(Form form, Icon icon)
	{
		form.Icon = icon;
	}

	internal static Icon GetQuestionIcon()
	{
		return SystemIcons.Question;
	}

	internal static Icon GetInformationIcon()
	{
		return SystemIcons.Information;
	}

	internal static Icon GetErrorIcon()
	{
		return SystemIcons.Error;
	}

	internal static void SetOwner(Form form, Form owner)
	{
		form.Owner = owner;
	}

	internal static void SetText(Control control, string text)
	{
		control.Text = text;
	}

	/// <summary>
	/// Blocks until the form closes; closing it with the title-bar close box also yields Cancel.
	/// </summary>
	internal static DialogResult RunDialog(Form form)
	{
		return form.ShowDialog();
	}

	internal static bool GetChecked(CheckBox checkBox)
	{
		return checkBox.Checked;
	}

	internal static void SetEnabled(Control control, bool enabled)
	{
		control.Enabled = enabled;
	}

	internal static Control.ControlCollection GetControlCollection(Control control)
	{
		return control.Controls;
	}

	/// <summary>
	/// Remove only detaches the control; it is not disposed and its field still refers to it.
	/// </summary>
	internal static void RemoveControl(Control.ControlCollection controls, Control control)
	{
		controls.Remove(control);
	}

	/// <summary>
	/// string.Format throws FormatException if the format refers to an index above 1.
	/// </summary>
	internal static string FormatText(string format, object arg0, object arg1)
	{
		return string.Format(format, arg0, arg1);
	}

	internal static Timer CreateTimer()
	{
		// This is the Windows Forms timer, which raises Tick on the UI thread through the message
		// loop, so the handler can change controls directly.
		return new Timer();
	}

	internal static void SetTimerInterval(Timer timer, int interval)
	{
		timer.Interval = interval;
	}

	internal static void AddTimerTick(Timer timer, EventHandler handler)
	{
		timer.Tick += handler;
	}

	internal static void StartTimer(Timer timer)
	{
		timer.Start();
	}

	internal static void RemoveTimerTick(Timer timer, EventHandler handler)
	{
		timer.Tick -= handler;
	}

	internal static void StopTimer(Timer timer)
	{
		timer.Stop();
	}

	internal static void DisposeComponent(Component component)
	{
		component.Dispose();
	}

	internal static void DisposeObject(IDisposable disposable)
	{
		disposable.Dispose();
	}

	internal static Button CreateButton()
	{
		return new Button();
	}

	internal static CheckBox CreateCheckBox()
	{
		return new CheckBox();
	}

	internal static Label CreateLabel()
	{
		return new Label();
	}

	internal static PictureBox CreatePictureBox()
	{
		return new PictureBox();
	}

	internal static Panel CreatePanel()
	{
		return new Panel();
	}

	internal static void BeginInit(ISupportInitialize component)
	{
		component.BeginInit();
	}

	internal static void SuspendControlLayout(Control control)
	{
		control.SuspendLayout();
	}

	internal static void SuspendFormLayout(Control control)
	{
		control.SuspendLayout();
	}

	internal static void SetButtonResult(Button button, DialogResult result)
	{
		button.DialogResult = result;
	}

	internal static void SetDock(Control control, DockStyle dock)
	{
		control.Dock = dock;
	}

	internal static void SetLocation(Control control, Point location)
	{
		control.Location = location;
	}

	internal static void SetName(Control control, string name)
	{
		control.Name = name;
	}

	internal static void SetSize(Control control, Size size)
	{
		control.Size = size;
	}

	internal static void SetTabIndex(Control control, int tabIndex)
	{
		control.TabIndex = tabIndex;
	}

	internal static void SetUseVisualStyleBackColor(ButtonBase button, bool value)
	{
		button.UseVisualStyleBackColor = value;
	}

	internal static void SetAutoSize(Control control, bool value)
	{
		control.AutoSize = value;
	}

	internal static void SetMaximumSize(Control control, Size size)
	{
		control.MaximumSize = size;
	}

	internal static void SetMinimumSize(Control control, Size size)
	{
		control.MinimumSize = size;
	}

	internal static void SetPictureSizeMode(PictureBox pictureBox, PictureBoxSizeMode mode)
	{
		pictureBox.SizeMode = mode;
	}

	internal static void SetPictureTabIndex(PictureBox pictureBox, int tabIndex)
	{
		pictureBox.TabIndex = tabIndex;
	}

	internal static void SetPictureTabStop(PictureBox pictureBox, bool value)
	{
		pictureBox.TabStop = value;
	}

	internal static void SetPanelAutoSizeMode(Panel panel, AutoSizeMode mode)
	{
		panel.AutoSizeMode = mode;
	}

	internal static void AddControl(Control.ControlCollection controls, Control control)
	{
		controls.Add(control);
	}

	internal static void SetPadding(Control control, Padding padding)
	{
		control.Padding = padding;
	}

	internal static void SetAutoScaleDimensions(ContainerControl control, SizeF dimensions)
	{
		control.AutoScaleDimensions = dimensions;
	}

	internal static void SetAutoScaleMode(ContainerControl control, AutoScaleMode mode)
	{
		control.AutoScaleMode = mode;
	}

	internal static void SetFormAutoSizeMode(Form form, AutoSizeMode mode)
	{
		form.AutoSizeMode = mode;
	}

	internal static void SetCancelButton(Form form, IButtonControl button)
	{
		form.CancelButton = button;
	}

	internal static void SetClientSize(Form form, Size size)
	{
		form.ClientSize = size;
	}

	internal static Control.ControlCollection GetFormControlCollection(Control control)
	{
		return control.Controls;
	}

	internal static void SetFormBorderStyle(Form form, FormBorderStyle style)
	{
		form.FormBorderStyle = style;
	}

	internal static void SetMaximizeBox(Form form, bool value)
	{
		form.MaximizeBox = value;
	}

	internal static void SetMinimizeBox(Form form, bool value)
	{
		form.MinimizeBox = value;
	}

	internal static void SetControlName(Control control, string name)
	{
		control.Name = name;
	}

	internal static void SetStartPosition(Form form, FormStartPosition position)
	{
		form.StartPosition = position;
	}

	internal static void EndInit(ISupportInitialize component)
	{
		component.EndInit();
	}

	/// <summary>
	/// InitializeComponent passes false here and then calls PerformLayout explicitly, so each panel
	/// is laid out once after all its children are in place.
	/// </summary>
	internal static void ResumeControlLayout(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformControlLayout(Control control)
	{
		control.PerformLayout();
	}

	internal static void ResumeFormLayout(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformFormLayout(Control control)
	{
		// Runs the final form layout, which sizes the auto-sized form around its docked panels.
		control.PerformLayout();
	}
}

/*
 * Shows a modal OK/Cancel dialog with a message and an optional system icon. One entry point also
 * shows a checkbox and reports its state; the other removes the checkbox row. Both fill the same
 * controls, then block in ShowDialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class MessageDialog : Form
{
	public MessageDialog()
	{
		InitializeComponent();
		// Set after InitializeComponent so the font-based auto scaling resizes the designed layout
		// to the system message box font.
		Font = SystemFonts.MessageBoxFont;
	}

	public DialogResult ShowWithCheckBox(Form owner, string title, string message, string checkBoxText, MessageBoxIcon icon, out bool isChecked)
	{
		Owner = owner;
		Text = title;
		messageLabel.Text = message;
		// Only Question and Exclamation set an image; any other icon value leaves the picture box
		// empty.
		if (icon == MessageBoxIcon.Question)
		{
			iconPictureBox.Image = SystemIcons.Question.ToBitmap();
			Icon = SystemIcons.Question;
		}
		else if (icon == MessageBoxIcon.Exclamation)
		{
			iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
			Icon = SystemIcons.Warning;
		}
		checkBox.Text = checkBoxText;
		DialogResult result = ShowDialog();
		// Read after ShowDialog returns, once the user has closed the dialog.
		isChecked = checkBox.Checked;
		return result;
	}

	public DialogResult ShowMessage(Form owner, string title, string message, MessageBoxIcon icon)
	{
		Owner = owner;
		Text = title;
		messageLabel.Text = message;
		if (icon == MessageBoxIcon.Question)
		{
			iconPictureBox.Image = SystemIcons.Question.ToBitmap();
			Icon = SystemIcons.Question;
		}
		else if (icon == MessageBoxIcon.Exclamation)
		{
			iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
			Icon = SystemIcons.Warning;
		}
		checkBox.Enabled = false;
		// Index 1 is checkBoxPanel because of the order InitializeComponent adds the panels;
		// auto-sizing then shrinks the dialog.
		contentPanel.Controls.RemoveAt(1);
		return ShowDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		cancelButton = new Button();
		okButton = new Button();
		checkBox = new CheckBox();
		messageLabel = new Label();
		iconPictureBox = new PictureBox();
		iconPanel = new Panel();
		contentPanel = new Panel();
		messagePanel = new Panel();
		checkBoxPanel = new Panel();
		buttonPanel = new Panel();
		buttonSpacerPanel = new Panel();
		iconSpacerPanel = new Panel();
		((ISupportInitialize)iconPictureBox).BeginInit();
		iconPanel.SuspendLayout();
		contentPanel.SuspendLayout();
		messagePanel.SuspendLayout();
		checkBoxPanel.SuspendLayout();
		buttonPanel.SuspendLayout();
		SuspendLayout();
		cancelButton.Dock = DockStyle.Right;
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Location = new Point(219, 0);
		cancelButton.Name = Module.s<string>(164768105);
		cancelButton.Size = new Size(75, 28);
		cancelButton.TabIndex = 0;
		cancelButton.Text = Module.r<string>(1010356713);
		cancelButton.UseVisualStyleBackColor = true;
		okButton.Dock = DockStyle.Right;
		okButton.DialogResult = DialogResult.OK;
		okButton.Location = new Point(138, 0);
		okButton.Name = Module.r<string>(1883766809);
		okButton.Size = new Size(75, 28);
		okButton.TabIndex = 1;
		okButton.Text = Module.q<string>(1229980720);
		okButton.UseVisualStyleBackColor = true;
		checkBox.AutoSize = true;
		checkBox.Dock = DockStyle.Fill;
		checkBox.Location = new Point(0, 0);
		checkBox.Name = Module.t<string>(470529211);
		checkBox.Size = new Size(294, 17);
		checkBox.TabIndex = 2;
		checkBox.Text = Module.s<string>(689103907);
		checkBox.UseVisualStyleBackColor = true;
		messageLabel.AutoSize = true;
		messageLabel.Dock = DockStyle.Fill;
		messageLabel.Location = new Point(0, 0);
		messageLabel.MaximumSize = new Size(294, 0);
		messageLabel.Name = Module.q<string>(106889742);
		messageLabel.Size = new Size(162, 13);
		messageLabel.TabIndex = 3;
		messageLabel.Text = Module.p<string>(-1898413299);
		iconPictureBox.Dock = DockStyle.Top;
		iconPictureBox.Location = new Point(12, 12);
		iconPictureBox.MinimumSize = new Size(32, 32);
		iconPictureBox.Name = Module.t<string>(-1390192326);
		iconPictureBox.Size = new Size(32, 32);
		iconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
		iconPictureBox.TabIndex = 4;
		iconPictureBox.TabStop = false;
		iconPanel.AutoSize = true;
		iconPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		iconPanel.Controls.Add(iconSpacerPanel);
		iconPanel.Controls.Add(iconPictureBox);
		iconPanel.Dock = DockStyle.Left;
		iconPanel.Location = new Point(0, 0);
		iconPanel.MinimumSize = new Size(44, 0);
		iconPanel.Name = Module.p<string>(1997049137);
		iconPanel.Padding = new Padding(12, 12, 0, 12);
		iconPanel.Size = new Size(44, 109);
		iconPanel.TabIndex = 5;
		contentPanel.AutoSize = true;
		contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		contentPanel.Controls.Add(messagePanel);
		contentPanel.Controls.Add(checkBoxPanel);
		contentPanel.Controls.Add(buttonPanel);
		contentPanel.Dock = DockStyle.Fill;
		contentPanel.Location = new Point(44, 0);
		contentPanel.Name = Module.q<string>(-723517616);
		contentPanel.Padding = new Padding(12);
		contentPanel.Size = new Size(318, 109);
		contentPanel.TabIndex = 6;
		messagePanel.AutoSize = true;
		messagePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		messagePanel.Controls.Add(messageLabel);
		messagePanel.Dock = DockStyle.Fill;
		messagePanel.Location = new Point(12, 12);
		messagePanel.Name = Module.s<string>(1123047617);
		messagePanel.Padding = new Padding(0, 0, 0, 12);
		messagePanel.Size = new Size(294, 34);
		messagePanel.TabIndex = 4;
		checkBoxPanel.AutoSize = true;
		checkBoxPanel.Controls.Add(checkBox);
		checkBoxPanel.Dock = DockStyle.Bottom;
		checkBoxPanel.Location = new Point(12, 46);
		checkBoxPanel.Name = Module.s<string>(199192558);
		checkBoxPanel.Padding = new Padding(0, 0, 0, 6);
		checkBoxPanel.Size = new Size(294, 23);
		checkBoxPanel.TabIndex = 5;
		buttonPanel.Controls.Add(buttonSpacerPanel);
		buttonPanel.Controls.Add(cancelButton);
		buttonPanel.Controls.Add(okButton);
		buttonPanel.Dock = DockStyle.Bottom;
		buttonPanel.Location = new Point(12, 69);
		buttonPanel.Name = Module.p<string>(-175911154);
		buttonPanel.Size = new Size(294, 28);
		buttonPanel.TabIndex = 6;
		buttonSpacerPanel.Dock = DockStyle.Right;
		buttonSpacerPanel.Location = new Point(213, 0);
		buttonSpacerPanel.Name = Module.q<string>(154533244);
		buttonSpacerPanel.Size = new Size(6, 28);
		buttonSpacerPanel.TabIndex = 2;
		iconSpacerPanel.Dock = DockStyle.Fill;
		iconSpacerPanel.Location = new Point(12, 44);
		iconSpacerPanel.Name = Module.t<string>(232638180);
		iconSpacerPanel.Size = new Size(32, 53);
		iconSpacerPanel.TabIndex = 5;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		AutoSize = true;
		AutoSizeMode = AutoSizeMode.GrowAndShrink;
		AcceptButton = okButton;
		CancelButton = cancelButton;
		ClientSize = new Size(362, 109);
		Controls.Add(contentPanel);
		Controls.Add(iconPanel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		MinimumSize = new Size(378, 39);
		Name = Module.p<string>(273386788);
		StartPosition = FormStartPosition.CenterParent;
		Text = Module.s<string>(362496341);
		((ISupportInitialize)iconPictureBox).EndInit();
		iconPanel.ResumeLayout(false);
		contentPanel.ResumeLayout(false);
		contentPanel.PerformLayout();
		messagePanel.ResumeLayout(false);
		messagePanel.PerformLayout();
		checkBoxPanel.ResumeLayout(false);
		checkBoxPanel.PerformLayout();
		buttonPanel.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}

	private IContainer components = null;

	private Button cancelButton;

	private Button okButton;

	private CheckBox checkBox;

	private Label messageLabel;

	private PictureBox iconPictureBox;

	private Panel iconPanel;

	private Panel contentPanel;

	private Panel messagePanel;

	private Panel checkBoxPanel;

	private Panel buttonPanel;

	private Panel buttonSpacerPanel;

	private Panel iconSpacerPanel;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}

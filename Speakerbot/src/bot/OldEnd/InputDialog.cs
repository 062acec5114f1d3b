/*
 * Shows a modal single-line text prompt: Prompt centers the dialog over its owner, prefills the
 * box, and returns the typed text on submit or Enter, or null otherwise.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class InputDialog : Form
{
	private IContainer components;
	private Button cancelButton;
	private Button submitButton;
	private TextBox inputTextBox;

	public InputDialog()
	{
		InitializeComponent();
	}

	public string Prompt(Form owner, string title = "Text Input", string text = null)
	{
		Owner = owner;
		StartPosition = FormStartPosition.CenterParent;
		Text = title;
		inputTextBox.Text = text ?? string.Empty;
		if (ShowDialog(owner) == DialogResult.OK)
		{
			return inputTextBox.Text;
		}
		// Cancel, Escape or closing the window all land here, so null marks cancellation, while
		// submitting an empty box returns an empty string.
		return null;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		cancelButton = new Button();
		submitButton = new Button();
		inputTextBox = new TextBox();
		SuspendLayout();
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Location = new Point(236, 7);
		cancelButton.Margin = new Padding(2, 2, 2, 2);
		cancelButton.Name = "cancel";
		cancelButton.Size = new Size(74, 28);
		cancelButton.TabIndex = 2;
		cancelButton.Text = "cancel";
		cancelButton.UseVisualStyleBackColor = true;
		submitButton.DialogResult = DialogResult.OK;
		submitButton.Location = new Point(158, 7);
		submitButton.Margin = new Padding(2, 2, 2, 2);
		submitButton.Name = "submit";
		submitButton.Size = new Size(74, 28);
		submitButton.TabIndex = 1;
		submitButton.Text = "submit";
		submitButton.UseVisualStyleBackColor = true;
		inputTextBox.TabIndex = 0;
		inputTextBox.Location = new Point(8, 12);
		inputTextBox.BackColor = SystemColors.Window;
		inputTextBox.Margin = new Padding(2, 2, 2, 2);
		inputTextBox.Name = "input";
		inputTextBox.Size = new Size(137, 20);
		AcceptButton = submitButton;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = cancelButton;
		ClientSize = new Size(318, 44);
		Controls.Add(inputTextBox);
		Controls.Add(submitButton);
		Controls.Add(cancelButton);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		Margin = new Padding(2, 2, 2, 2);
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "InputDialog";
		ShowInTaskbar = false;
		Text = "Text Input";
		ResumeLayout(false);
		PerformLayout();
	}
}

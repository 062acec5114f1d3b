/*
 * Shows a modal prompt with one text box, centred on its owner, and returns the entered text, or
 * null when the dialog is cancelled.
 */
using System.Drawing;
using System.Windows.Forms;

public class InputDialog : Form
{
	private System.ComponentModel.IContainer components;

	private Button buttonCancel;

	private Button buttonOk;

	private TextBox textBox;

	public InputDialog()
	{
		InitializeComponent();
	}

	public string ShowInputDialog(Form owner, string title = "Text Input", string initText = null)
	{
		Owner = owner;
		StartPosition = FormStartPosition.CenterParent;
		Text = title;
		textBox.Text = initText ?? string.Empty;
		// Enter also confirms and Escape also cancels, because InitializeComponent makes these
		// buttons the AcceptButton and CancelButton.
		if (ShowDialog(owner) == DialogResult.OK)
		{
			return textBox.Text;
		}

		return null;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		buttonCancel = new global::System.Windows.Forms.Button();
		buttonOk = new global::System.Windows.Forms.Button();
		textBox = new global::System.Windows.Forms.TextBox();
		SuspendLayout();
		buttonCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
		buttonCancel.Location = new global::System.Drawing.Point(236, 7);
		buttonCancel.Margin = new global::System.Windows.Forms.Padding(2, 2, 2, 2);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new global::System.Drawing.Size(74, 28);
		buttonCancel.TabIndex = 2;
		buttonCancel.Text = "Cancel";
		buttonCancel.UseVisualStyleBackColor = true;
		buttonOk.DialogResult = global::System.Windows.Forms.DialogResult.OK;
		buttonOk.Location = new global::System.Drawing.Point(158, 7);
		buttonOk.Margin = new global::System.Windows.Forms.Padding(2, 2, 2, 2);
		buttonOk.Name = "buttonOk";
		buttonOk.Size = new global::System.Drawing.Size(74, 28);
		buttonOk.TabIndex = 1;
		buttonOk.Text = "Ok";
		buttonOk.UseVisualStyleBackColor = true;
		textBox.Location = new global::System.Drawing.Point(8, 12);
		textBox.Margin = new global::System.Windows.Forms.Padding(2, 2, 2, 2);
		textBox.Name = "textBox";
		textBox.Size = new global::System.Drawing.Size(137, 20);
		textBox.TabIndex = 0;
		textBox.BackColor = global::System.Drawing.SystemColors.Window;
		AcceptButton = buttonOk;
		base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
		CancelButton = buttonCancel;
		base.ClientSize = new global::System.Drawing.Size(318, 44);
		base.Controls.Add(textBox);
		base.Controls.Add(buttonOk);
		base.Controls.Add(buttonCancel);
		FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.Margin = new global::System.Windows.Forms.Padding(2, 2, 2, 2);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "TextInputDialog";
		ShowInTaskbar = false;
		base.Text = "TextInputDialog";
		ResumeLayout(false);
		PerformLayout();
	}
}

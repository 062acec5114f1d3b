using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A small text input window
/// </summary>
public class TextInputDialog : Form
{
    private IContainer components;

    private Button _cancelButton;
    private Button _okButton;
    private TextBox _textBox;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextInputDialog" /> class.
    /// </summary>
    public TextInputDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Requests the user's text input using the specified message
    /// </summary>
    /// <param name="parent">The parent form.</param>
    /// <param name="message">The message.</param>
    /// <param name="content">The input content.</param>
    public string ShowInputDialog(Form parent, string message = "Text Input", string content = null)
    {
        // Owner plus CenterParent keeps the dialog centred over and tied to the parent.
        Owner = parent;
        StartPosition = FormStartPosition.CenterParent;
        Text = message;
        // A null content shows an empty box.
        _textBox.Text = content ?? string.Empty;

        // Enter maps to OK and Escape to Cancel. OK returns the text, possibly empty. Any other
        // result returns null, so callers can tell cancel from empty input.
        return ShowDialog(parent) == DialogResult.OK ?
            _textBox.Text :
            null;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="Form"></see> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">
    /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Managed components are released only on an explicit dispose, not from a finalizer.
        if (disposing)
        {
            if (components != null) components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Loads the components.
    /// </summary>
    private void InitializeComponent()
    {
        _okButton = new Button();
        _cancelButton = new Button();
        _textBox = new TextBox();
        SuspendLayout();
        //
        // okButton
        //
        _okButton.DialogResult = DialogResult.OK;
        _okButton.Location = new System.Drawing.Point(158, 7);
        _okButton.Margin = new Padding(2, 2, 2, 2);
        _okButton.Name = "_okButton";
        _okButton.Size = new System.Drawing.Size(74, 28);
        _okButton.TabIndex = 1;
        _okButton.Text = "OK";
        _okButton.UseVisualStyleBackColor = true;
        //
        // cancelButton
        //
        _cancelButton.DialogResult = DialogResult.Cancel;
        _cancelButton.Location = new System.Drawing.Point(236, 7);
        _cancelButton.Margin = new Padding(2, 2, 2, 2);
        _cancelButton.Name = "_cancelButton";
        _cancelButton.Size = new System.Drawing.Size(74, 28);
        _cancelButton.TabIndex = 2;
        _cancelButton.Text = "Cancel";
        _cancelButton.UseVisualStyleBackColor = true;
        //
        // textBox
        //
        _textBox.BackColor = System.Drawing.SystemColors.Window;
        _textBox.Location = new System.Drawing.Point(8, 12);
        _textBox.Margin = new Padding(2, 2, 2, 2);
        _textBox.Name = "_textBox";
        _textBox.Size = new System.Drawing.Size(137, 20);
        _textBox.TabIndex = 0;
        //
        // TextInput
        //
        AcceptButton = _okButton;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = _cancelButton;
        ClientSize = new System.Drawing.Size(318, 44);
        Controls.Add(_cancelButton);
        Controls.Add(_okButton);
        Controls.Add(_textBox);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Margin = new Padding(2, 2, 2, 2);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "TextInput";
        ShowInTaskbar = false;
        Text = "";
        ResumeLayout(false);
        PerformLayout();
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

public partial class MessageDialog : Form
{
    private Timer _timer;
    private bool _isCountdownActive = false;
    private string _okButtonText = string.Empty;
    private int _secondsRemaining = 5;

    public MessageDialog()
    {
        InitializeComponent();
        // Set after InitializeComponent so it replaces the designer font; child controls inherit
        // it.
        this.Font = SystemFonts.MessageBoxFont;
        okButton.Click += okButton_Click;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        if (_timer != null)
        {
            StopCountdown();
        }

        // okButton has no DialogResult of its own, so setting it here is what closes the modal
        // dialog.
        this.DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Any other value leaves the picture box empty and the form icon unchanged.
    /// </summary>
    private void SetIcon(MessageBoxIcon icon)
    {
        switch (icon)
        {
            case MessageBoxIcon.Error:
                iconPictureBox.Image = System.Drawing.SystemIcons.Error.ToBitmap();
                this.Icon = System.Drawing.SystemIcons.Error;
                break;
            case MessageBoxIcon.Information:
                iconPictureBox.Image = System.Drawing.SystemIcons.Information.ToBitmap();
                this.Icon = System.Drawing.SystemIcons.Information;
                break;
            case MessageBoxIcon.Question:
                iconPictureBox.Image = System.Drawing.SystemIcons.Question.ToBitmap();
                this.Icon = System.Drawing.SystemIcons.Question;
                break;
            case MessageBoxIcon.Warning:
                iconPictureBox.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
                this.Icon = System.Drawing.SystemIcons.Warning;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows a message box with a checkbox.
    /// </summary>
    /// <param name="owner">The owner form.</param>
    /// <param name="caption">The caption of the message box.</param>
    /// <param name="text">The text of the message box.</param>
    /// <param name="underline">The text of the checkbox.</param>
    /// <param name="icon">The icon of the message box.</param>
    /// <param name="underlineChecked">If underline is checked, then this parameter will be true; Or else, false.</param>
    /// <returns>The DialogResult of the message box.</returns>
    public DialogResult ShowUnderline(Form owner, string caption, string text, string underline, MessageBoxIcon icon, out bool underlineChecked)
    {
        this.Owner = owner;
        // setting the inputted text, caption, underline text and its icon to the form's values
        SetIcon(icon);
        this.Text = caption;
        this.lblMessage.Text = text;
        this.checkBoxUnderline.Text = underline;

        DialogResult result = this.ShowDialog();

        // Read after the dialog closes; ShowDialog hides the form rather than disposing it, so the
        // checkbox state is still available.
        underlineChecked = checkBoxUnderline.Checked;

        // returning the clicked result of the dialog
        return result;
    }

    public DialogResult ShowMessage(Form owner, string caption, string text, MessageBoxIcon icon)
    {
        this.Owner = owner;

        this.SetIcon(icon);
        this.Text = caption;
        this.lblMessage.Text = text;
        this.checkBoxUnderline.Enabled = false;
        // Removing the panel lets the auto-sized form shrink to fit without the checkbox row.
        this.tablePanel.Controls.Remove(this.checkBoxPanel);

        return this.ShowDialog();
    }

    public DialogResult ShowCountdownMessage(Form owner, string caption, string text, MessageBoxIcon icon, int? countdownSeconds = null)
    {
        this.Owner = owner;

        // setting the inputted text, caption and its icon to the form's values
        this.SetIcon(icon);
        this.Text = caption;
        this.lblMessage.Text = text;

        this.checkBoxUnderline.Enabled = false;
        this.tablePanel.Controls.Remove(this.checkBoxPanel);
        // Removing Cancel and its spacer leaves OK alone at the right edge. These removals last
        // for the life of this instance.
        this.bottomPanel.Controls.Remove(this.cancelButton);
        this.bottomPanel.Controls.Remove(this.betweenButtonsPanel);

        _okButtonText = Module.p<string>(1234574467);
        if (countdownSeconds.HasValue)
        {
            this.okButton.Text = string.Format(Module.q<string>(2098489510), _okButtonText, countdownSeconds.Value);
            // Started before ShowDialog; the Windows Forms timer only ticks once the dialog's
            // message loop is running.
            StartCountdown(countdownSeconds.Value);
        }
        else
        {
            this.okButton.Text = _okButtonText;
        }

        // Display the dialog
        return this.ShowDialog();
    }

    private void StartCountdown(int seconds)
    {
        _secondsRemaining = seconds;
        _isCountdownActive = true;

        _timer = new Timer();
        _timer.Interval = 1000;
        _timer.Tick += MessageBoxCountdown_Tick;
        _timer.Start();
    }

    private void MessageBoxCountdown_Tick(object sender, EventArgs e)
    {
        // Ignores any tick that arrives after StopCountdown has run.
        if (!_isCountdownActive)
        {
            return;
        }

        // Decrement comes before the display, so with 3 seconds the button shows 3, then 2 and 1,
        // and the third tick accepts. A value of 0 or less accepts on the first tick.
        _secondsRemaining--;
        if (_secondsRemaining > 0)
        {
            okButton.Text = string.Format(Module.t<string>(-1705046213), _okButtonText, _secondsRemaining);
        }
        else
        {
            okButton.Text = _okButtonText;
            // Reaching zero presses OK in code, which stops the timer and closes the dialog with
            // DialogResult.OK.
            this.okButton_Click(null, EventArgs.Empty);
        }
    }

    private void StopCountdown()
    {
        if (_timer != null)
        {
            _timer.Tick -= MessageBoxCountdown_Tick;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        _isCountdownActive = false;
    }
}

partial class DeviceSelectionForm
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this._settingsGroupBox = new System.Windows.Forms.GroupBox();
        this._resetButton = new System.Windows.Forms.Button();
        this._volumeTextBox = new System.Windows.Forms.TextBox();
        this._volumeLabel = new System.Windows.Forms.Label();
        this._rateTextBox = new System.Windows.Forms.TextBox();
        this._rateLabel = new System.Windows.Forms.Label();
        this._voiceLabel = new System.Windows.Forms.Label();
        this._voiceComboBox = new System.Windows.Forms.ComboBox();
        this._testTextBox = new System.Windows.Forms.TextBox();
        this._testButton = new System.Windows.Forms.Button();
        this._historyGroupBox = new System.Windows.Forms.GroupBox();
        this._historyListBox = new System.Windows.Forms.ListBox();
        this._statusLabel = new System.Windows.Forms.Label();
        this._pitchValueLabel = new System.Windows.Forms.Label();
        this._pitchTrackBar = new System.Windows.Forms.TrackBar();
        this._pitchLabel = new System.Windows.Forms.Label();
        this._cancelButton = new System.Windows.Forms.Button();
        this._okButton = new System.Windows.Forms.Button();
        this._settingsGroupBox.SuspendLayout();
        this._historyGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this._pitchTrackBar).BeginInit();
        this.SuspendLayout();
        // 
        // _settingsGroupBox
        // 
        this._settingsGroupBox.Controls.Add(this._pitchValueLabel);
        this._settingsGroupBox.Controls.Add(this._pitchTrackBar);
        this._settingsGroupBox.Controls.Add(this._pitchLabel);
        this._settingsGroupBox.Controls.Add(this._resetButton);
        this._settingsGroupBox.Controls.Add(this._volumeTextBox);
        this._settingsGroupBox.Controls.Add(this._volumeLabel);
        this._settingsGroupBox.Controls.Add(this._rateTextBox);
        this._settingsGroupBox.Controls.Add(this._rateLabel);
        this._settingsGroupBox.Controls.Add(this._voiceLabel);
        this._settingsGroupBox.Controls.Add(this._voiceComboBox);
        this._settingsGroupBox.Controls.Add(this._testTextBox);
        this._settingsGroupBox.Controls.Add(this._testButton);
        this._settingsGroupBox.Location = new System.Drawing.Point(11, 300);
        this._settingsGroupBox.Margin = new System.Windows.Forms.Padding(2);
        this._settingsGroupBox.Name = "_settingsGroupBox";
        this._settingsGroupBox.Padding = new System.Windows.Forms.Padding(2);
        this._settingsGroupBox.Size = new System.Drawing.Size(622, 102);
        this._settingsGroupBox.TabIndex = 23;
        this._settingsGroupBox.TabStop = false;
        this._settingsGroupBox.Text = "Voice Settings";
        // 
        // _resetButton
        // 
        this._resetButton.Location = new System.Drawing.Point(551, 72);
        this._resetButton.Margin = new System.Windows.Forms.Padding(2);
        this._resetButton.Name = "_resetButton";
        this._resetButton.Size = new System.Drawing.Size(66, 26);
        this._resetButton.TabIndex = 10;
        this._resetButton.Text = "Reset";
        this._resetButton.UseVisualStyleBackColor = true;
        this._resetButton.Click += new System.EventHandler(this.ResetButton_Click);
        // 
        // _volumeTextBox
        // 
        this._volumeTextBox.Location = new System.Drawing.Point(113, 76);
        this._volumeTextBox.Margin = new System.Windows.Forms.Padding(2);
        this._volumeTextBox.Name = "_volumeTextBox";
        this._volumeTextBox.Size = new System.Drawing.Size(36, 20);
        this._volumeTextBox.TabIndex = 9;
        this._volumeTextBox.Text = "1";
        // 
        // _volumeLabel
        // 
        this._volumeLabel.AutoSize = true;
        this._volumeLabel.Location = new System.Drawing.Point(79, 79);
        this._volumeLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._volumeLabel.Name = "_volumeLabel";
        this._volumeLabel.Size = new System.Drawing.Size(30, 13);
        this._volumeLabel.TabIndex = 8;
        this._volumeLabel.Text = "Vol:";
        // 
        // _rateTextBox
        // 
        this._rateTextBox.Location = new System.Drawing.Point(39, 76);
        this._rateTextBox.Margin = new System.Windows.Forms.Padding(2);
        this._rateTextBox.Name = "_rateTextBox";
        this._rateTextBox.Size = new System.Drawing.Size(36, 20);
        this._rateTextBox.TabIndex = 5;
        this._rateTextBox.Text = "1";
        // 
        // _rateLabel
        // 
        this._rateLabel.AutoSize = true;
        this._rateLabel.Location = new System.Drawing.Point(4, 79);
        this._rateLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._rateLabel.Name = "_rateLabel";
        this._rateLabel.Size = new System.Drawing.Size(31, 13);
        this._rateLabel.TabIndex = 4;
        this._rateLabel.Text = "Rate:";
        // 
        // _voiceLabel
        // 
        this._voiceLabel.AutoSize = true;
        this._voiceLabel.Location = new System.Drawing.Point(4, 20);
        this._voiceLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._voiceLabel.Name = "_voiceLabel";
        this._voiceLabel.Size = new System.Drawing.Size(34, 13);
        this._voiceLabel.TabIndex = 3;
        this._voiceLabel.Text = "Voice:";
        // 
        // _voiceComboBox
        // 
        this._voiceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this._voiceComboBox.DropDownWidth = 500;
        this._voiceComboBox.FormattingEnabled = true;
        this._voiceComboBox.Location = new System.Drawing.Point(42, 17);
        this._voiceComboBox.Margin = new System.Windows.Forms.Padding(2);
        this._voiceComboBox.Name = "_voiceComboBox";
        this._voiceComboBox.Size = new System.Drawing.Size(576, 21);
        this._voiceComboBox.TabIndex = 2;
        // 
        // _testTextBox
        // 
        this._testTextBox.Location = new System.Drawing.Point(4, 46);
        this._testTextBox.Margin = new System.Windows.Forms.Padding(2);
        this._testTextBox.Name = "_testTextBox";
        this._testTextBox.Size = new System.Drawing.Size(300, 20);
        this._testTextBox.TabIndex = 1;
        this._testTextBox.Text = "This is a test message.";
        // 
        // _testButton
        // 
        this._testButton.Location = new System.Drawing.Point(551, 42);
        this._testButton.Margin = new System.Windows.Forms.Padding(2);
        this._testButton.Name = "_testButton";
        this._testButton.Size = new System.Drawing.Size(66, 26);
        this._testButton.TabIndex = 0;
        this._testButton.Text = "Test";
        this._testButton.UseVisualStyleBackColor = true;
        this._testButton.Click += new System.EventHandler(this.TestButton_Click);
        // 
        // _historyGroupBox
        // 
        this._historyGroupBox.Controls.Add(this._historyListBox);
        this._historyGroupBox.Location = new System.Drawing.Point(11, 11);
        this._historyGroupBox.Margin = new System.Windows.Forms.Padding(2);
        this._historyGroupBox.Name = "_historyGroupBox";
        this._historyGroupBox.Padding = new System.Windows.Forms.Padding(5);
        this._historyGroupBox.Size = new System.Drawing.Size(622, 272);
        this._historyGroupBox.TabIndex = 24;
        this._historyGroupBox.TabStop = false;
        this._historyGroupBox.Text = "History";
        // 
        // _historyListBox
        // 
        this._historyListBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this._historyListBox.FormattingEnabled = true;
        this._historyListBox.Location = new System.Drawing.Point(5, 18);
        this._historyListBox.Margin = new System.Windows.Forms.Padding(2);
        this._historyListBox.Name = "_historyListBox";
        this._historyListBox.Size = new System.Drawing.Size(612, 249);
        this._historyListBox.TabIndex = 1;
        this._historyListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.HistoryListBox_MouseDoubleClick);
        // 
        // _statusLabel
        // 
        this._statusLabel.AutoSize = true;
        this._statusLabel.Location = new System.Drawing.Point(11, 285);
        this._statusLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._statusLabel.Name = "_statusLabel";
        this._statusLabel.Size = new System.Drawing.Size(52, 13);
        this._statusLabel.TabIndex = 25;
        this._statusLabel.Text = "Idle";
        // 
        // _pitchValueLabel
        // 
        this._pitchValueLabel.AutoSize = true;
        this._pitchValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._pitchValueLabel.Location = new System.Drawing.Point(267, 73);
        this._pitchValueLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._pitchValueLabel.Name = "_pitchValueLabel";
        this._pitchValueLabel.Size = new System.Drawing.Size(37, 13);
        this._pitchValueLabel.TabIndex = 96;
        this._pitchValueLabel.Text = "1%";
        // 
        // _pitchTrackBar
        // 
        this._pitchTrackBar.LargeChange = 10;
        this._pitchTrackBar.Location = new System.Drawing.Point(305, 43);
        this._pitchTrackBar.Maximum = 200;
        this._pitchTrackBar.Name = "_pitchTrackBar";
        this._pitchTrackBar.Size = new System.Drawing.Size(241, 45);
        this._pitchTrackBar.TabIndex = 95;
        this._pitchTrackBar.TickFrequency = 10;
        this._pitchTrackBar.TickStyle = System.Windows.Forms.TickStyle.Both;
        this._pitchTrackBar.Value = 100;
        // 
        // _pitchLabel
        // 
        this._pitchLabel.AutoSize = true;
        this._pitchLabel.Location = new System.Drawing.Point(227, 73);
        this._pitchLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this._pitchLabel.Name = "_pitchLabel";
        this._pitchLabel.Size = new System.Drawing.Size(42, 13);
        this._pitchLabel.TabIndex = 94;
        this._pitchLabel.Text = "Pitch:";
        // 
        // _cancelButton
        // 
        this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this._cancelButton.Location = new System.Drawing.Point(496, 406);
        this._cancelButton.Margin = new System.Windows.Forms.Padding(2);
        this._cancelButton.Name = "_cancelButton";
        this._cancelButton.Size = new System.Drawing.Size(137, 26);
        this._cancelButton.TabIndex = 26;
        this._cancelButton.Text = "Cancel";
        this._cancelButton.UseVisualStyleBackColor = true;
        // 
        // _okButton
        // 
        this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this._okButton.Location = new System.Drawing.Point(11, 406);
        this._okButton.Margin = new System.Windows.Forms.Padding(2);
        this._okButton.Name = "_okButton";
        this._okButton.Size = new System.Drawing.Size(481, 26);
        this._okButton.TabIndex = 27;
        this._okButton.Text = "Save";
        this._okButton.UseVisualStyleBackColor = true;
        // 
        // DeviceSelectionForm
        // 
        this.AcceptButton = this._okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this._cancelButton;
        this.ClientSize = new System.Drawing.Size(644, 443);
        this.Controls.Add(this._okButton);
        this.Controls.Add(this._cancelButton);
        this.Controls.Add(this._statusLabel);
        this.Controls.Add(this._historyGroupBox);
        this.Controls.Add(this._settingsGroupBox);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Margin = new System.Windows.Forms.Padding(2);
        this.Name = "DeviceSelectionForm";
        this.Text = "Select Voice";
        this._settingsGroupBox.ResumeLayout(false);
        this._settingsGroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this._pitchTrackBar).EndInit();
        this._historyGroupBox.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.GroupBox _settingsGroupBox;
    private System.Windows.Forms.Button _resetButton;
    private System.Windows.Forms.TextBox _volumeTextBox;
    private System.Windows.Forms.Label _volumeLabel;
    private System.Windows.Forms.TextBox _rateTextBox;
    private System.Windows.Forms.Label _rateLabel;
    private System.Windows.Forms.Label _voiceLabel;
    private System.Windows.Forms.ComboBox _voiceComboBox;
    private System.Windows.Forms.TextBox _testTextBox;
    private System.Windows.Forms.Button _testButton;
    private System.Windows.Forms.GroupBox _historyGroupBox;
    private System.Windows.Forms.ListBox _historyListBox;
    private System.Windows.Forms.Label _statusLabel;
    private System.Windows.Forms.Label _pitchValueLabel;
    private System.Windows.Forms.TrackBar _pitchTrackBar;
    private System.Windows.Forms.Label _pitchLabel;
    private System.Windows.Forms.Button _cancelButton;
    private System.Windows.Forms.Button _okButton;
}

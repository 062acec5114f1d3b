partial class DeviceSettingsForm
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private System.Windows.Forms.GroupBox groupBox1;

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.rangeMultiplierLabel = new System.Windows.Forms.Label();
        this.trackBarRange = new System.Windows.Forms.TrackBar();
        this.labelRange = new System.Windows.Forms.Label();
        this.btnReset = new System.Windows.Forms.Button();
        this.upperNmb = new System.Windows.Forms.TextBox();
        this.labelUpper = new System.Windows.Forms.Label();
        this.lowerNmb = new System.Windows.Forms.TextBox();
        this.labelLower = new System.Windows.Forms.Label();
        this.labelSelector = new System.Windows.Forms.Label();
        this.cmdSelector = new System.Windows.Forms.ComboBox();
        this.tbTest = new System.Windows.Forms.TextBox();
        this.btnTest = new System.Windows.Forms.Button();
        this.groupBox2 = new System.Windows.Forms.GroupBox();
        this.lstSmartCommands = new System.Windows.Forms.ListBox();
        this.lastSpokenLbl = new System.Windows.Forms.Label();
        this.labelTestThisSoundFile = new System.Windows.Forms.Label();
        this.groupBox1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarRange)).BeginInit();
        this.groupBox2.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.rangeMultiplierLabel);
        this.groupBox1.Controls.Add(this.trackBarRange);
        this.groupBox1.Controls.Add(this.labelRange);
        this.groupBox1.Controls.Add(this.btnReset);
        this.groupBox1.Controls.Add(this.upperNmb);
        this.groupBox1.Controls.Add(this.labelUpper);
        this.groupBox1.Controls.Add(this.lowerNmb);
        this.groupBox1.Controls.Add(this.labelLower);
        this.groupBox1.Controls.Add(this.labelSelector);
        this.groupBox1.Controls.Add(this.cmdSelector);
        this.groupBox1.Location = new System.Drawing.Point(11, 11);
        this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
        this.groupBox1.Size = new System.Drawing.Size(622, 89);
        this.groupBox1.TabIndex = 23;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "";
        // 
        // rangeMultiplierLabel
        // 
        this.rangeMultiplierLabel.AutoSize = true;
        this.rangeMultiplierLabel.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.rangeMultiplierLabel.Location = new System.Drawing.Point(267, 56);
        this.rangeMultiplierLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.rangeMultiplierLabel.Name = "rangeMultiplierLabel";
        this.rangeMultiplierLabel.Size = new System.Drawing.Size(37, 13);
        this.rangeMultiplierLabel.TabIndex = 96;
        this.rangeMultiplierLabel.Text = "";
        // 
        // trackBarRange
        // 
        this.trackBarRange.LargeChange = 10;
        this.trackBarRange.Location = new System.Drawing.Point(305, 43);
        this.trackBarRange.Maximum = 200;
        this.trackBarRange.Name = "trackBarRange";
        this.trackBarRange.Size = new System.Drawing.Size(241, 45);
        this.trackBarRange.TabIndex = 95;
        this.trackBarRange.TickFrequency = 10;
        this.trackBarRange.TickStyle = System.Windows.Forms.TickStyle.Both;
        this.trackBarRange.Value = 100;
        // 
        // labelRange
        // 
        this.labelRange.AutoSize = true;
        this.labelRange.Location = new System.Drawing.Point(227, 56);
        this.labelRange.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelRange.Name = "labelRange";
        this.labelRange.Size = new System.Drawing.Size(42, 13);
        this.labelRange.TabIndex = 94;
        this.labelRange.Text = "";
        // 
        // btnReset
        // 
        this.btnReset.Location = new System.Drawing.Point(552, 49);
        this.btnReset.Margin = new System.Windows.Forms.Padding(2);
        this.btnReset.Name = "btnReset";
        this.btnReset.Size = new System.Drawing.Size(66, 26);
        this.btnReset.TabIndex = 10;
        this.btnReset.Text = "";
        this.btnReset.UseVisualStyleBackColor = true;
        this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
        // 
        // upperNmb
        // 
        this.upperNmb.Location = new System.Drawing.Point(116, 53);
        this.upperNmb.Margin = new System.Windows.Forms.Padding(2);
        this.upperNmb.Name = "upperNmb";
        this.upperNmb.Size = new System.Drawing.Size(36, 20);
        this.upperNmb.TabIndex = 9;
        this.upperNmb.Text = "";
        // 
        // labelUpper
        // 
        this.labelUpper.AutoSize = true;
        this.labelUpper.Location = new System.Drawing.Point(82, 56);
        this.labelUpper.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelUpper.Name = "labelUpper";
        this.labelUpper.Size = new System.Drawing.Size(30, 13);
        this.labelUpper.TabIndex = 8;
        this.labelUpper.Text = "";
        // 
        // lowerNmb
        // 
        this.lowerNmb.Location = new System.Drawing.Point(42, 53);
        this.lowerNmb.Margin = new System.Windows.Forms.Padding(2);
        this.lowerNmb.Name = "lowerNmb";
        this.lowerNmb.Size = new System.Drawing.Size(36, 20);
        this.lowerNmb.TabIndex = 5;
        this.lowerNmb.Text = "";
        // 
        // labelLower
        // 
        this.labelLower.AutoSize = true;
        this.labelLower.Location = new System.Drawing.Point(7, 56);
        this.labelLower.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelLower.Name = "labelLower";
        this.labelLower.Size = new System.Drawing.Size(31, 13);
        this.labelLower.TabIndex = 4;
        this.labelLower.Text = "";
        // 
        // labelSelector
        // 
        this.labelSelector.AutoSize = true;
        this.labelSelector.Location = new System.Drawing.Point(4, 20);
        this.labelSelector.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelSelector.Name = "labelSelector";
        this.labelSelector.Size = new System.Drawing.Size(34, 13);
        this.labelSelector.TabIndex = 3;
        this.labelSelector.Text = "";
        // 
        // cmdSelector
        // 
        this.cmdSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cmdSelector.DropDownWidth = 500;
        this.cmdSelector.FormattingEnabled = true;
        this.cmdSelector.Location = new System.Drawing.Point(42, 17);
        this.cmdSelector.Margin = new System.Windows.Forms.Padding(2);
        this.cmdSelector.Name = "cmdSelector";
        this.cmdSelector.Size = new System.Drawing.Size(576, 21);
        this.cmdSelector.TabIndex = 2;
        // 
        // tbTest
        // 
        this.tbTest.Location = new System.Drawing.Point(14, 121);
        this.tbTest.Margin = new System.Windows.Forms.Padding(2);
        this.tbTest.Multiline = true;
        this.tbTest.Name = "tbTest";
        this.tbTest.Size = new System.Drawing.Size(619, 110);
        this.tbTest.TabIndex = 1;
        this.tbTest.Text = "";
        // 
        // btnTest
        // 
        this.btnTest.Location = new System.Drawing.Point(11, 235);
        this.btnTest.Margin = new System.Windows.Forms.Padding(2);
        this.btnTest.Name = "btnTest";
        this.btnTest.Size = new System.Drawing.Size(622, 26);
        this.btnTest.TabIndex = 0;
        this.btnTest.Text = "";
        this.btnTest.UseVisualStyleBackColor = true;
        this.btnTest.Click += new System.EventHandler(this.OnTest);
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.lstSmartCommands);
        this.groupBox2.Location = new System.Drawing.Point(11, 294);
        this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Padding = new System.Windows.Forms.Padding(5);
        this.groupBox2.Size = new System.Drawing.Size(622, 138);
        this.groupBox2.TabIndex = 24;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "";
        // 
        // lstSmartCommands
        // 
        this.lstSmartCommands.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lstSmartCommands.FormattingEnabled = true;
        this.lstSmartCommands.Location = new System.Drawing.Point(5, 18);
        this.lstSmartCommands.Margin = new System.Windows.Forms.Padding(2);
        this.lstSmartCommands.Name = "lstSmartCommands";
        this.lstSmartCommands.Size = new System.Drawing.Size(612, 115);
        this.lstSmartCommands.TabIndex = 1;
        this.lstSmartCommands.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnSoundPlay);
        // 
        // lastSpokenLbl
        // 
        this.lastSpokenLbl.AutoSize = true;
        this.lastSpokenLbl.Location = new System.Drawing.Point(11, 275);
        this.lastSpokenLbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lastSpokenLbl.Name = "lastSpokenLbl";
        this.lastSpokenLbl.Size = new System.Drawing.Size(52, 13);
        this.lastSpokenLbl.TabIndex = 25;
        this.lastSpokenLbl.Text = "";
        // 
        // labelTestThisSoundFile
        // 
        this.labelTestThisSoundFile.AutoSize = true;
        this.labelTestThisSoundFile.Location = new System.Drawing.Point(11, 106);
        this.labelTestThisSoundFile.Name = "labelTestThisSoundFile";
        this.labelTestThisSoundFile.Size = new System.Drawing.Size(74, 13);
        this.labelTestThisSoundFile.TabIndex = 26;
        this.labelTestThisSoundFile.Text = "";
        // 
        // DeviceSettingsForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(644, 443);
        this.Controls.Add(this.lastSpokenLbl);
        this.Controls.Add(this.groupBox2);
        this.Controls.Add(this.labelTestThisSoundFile);
        this.Controls.Add(this.tbTest);
        this.Controls.Add(this.btnTest);
        this.Controls.Add(this.groupBox1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Margin = new System.Windows.Forms.Padding(2);
        this.Name = "DeviceSettingsForm";
        this.Text = "";
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarRange)).EndInit();
        this.groupBox2.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private System.Windows.Forms.Button btnTest;

    private System.Windows.Forms.ComboBox cmdSelector;

    private System.Windows.Forms.Label labelTestThisSoundFile;
    private System.Windows.Forms.TextBox lowerNmb;
    private System.Windows.Forms.TextBox upperNmb;
    private System.Windows.Forms.Label labelLower;
    private System.Windows.Forms.Label labelUpper;
    private System.Windows.Forms.Label labelSelector;
    private System.Windows.Forms.Label labelRange;
    private System.Windows.Forms.Label rangeMultiplierLabel;
    private System.Windows.Forms.Button btnReset;

    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.ListBox lstSmartCommands;

    private System.Windows.Forms.TextBox tbTest;
    private System.Windows.Forms.Label lastSpokenLbl;
    private System.Windows.Forms.TrackBar trackBarRange;

    #endregion
}

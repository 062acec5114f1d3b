partial class MessageDialog
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.CheckBox checkBoxUnderline;
    private System.Windows.Forms.Label lblMessage;
    private System.Windows.Forms.PictureBox iconPictureBox;
    private System.Windows.Forms.Panel leftPanel;
    private System.Windows.Forms.Panel tablePanel;
    private System.Windows.Forms.Panel inputPanel;
    private System.Windows.Forms.Panel checkBoxPanel;
    private System.Windows.Forms.Panel bottomPanel;
    private System.Windows.Forms.Panel betweenButtonsPanel;
    private System.Windows.Forms.Panel spacerPanel;

    #region Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.cancelButton = new System.Windows.Forms.Button();
        this.okButton = new System.Windows.Forms.Button();
        this.checkBoxUnderline = new System.Windows.Forms.CheckBox();
        this.lblMessage = new System.Windows.Forms.Label();
        this.iconPictureBox = new System.Windows.Forms.PictureBox();
        this.leftPanel = new System.Windows.Forms.Panel();
        this.tablePanel = new System.Windows.Forms.Panel();
        this.inputPanel = new System.Windows.Forms.Panel();
        this.checkBoxPanel = new System.Windows.Forms.Panel();
        this.bottomPanel = new System.Windows.Forms.Panel();
        this.betweenButtonsPanel = new System.Windows.Forms.Panel();
        this.spacerPanel = new System.Windows.Forms.Panel();
        ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
        this.leftPanel.SuspendLayout();
        this.tablePanel.SuspendLayout();
        this.inputPanel.SuspendLayout();
        this.checkBoxPanel.SuspendLayout();
        this.bottomPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Dock = System.Windows.Forms.DockStyle.Right;
        this.cancelButton.Location = new System.Drawing.Point(219, 0);
        this.cancelButton.Name = Module.p<string>(-983695371);
        this.cancelButton.Size = new System.Drawing.Size(75, 28);
        this.cancelButton.TabIndex = 0;
        this.cancelButton.Text = Module.q<string>(-1313206774);
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // okButton
        // 
        this.okButton.Dock = System.Windows.Forms.DockStyle.Right;
        this.okButton.Location = new System.Drawing.Point(138, 0);
        this.okButton.Name = Module.r<string>(57072285);
        this.okButton.Size = new System.Drawing.Size(75, 28);
        this.okButton.TabIndex = 1;
        this.okButton.Text = Module.p<string>(-786469813);
        this.okButton.UseVisualStyleBackColor = true;
        // 
        // checkBoxUnderline
        // 
        this.checkBoxUnderline.AutoSize = true;
        this.checkBoxUnderline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkBoxUnderline.Location = new System.Drawing.Point(0, 0);
        this.checkBoxUnderline.Name = Module.q<string>(1215218498);
        this.checkBoxUnderline.Size = new System.Drawing.Size(294, 17);
        this.checkBoxUnderline.TabIndex = 2;
        this.checkBoxUnderline.Text = Module.p<string>(-1175503082);
        this.checkBoxUnderline.UseVisualStyleBackColor = true;
        // 
        // lblMessage
        // 
        this.lblMessage.AutoSize = true;
        this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblMessage.Location = new System.Drawing.Point(0, 0);
        this.lblMessage.MaximumSize = new System.Drawing.Size(294, 0);
        this.lblMessage.Name = Module.s<string>(-708536416);
        this.lblMessage.Size = new System.Drawing.Size(162, 13);
        this.lblMessage.TabIndex = 3;
        this.lblMessage.Text = Module.r<string>(1162457013);
        // 
        // iconPictureBox
        // 
        this.iconPictureBox.Dock = System.Windows.Forms.DockStyle.Top;
        this.iconPictureBox.Location = new System.Drawing.Point(12, 12);
        this.iconPictureBox.MinimumSize = new System.Drawing.Size(32, 32);
        this.iconPictureBox.Name = Module.s<string>(-603504771);
        this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
        this.iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.iconPictureBox.TabIndex = 4;
        this.iconPictureBox.TabStop = false;
        // 
        // leftPanel
        // 
        this.leftPanel.AutoSize = true;
        this.leftPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.leftPanel.Controls.Add(this.spacerPanel);
        this.leftPanel.Controls.Add(this.iconPictureBox);
        this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
        this.leftPanel.Location = new System.Drawing.Point(0, 0);
        this.leftPanel.MinimumSize = new System.Drawing.Size(44, 0);
        this.leftPanel.Name = Module.r<string>(-16398207);
        this.leftPanel.Padding = new System.Windows.Forms.Padding(12, 12, 0, 12);
        this.leftPanel.Size = new System.Drawing.Size(44, 109);
        this.leftPanel.TabIndex = 5;
        // 
        // spacerPanel
        // 
        this.spacerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.spacerPanel.Location = new System.Drawing.Point(12, 44);
        this.spacerPanel.Name = Module.r<string>(2124586440);
        this.spacerPanel.Size = new System.Drawing.Size(32, 53);
        this.spacerPanel.TabIndex = 5;
        // 
        // tablePanel
        // 
        this.tablePanel.AutoSize = true;
        this.tablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tablePanel.Controls.Add(this.inputPanel);
        this.tablePanel.Controls.Add(this.checkBoxPanel);
        this.tablePanel.Controls.Add(this.bottomPanel);
        this.tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tablePanel.Location = new System.Drawing.Point(44, 0);
        this.tablePanel.Name = Module.s<string>(1894123595);
        this.tablePanel.Padding = new System.Windows.Forms.Padding(12);
        this.tablePanel.Size = new System.Drawing.Size(318, 109);
        this.tablePanel.TabIndex = 6;
        // 
        // inputPanel
        // 
        this.inputPanel.AutoSize = true;
        this.inputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.inputPanel.Controls.Add(this.lblMessage);
        this.inputPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.inputPanel.Location = new System.Drawing.Point(12, 12);
        this.inputPanel.Name = Module.q<string>(544376073);
        this.inputPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
        this.inputPanel.Size = new System.Drawing.Size(294, 34);
        this.inputPanel.TabIndex = 4;
        // 
        // checkBoxPanel
        // 
        this.checkBoxPanel.AutoSize = true;
        this.checkBoxPanel.Controls.Add(this.checkBoxUnderline);
        this.checkBoxPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.checkBoxPanel.Location = new System.Drawing.Point(12, 46);
        this.checkBoxPanel.Name = Module.s<string>(-1723920787);
        this.checkBoxPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
        this.checkBoxPanel.Size = new System.Drawing.Size(294, 23);
        this.checkBoxPanel.TabIndex = 5;
        // 
        // bottomPanel
        // 
        this.bottomPanel.Controls.Add(this.okButton);
        this.bottomPanel.Controls.Add(this.betweenButtonsPanel);
        this.bottomPanel.Controls.Add(this.cancelButton);
        this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.bottomPanel.Location = new System.Drawing.Point(12, 69);
        this.bottomPanel.Name = Module.s<string>(1684060305);
        this.bottomPanel.Size = new System.Drawing.Size(294, 28);
        this.bottomPanel.TabIndex = 6;
        // 
        // betweenButtonsPanel
        // 
        this.betweenButtonsPanel.Dock = System.Windows.Forms.DockStyle.Right;
        this.betweenButtonsPanel.Location = new System.Drawing.Point(213, 0);
        this.betweenButtonsPanel.Name = Module.r<string>(-1875667051);
        this.betweenButtonsPanel.Size = new System.Drawing.Size(6, 28);
        this.betweenButtonsPanel.TabIndex = 2;
        // 
        // MessageDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(362, 109);
        this.Controls.Add(this.tablePanel);
        this.Controls.Add(this.leftPanel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(378, 39);
        this.Name = Module.s<string>(96784665);
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = Module.p<string>(683914361);
        ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
        this.leftPanel.ResumeLayout(false);
        this.tablePanel.ResumeLayout(false);
        this.tablePanel.PerformLayout();
        this.inputPanel.ResumeLayout(false);
        this.inputPanel.PerformLayout();
        this.checkBoxPanel.ResumeLayout(false);
        this.checkBoxPanel.PerformLayout();
        this.bottomPanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}

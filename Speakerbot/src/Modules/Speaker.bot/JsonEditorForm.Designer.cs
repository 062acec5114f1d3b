using System;
using System.ComponentModel;
using System.Windows.Forms;

partial class JsonEditorForm {
    private IContainer components = null;

    private OpenFileDialog m_dialog;
    private ToolTip m_tooltip;

    private TableLayoutPanel m_layout;

    private Panel m_topPanel;

    private Panel m_buttonPanel;
    private Button m_apply;
    private Panel m_spacer;
    private Button m_cancel;

    private Panel m_bottomPanel;
    private Label m_info;

    protected override void Dispose(Boolean b) {
        if (b && (this.components != null))
            this.components.Dispose();

        base.Dispose(b);
    }

    private void InitializeComponent() {
        this.components = new Container();

        this.m_dialog = new OpenFileDialog();
        this.m_tooltip = new ToolTip(this.components);

        this.m_layout = new TableLayoutPanel();

        this.m_topPanel = new Panel();
        this.m_info = new Label();
        this.m_bottomPanel = new Panel();

        this.m_buttonPanel = new Panel();
        this.m_apply = new Button();
        this.m_spacer = new Panel();
        this.m_cancel = new Button();

        this.m_topPanel.SuspendLayout();
        this.m_buttonPanel.SuspendLayout();
        this.m_bottomPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // m_dialog
        // 
        this.m_dialog.FileName = "";
        // 
        // m_layout
        // 
        this.m_layout.AutoSize = true;
        this.m_layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.m_layout.ColumnCount = 3;
        this.m_layout.ColumnStyles.Add(new ColumnStyle());
        this.m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.m_layout.ColumnStyles.Add(new ColumnStyle());
        this.m_layout.Dock = DockStyle.Fill;
        this.m_layout.Location = new System.Drawing.Point(5, 10);
        this.m_layout.Name = "Layout";
        this.m_layout.RowCount = 1;
        this.m_layout.RowStyles.Add(new RowStyle());
        this.m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        this.m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        this.m_layout.Size = new System.Drawing.Size(790, 381);
        this.m_layout.TabIndex = 1;
        // 
        // m_topPanel
        // 
        this.m_topPanel.AutoSize = true;
        this.m_topPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.m_topPanel.Controls.Add(this.m_layout);
        this.m_topPanel.Dock = DockStyle.Fill;
        this.m_topPanel.Location = new System.Drawing.Point(0, 0);
        this.m_topPanel.Name = "Control";
        this.m_topPanel.Padding = new Padding(5, 10, 5, 10);
        this.m_topPanel.Size = new System.Drawing.Size(800, 401);
        this.m_topPanel.TabIndex = 2;
        // 
        // m_info
        // 
        this.m_info.BorderStyle = BorderStyle.Fixed3D;
        this.m_info.Dock = DockStyle.Bottom;
        this.m_info.Location = new System.Drawing.Point(0, 401);
        this.m_info.Margin = new Padding(2, 0, 2, 0);
        this.m_info.Name = "Info";
        this.m_info.Size = new System.Drawing.Size(800, 1);
        this.m_info.TabIndex = 68;
        // 
        // m_bottomPanel
        // 
        this.m_bottomPanel.AutoSize = true;
        this.m_bottomPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.m_bottomPanel.Controls.Add(this.m_buttonPanel);
        this.m_bottomPanel.Dock = DockStyle.Bottom;
        this.m_bottomPanel.Location = new System.Drawing.Point(0, 402);
        this.m_bottomPanel.Name = "ControlBottom";
        this.m_bottomPanel.Padding = new Padding(10);
        this.m_bottomPanel.Size = new System.Drawing.Size(800, 48);
        this.m_bottomPanel.TabIndex = 0;
        // 
        // m_buttonPanel
        // 
        this.m_buttonPanel.Controls.Add(this.m_apply);
        this.m_buttonPanel.Controls.Add(this.m_spacer);
        this.m_buttonPanel.Controls.Add(this.m_cancel);
        this.m_buttonPanel.Dock = DockStyle.Bottom;
        this.m_buttonPanel.Location = new System.Drawing.Point(10, 10);
        this.m_buttonPanel.Name = "ControlButtons";
        this.m_buttonPanel.Size = new System.Drawing.Size(780, 28);
        this.m_buttonPanel.TabIndex = 7;
        // 
        // m_apply
        // 
        this.m_apply.DialogResult = DialogResult.OK;
        this.m_apply.Dock = DockStyle.Right;
        this.m_apply.Location = new System.Drawing.Point(624, 0);
        this.m_apply.Name = "Apply";
        this.m_apply.Size = new System.Drawing.Size(75, 28);
        this.m_apply.TabIndex = 1;
        this.m_apply.Text = "Apply";
        this.m_apply.UseVisualStyleBackColor = true;
        // 
        // m_spacer
        // 
        this.m_spacer.Dock = DockStyle.Right;
        this.m_spacer.Location = new System.Drawing.Point(699, 0);
        this.m_spacer.Name = "ControlSpacer";
        this.m_spacer.Size = new System.Drawing.Size(6, 28);
        this.m_spacer.TabIndex = 2;
        // 
        // m_cancel
        // 
        this.m_cancel.DialogResult = DialogResult.Cancel;
        this.m_cancel.Dock = DockStyle.Right;
        this.m_cancel.Location = new System.Drawing.Point(705, 0);
        this.m_cancel.Name = "Cancel";
        this.m_cancel.Size = new System.Drawing.Size(75, 28);
        this.m_cancel.TabIndex = 0;
        this.m_cancel.Text = "Cancel";
        this.m_cancel.UseVisualStyleBackColor = true;
        // 
        // JsonEditorForm
        // 
        this.AcceptButton = m_apply;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.CancelButton = m_cancel;
        this.ClientSize = new System.Drawing.Size(800, 450);
        this.Controls.Add(this.m_topPanel);
        this.Controls.Add(this.m_info);
        this.Controls.Add(this.m_bottomPanel);
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "JsonEditorForm";
        this.Text = "Manage Configuration";
        this.m_topPanel.ResumeLayout(false);
        this.m_topPanel.PerformLayout();
        this.m_buttonPanel.ResumeLayout(false);
        this.m_bottomPanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

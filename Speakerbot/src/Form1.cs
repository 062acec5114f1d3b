using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Fixed-size dialog with no minimize box, icon or taskbar entry.
/// </summary>
public class ConfigurationForm : Form {
    private System.ComponentModel.IContainer components;
    private GroupBox groupBox2;
    private NumericUpDown numericUpDown2;
    private CheckBox checkBox5;
    private TextBox textBox6;
    private Label label10;
    private CheckBox checkBox2;
    private Label label4;
    private CheckBox checkBox1;
    private Label label2;
    private CheckBox checkBox4;
    private Label label1;
    private CheckBox checkBox3;
    private CheckBox checkBox6;
    private CheckBox checkBox7;
    private CheckBox checkBox8;
    private GroupBox groupBox3;
    private Button button4;
    private Button button3;
    private CheckBox checkBox9;
    private GroupBox groupBox4;
    private TextBox textBox4;
    private TextBox textBox5;
    private Label label7;
    private TextBox textBox7;
    private Label label8;
    private TextBox textBox8;
    private Label label9;
    private Label label12;
    private GroupBox groupBox5;
    private GroupBox groupBox6;
    private TextBox textBox10;
    private TextBox textBox9;
    private Label label16;
    private TextBox textBox15;
    private Label label18;
    private TextBox textBox13;
    private Label label20;
    private Label label22;
    private ListBox listBox1;
    private GroupBox groupBox7;
    private Button button7;
    private Button button6;
    private Button button5;
    private TextBox textBox3;
    private Label label6;
    private TextBox textBox2;
    private Label label5;
    private ListView listView1;
    private ColumnHeader columnHeader1;
    private ColumnHeader columnHeader2;
    private NumericUpDown numericUpDown3;
    private NumericUpDown numericUpDown4;

    public ConfigurationForm() {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing) {
        // When disposing is false this runs from the finalizer, where other managed objects must
        // not be touched.
        if (disposing && this.components != null) {
            this.components.Dispose();
        }
        // The base call disposes the child controls added to Controls.
        base.Dispose(disposing);
    }

    /// <summary>
    /// The three NumericUpDown controls accept 1 to 1000000 and start at 1. BeginInit/EndInit
    /// defers range checks so Minimum, Maximum and Value can be set in any order.
    /// </summary>
    private void InitializeComponent() {
        this.groupBox2 = new GroupBox();
        this.numericUpDown2 = new NumericUpDown();
        this.checkBox5 = new CheckBox();
        this.textBox6 = new TextBox();
        this.label10 = new Label();
        this.checkBox2 = new CheckBox();
        this.label4 = new Label();
        this.checkBox1 = new CheckBox();
        this.label2 = new Label();
        this.checkBox4 = new CheckBox();
        this.label1 = new Label();
        this.checkBox3 = new CheckBox();
        this.checkBox6 = new CheckBox();
        this.checkBox7 = new CheckBox();
        this.checkBox8 = new CheckBox();
        this.groupBox3 = new GroupBox();
        this.button4 = new Button();
        this.button3 = new Button();
        this.checkBox9 = new CheckBox();
        this.groupBox4 = new GroupBox();
        this.textBox4 = new TextBox();
        this.textBox5 = new TextBox();
        this.label7 = new Label();
        this.textBox7 = new TextBox();
        this.label8 = new Label();
        this.textBox8 = new TextBox();
        this.label9 = new Label();
        this.label12 = new Label();
        this.groupBox5 = new GroupBox();
        this.groupBox6 = new GroupBox();
        this.textBox10 = new TextBox();
        this.textBox9 = new TextBox();
        this.label16 = new Label();
        this.textBox15 = new TextBox();
        this.label18 = new Label();
        this.textBox13 = new TextBox();
        this.label20 = new Label();
        this.label22 = new Label();
        this.listBox1 = new ListBox();
        this.groupBox7 = new GroupBox();
        this.button7 = new Button();
        this.button6 = new Button();
        this.button5 = new Button();
        this.textBox3 = new TextBox();
        this.label6 = new Label();
        this.textBox2 = new TextBox();
        this.label5 = new Label();
        this.listView1 = new ListView();
        this.columnHeader1 = new ColumnHeader();
        this.columnHeader2 = new ColumnHeader();
        this.numericUpDown3 = new NumericUpDown();
        this.numericUpDown4 = new NumericUpDown();
        this.groupBox2.SuspendLayout();
        this.numericUpDown2.BeginInit();
        this.groupBox3.SuspendLayout();
        this.groupBox4.SuspendLayout();
        this.groupBox5.SuspendLayout();
        this.groupBox6.SuspendLayout();
        this.groupBox7.SuspendLayout();
        this.numericUpDown4.BeginInit();
        this.numericUpDown3.BeginInit();
        this.SuspendLayout();
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.numericUpDown3);
        this.groupBox2.Controls.Add(this.numericUpDown4);
        this.groupBox2.Controls.Add(this.numericUpDown2);
        this.groupBox2.Controls.Add(this.checkBox5);
        this.groupBox2.Controls.Add(this.textBox6);
        this.groupBox2.Controls.Add(this.label10);
        this.groupBox2.Controls.Add(this.checkBox2);
        this.groupBox2.Controls.Add(this.label4);
        this.groupBox2.Controls.Add(this.checkBox1);
        this.groupBox2.Controls.Add(this.label2);
        this.groupBox2.Controls.Add(this.checkBox4);
        this.groupBox2.Controls.Add(this.label1);
        this.groupBox2.Controls.Add(this.checkBox3);
        this.groupBox2.Controls.Add(this.checkBox6);
        this.groupBox2.Controls.Add(this.checkBox7);
        this.groupBox2.Controls.Add(this.checkBox8);
        this.groupBox2.Location = new Point(1105, 13);
        this.groupBox2.Name = "";
        this.groupBox2.Size = new Size(324, 412);
        this.groupBox2.TabIndex = 62;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "";
        // 
        // checkBox5
        // 
        this.checkBox5.AutoSize = true;
        this.checkBox5.Location = new Point(19, 375);
        this.checkBox5.Name = "";
        this.checkBox5.Size = new Size(124, 24);
        this.checkBox5.TabIndex = 25;
        this.checkBox5.Text = "";
        this.checkBox5.UseVisualStyleBackColor = true;
        // 
        // textBox6
        // 
        this.textBox6.Location = new Point(19, 343);
        this.textBox6.Name = "";
        this.textBox6.Size = new Size(52, 26);
        this.textBox6.TabIndex = 24;
        this.textBox6.Text = "";
        // 
        // label10
        // 
        this.label10.AutoSize = true;
        this.label10.Location = new Point(77, 346);
        this.label10.Name = "";
        this.label10.Size = new Size(141, 20);
        this.label10.TabIndex = 23;
        this.label10.Text = "";
        // 
        // checkBox2
        // 
        this.checkBox2.AutoSize = true;
        this.checkBox2.Location = new Point(19, 313);
        this.checkBox2.Name = "";
        this.checkBox2.Size = new Size(108, 24);
        this.checkBox2.TabIndex = 22;
        this.checkBox2.Text = "";
        this.checkBox2.UseVisualStyleBackColor = true;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new Point(107, 283);
        this.label4.Name = "";
        this.label4.Size = new Size(127, 20);
        this.label4.TabIndex = 20;
        this.label4.Text = "";
        // 
        // checkBox1
        // 
        this.checkBox1.AutoSize = true;
        this.checkBox1.Location = new Point(19, 251);
        this.checkBox1.Name = "";
        this.checkBox1.Size = new Size(86, 24);
        this.checkBox1.TabIndex = 19;
        this.checkBox1.Text = "";
        this.checkBox1.UseVisualStyleBackColor = true;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(107, 221);
        this.label2.Name = "";
        this.label2.Size = new Size(169, 20);
        this.label2.TabIndex = 17;
        this.label2.Text = "";
        // 
        // checkBox4
        // 
        this.checkBox4.AutoSize = true;
        this.checkBox4.Location = new Point(19, 189);
        this.checkBox4.Name = "";
        this.checkBox4.Size = new Size(76, 24);
        this.checkBox4.TabIndex = 16;
        this.checkBox4.Text = "";
        this.checkBox4.UseVisualStyleBackColor = true;
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new Point(107, 160);
        this.label1.Name = "";
        this.label1.Size = new Size(170, 20);
        this.label1.TabIndex = 14;
        this.label1.Text = "";
        // 
        // checkBox3
        // 
        this.checkBox3.AutoSize = true;
        this.checkBox3.Location = new Point(19, 127);
        this.checkBox3.Name = "";
        this.checkBox3.Size = new Size(77, 24);
        this.checkBox3.TabIndex = 3;
        this.checkBox3.Text = "";
        this.checkBox3.UseVisualStyleBackColor = true;
        // 
        // checkBox6
        // 
        this.checkBox6.AutoSize = true;
        this.checkBox6.Location = new Point(19, 97);
        this.checkBox6.Name = "";
        this.checkBox6.Size = new Size(115, 24);
        this.checkBox6.TabIndex = 2;
        this.checkBox6.Text = "";
        this.checkBox6.UseVisualStyleBackColor = true;
        // 
        // checkBox7
        // 
        this.checkBox7.AutoSize = true;
        this.checkBox7.Location = new Point(19, 67);
        this.checkBox7.Name = "";
        this.checkBox7.Size = new Size(131, 24);
        this.checkBox7.TabIndex = 1;
        this.checkBox7.Text = "";
        this.checkBox7.UseVisualStyleBackColor = true;
        // 
        // checkBox8
        // 
        this.checkBox8.AutoSize = true;
        this.checkBox8.Location = new Point(19, 37);
        this.checkBox8.Name = "";
        this.checkBox8.Size = new Size(88, 24);
        this.checkBox8.TabIndex = 0;
        this.checkBox8.Text = "";
        this.checkBox8.UseVisualStyleBackColor = true;
        // 
        // groupBox3
        // 
        this.groupBox3.Controls.Add(this.button4);
        this.groupBox3.Controls.Add(this.button3);
        this.groupBox3.Controls.Add(this.checkBox9);
        this.groupBox3.Controls.Add(this.groupBox4);
        this.groupBox3.Location = new Point(12, 12);
        this.groupBox3.Name = "";
        this.groupBox3.Size = new Size(1086, 146);
        this.groupBox3.TabIndex = 61;
        this.groupBox3.TabStop = false;
        this.groupBox3.Text = "";
        // 
        // button4
        // 
        this.button4.Location = new Point(829, 25);
        this.button4.Name = "";
        this.button4.Size = new Size(122, 48);
        this.button4.TabIndex = 61;
        this.button4.Text = "";
        this.button4.UseVisualStyleBackColor = true;
        // 
        // button3
        // 
        this.button3.Location = new Point(957, 25);
        this.button3.Name = "";
        this.button3.Size = new Size(123, 48);
        this.button3.TabIndex = 60;
        this.button3.Text = "";
        this.button3.UseVisualStyleBackColor = true;
        // 
        // checkBox9
        // 
        this.checkBox9.AutoSize = true;
        this.checkBox9.Location = new Point(6, 38);
        this.checkBox9.Name = "";
        this.checkBox9.Size = new Size(94, 24);
        this.checkBox9.TabIndex = 59;
        this.checkBox9.Text = "";
        this.checkBox9.UseVisualStyleBackColor = true;
        // 
        // groupBox4
        // 
        this.groupBox4.Controls.Add(this.textBox4);
        this.groupBox4.Controls.Add(this.textBox5);
        this.groupBox4.Controls.Add(this.label7);
        this.groupBox4.Controls.Add(this.textBox7);
        this.groupBox4.Controls.Add(this.label8);
        this.groupBox4.Controls.Add(this.textBox8);
        this.groupBox4.Controls.Add(this.label9);
        this.groupBox4.Controls.Add(this.label12);
        this.groupBox4.Location = new Point(6, 79);
        this.groupBox4.Name = "";
        this.groupBox4.Size = new Size(1074, 60);
        this.groupBox4.TabIndex = 58;
        this.groupBox4.TabStop = false;
        this.groupBox4.Text = "";
        // 
        // textBox4
        // 
        this.textBox4.Location = new Point(75, 24);
        this.textBox4.Name = "";
        this.textBox4.ReadOnly = true;
        this.textBox4.Size = new Size(650, 26);
        this.textBox4.TabIndex = 22;
        // 
        // textBox5
        // 
        this.textBox5.Location = new Point(889, 24);
        this.textBox5.Name = "";
        this.textBox5.ReadOnly = true;
        this.textBox5.Size = new Size(52, 26);
        this.textBox5.TabIndex = 17;
        this.textBox5.Text = "";
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new Point(839, 27);
        this.label7.Name = "";
        this.label7.Size = new Size(44, 20);
        this.label7.TabIndex = 16;
        this.label7.Text = "";
        // 
        // textBox7
        // 
        this.textBox7.Location = new Point(1016, 24);
        this.textBox7.Name = "";
        this.textBox7.ReadOnly = true;
        this.textBox7.Size = new Size(52, 26);
        this.textBox7.TabIndex = 15;
        this.textBox7.Text = "";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new Point(947, 27);
        this.label8.Name = "";
        this.label8.Size = new Size(63, 20);
        this.label8.TabIndex = 14;
        this.label8.Text = "";
        // 
        // textBox8
        // 
        this.textBox8.Location = new Point(781, 24);
        this.textBox8.Name = "";
        this.textBox8.ReadOnly = true;
        this.textBox8.Size = new Size(52, 26);
        this.textBox8.TabIndex = 13;
        this.textBox8.Text = "";
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.Location = new Point(731, 26);
        this.label9.Name = "";
        this.label9.Size = new Size(44, 20);
        this.label9.TabIndex = 12;
        this.label9.Text = "";
        // 
        // label12
        // 
        this.label12.AutoSize = true;
        this.label12.Location = new Point(20, 27);
        this.label12.Name = "";
        this.label12.Size = new Size(49, 20);
        this.label12.TabIndex = 11;
        this.label12.Text = "";
        // 
        // groupBox5
        // 
        this.groupBox5.Controls.Add(this.groupBox6);
        this.groupBox5.Controls.Add(this.listBox1);
        this.groupBox5.Controls.Add(this.groupBox7);
        this.groupBox5.Controls.Add(this.listView1);
        this.groupBox5.Location = new Point(12, 164);
        this.groupBox5.Name = "";
        this.groupBox5.Size = new Size(1086, 482);
        this.groupBox5.TabIndex = 60;
        this.groupBox5.TabStop = false;
        this.groupBox5.Text = "";
        // 
        // groupBox6
        // 
        this.groupBox6.Controls.Add(this.textBox10);
        this.groupBox6.Controls.Add(this.textBox9);
        this.groupBox6.Controls.Add(this.label16);
        this.groupBox6.Controls.Add(this.textBox15);
        this.groupBox6.Controls.Add(this.label18);
        this.groupBox6.Controls.Add(this.textBox13);
        this.groupBox6.Controls.Add(this.label20);
        this.groupBox6.Controls.Add(this.label22);
        this.groupBox6.Location = new Point(6, 416);
        this.groupBox6.Name = "";
        this.groupBox6.Size = new Size(1074, 60);
        this.groupBox6.TabIndex = 59;
        this.groupBox6.TabStop = false;
        this.groupBox6.Text = "";
        // 
        // textBox10
        // 
        this.textBox10.Location = new Point(75, 24);
        this.textBox10.Name = "";
        this.textBox10.ReadOnly = true;
        this.textBox10.Size = new Size(650, 26);
        this.textBox10.TabIndex = 22;
        // 
        // textBox9
        // 
        this.textBox9.Location = new Point(889, 24);
        this.textBox9.Name = "";
        this.textBox9.ReadOnly = true;
        this.textBox9.Size = new Size(52, 26);
        this.textBox9.TabIndex = 17;
        this.textBox9.Text = "";
        // 
        // label16
        // 
        this.label16.AutoSize = true;
        this.label16.Location = new Point(839, 27);
        this.label16.Name = "";
        this.label16.Size = new Size(44, 20);
        this.label16.TabIndex = 16;
        this.label16.Text = "";
        // 
        // textBox15
        // 
        this.textBox15.Location = new Point(1016, 24);
        this.textBox15.Name = "";
        this.textBox15.ReadOnly = true;
        this.textBox15.Size = new Size(52, 26);
        this.textBox15.TabIndex = 15;
        this.textBox15.Text = "";
        // 
        // label18
        // 
        this.label18.AutoSize = true;
        this.label18.Location = new Point(947, 27);
        this.label18.Name = "";
        this.label18.Size = new Size(63, 20);
        this.label18.TabIndex = 14;
        this.label18.Text = "";
        // 
        // textBox13
        // 
        this.textBox13.Location = new Point(781, 24);
        this.textBox13.Name = "";
        this.textBox13.ReadOnly = true;
        this.textBox13.Size = new Size(52, 26);
        this.textBox13.TabIndex = 13;
        this.textBox13.Text = "";
        // 
        // label20
        // 
        this.label20.AutoSize = true;
        this.label20.Location = new Point(731, 26);
        this.label20.Name = "";
        this.label20.Size = new Size(44, 20);
        this.label20.TabIndex = 12;
        this.label20.Text = "";
        // 
        // label22
        // 
        this.label22.AutoSize = true;
        this.label22.Location = new Point(20, 27);
        this.label22.Name = "";
        this.label22.Size = new Size(49, 20);
        this.label22.TabIndex = 11;
        this.label22.Text = "";
        // 
        // listBox1
        // 
        this.listBox1.FormattingEnabled = true;
        this.listBox1.ItemHeight = 20;
        this.listBox1.Location = new Point(6, 25);
        this.listBox1.Name = "";
        this.listBox1.Size = new Size(378, 384);
        this.listBox1.TabIndex = 60;
        // 
        // groupBox7
        // 
        this.groupBox7.Controls.Add(this.button7);
        this.groupBox7.Controls.Add(this.button6);
        this.groupBox7.Controls.Add(this.button5);
        this.groupBox7.Controls.Add(this.textBox3);
        this.groupBox7.Controls.Add(this.label6);
        this.groupBox7.Controls.Add(this.textBox2);
        this.groupBox7.Controls.Add(this.label5);
        this.groupBox7.Location = new Point(390, 261);
        this.groupBox7.Name = "";
        this.groupBox7.Size = new Size(690, 142);
        this.groupBox7.TabIndex = 57;
        this.groupBox7.TabStop = false;
        this.groupBox7.Text = "";
        // 
        // button7
        // 
        this.button7.Enabled = false;
        this.button7.Location = new Point(474, 89);
        this.button7.Name = "";
        this.button7.Size = new Size(102, 47);
        this.button7.TabIndex = 6;
        this.button7.Text = "";
        this.button7.UseVisualStyleBackColor = true;
        // 
        // button6
        // 
        this.button6.Enabled = false;
        this.button6.Location = new Point(366, 89);
        this.button6.Name = "";
        this.button6.Size = new Size(102, 47);
        this.button6.TabIndex = 5;
        this.button6.Text = "";
        this.button6.UseVisualStyleBackColor = true;
        // 
        // button5
        // 
        this.button5.Enabled = false;
        this.button5.Location = new Point(582, 89);
        this.button5.Name = "";
        this.button5.Size = new Size(102, 47);
        this.button5.TabIndex = 4;
        this.button5.Text = "";
        this.button5.UseVisualStyleBackColor = true;
        // 
        // textBox3
        // 
        this.textBox3.Location = new Point(87, 57);
        this.textBox3.Name = "";
        this.textBox3.Size = new Size(596, 26);
        this.textBox3.TabIndex = 3;
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new Point(7, 60);
        this.label6.Name = "";
        this.label6.Size = new Size(74, 20);
        this.label6.TabIndex = 2;
        this.label6.Text = "";
        // 
        // textBox2
        // 
        this.textBox2.Location = new Point(87, 25);
        this.textBox2.Name = "";
        this.textBox2.Size = new Size(70, 26);
        this.textBox2.TabIndex = 1;
        this.textBox2.Text = "";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new Point(22, 28);
        this.label5.Name = "";
        this.label5.Size = new Size(59, 20);
        this.label5.TabIndex = 0;
        this.label5.Text = "";
        // 
        // listView1
        // 
        this.listView1.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
        this.listView1.FullRowSelect = true;
        this.listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        this.listView1.HideSelection = false;
        this.listView1.Location = new Point(390, 25);
        this.listView1.MultiSelect = false;
        this.listView1.Name = "";
        this.listView1.Size = new Size(689, 230);
        this.listView1.TabIndex = 56;
        this.listView1.UseCompatibleStateImageBehavior = false;
        this.listView1.View = View.Details;
        // 
        // columnHeader1
        // 
        this.columnHeader1.Text = "";
        this.columnHeader1.Width = 80;
        // 
        // columnHeader2
        // 
        this.columnHeader2.Text = "";
        this.columnHeader2.Width = 500;
        // 
        // numericUpDown2
        // 
        this.numericUpDown2.Location = new Point(19, 158);
        this.numericUpDown2.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        this.numericUpDown2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDown2.Name = "";
        this.numericUpDown2.Size = new Size(82, 26);
        this.numericUpDown2.TabIndex = 26;
        this.numericUpDown2.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // numericUpDown4
        // 
        this.numericUpDown4.Location = new Point(19, 219);
        this.numericUpDown4.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        this.numericUpDown4.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDown4.Name = "";
        this.numericUpDown4.Size = new Size(82, 26);
        this.numericUpDown4.TabIndex = 27;
        this.numericUpDown4.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // numericUpDown3
        // 
        this.numericUpDown3.Location = new Point(19, 281);
        this.numericUpDown3.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        this.numericUpDown3.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.numericUpDown3.Name = "";
        this.numericUpDown3.Size = new Size(82, 26);
        this.numericUpDown3.TabIndex = 28;
        this.numericUpDown3.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // ConfigurationForm
        // 
        this.AutoScaleDimensions = new SizeF(9F, 20F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(1439, 664);
        this.Controls.Add(this.groupBox2);
        this.Controls.Add(this.groupBox3);
        this.Controls.Add(this.groupBox5);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MinimizeBox = false;
        this.Name = "";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.Text = "";
        this.groupBox2.ResumeLayout(false);
        this.groupBox2.PerformLayout();
        this.numericUpDown2.EndInit();
        this.groupBox3.ResumeLayout(false);
        this.groupBox3.PerformLayout();
        this.groupBox4.ResumeLayout(false);
        this.groupBox4.PerformLayout();
        this.groupBox5.ResumeLayout(false);
        this.groupBox6.ResumeLayout(false);
        this.groupBox6.PerformLayout();
        this.groupBox7.ResumeLayout(false);
        this.groupBox7.PerformLayout();
        this.numericUpDown4.EndInit();
        this.numericUpDown3.EndInit();
        this.ResumeLayout(false);
    }
}

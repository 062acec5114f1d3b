/*
 * Builds a modal WinForms dialog from a field list looked up by key, and returns the entered
 * values as a JObject. Prompt resolves the entry through FieldRegistry and FieldScanner, then adds
 * one table row per field through the Add*Field helpers. Each helper registers its TextBox in
 * _fieldInputs, and Prompt later reads those boxes back by key. Every text change calls
 * UpdateOkButton, so OK is enabled only while no registered box is empty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;

public class SettingsDialog : Form {
    private int _rowIndex;
    private IContainer _components;
    private OpenFileDialog _openFileDialog;
    private ToolTip _toolTip;
    private TableLayoutPanel _fieldsTable;
    private Panel _contentPanel;
    private Panel _buttonPanel;
    private Button _okButton;
    private Panel _buttonSpacer;
    private Button _cancelButton;
    private Panel _footerPanel;
    private Label _separatorLabel;
    private readonly Dictionary<string, TextBox> _fieldInputs = new ();

    public SettingsDialog() {
        InitializeComponent();
        // OK starts disabled and stays that way until Prompt's first UpdateOkButton call.
        _okButton.Enabled = false;
    }

    /// <summary>
    /// Returns null when the key is unknown or the dialog is not confirmed, and an empty JObject
    /// when the entry's _KMBOU21wx8IlMICz66gJQL1HOZD value is null. Otherwise every value comes
    /// back as text, including integer fields.
    /// </summary>
    public JObject Prompt(Form b, string x, JObject y = default) {
        if (!FieldRegistry._fomcvH8sIaAaEQ3Lnua90RO2nec().TryGetValue(x, out var z))
            return default;
        var entry = z._aXXekXhuZgAXsIWB5uoHD2lsl1N();
        if (entry._KMBOU21wx8IlMICz66gJQL1HOZD() == null)
            return new JObject();
        Text = entry._DX6oigTlABifBJsCuevIpNTjH5T() + Module.r<string>(-335826556);
        StartPosition = FormStartPosition.CenterParent;
        var aa = FieldScanner._rNbRs9JdRDxahRtNySSmaVRlL7D(entry._KMBOU21wx8IlMICz66gJQL1HOZD());
        _fieldsTable.Controls.Clear();
        // RowCount matches the field count, and the loop adds one auto-sized RowStyle per field to
        // go with it.
        _fieldsTable.RowCount = aa.Count;
        _fieldsTable.RowStyles.Clear();
        foreach (var af in aa) {
            _fieldsTable.RowStyles.Add(new ());
            TextBox ac = default;
            var key = af._Xmrlwq4V5MsWWyt8GxNwZ3ZJmxB();
            var hasValue = y != null && y.ContainsKey(key);
            switch (af) {
                // This guarded case has to stay above the plain StringField case. Both match a
                // StringField, so reversing them would turn every password field into a plain text
                // row.
                case StringField ag when ag._oEN8cgHPHR1UbVlGT90qOy9eDMz(): {
                    ac = AddPasswordField(ag, hasValue ? y.Value<string>(key) : string.Empty);
                    break;
                }
                case StringField ag: {
                    ac = AddStringField(ag, hasValue ? y.Value<string>(key) : string.Empty);
                    break;
                }
                case IntegerField q: {
                    // The field's own value is the default, and any value for the same key in y
                    // replaces it.
                    var value = q._gHSdWOuaBoxkTTUYloKd8Q07RO4();
                    if (hasValue)
                        value = y.Value<int>(key);
                    ac = AddIntegerField(q, value.ToString());
                    break;
                }
                case FileField si: {
                    ac = AddFileField(si, hasValue ? y.Value<string>(key) : string.Empty);
                    break;
                }
            }

            // A field type that no case matches gets no input box, so it is neither checked by
            // UpdateOkButton nor returned.
            if (ac != null)
                _fieldInputs[key] = ac;
        }

        UpdateOkButton();
        if (ShowDialog(b) != DialogResult.OK)
            return default;
        JObject ah = new ();
        foreach (var ai in _fieldInputs) ah[ai.Key] = ai.Value.Text;
        return ah;
    }

    private Label CreateFieldLabel(string b) => new () {
        Text = b,
        AutoSize = true,
        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
        TextAlign = ContentAlignment.MiddleRight,
        Margin = new (5, 5, 5, 5),
    };

    private TextBox CreateFieldTextBox(string b, string x) {
        var y = new TextBox {
            Text = b,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            Margin = new (0, 5, 5, 5),
            Width = 350,
        };
        // A tooltip is attached only when the help text is non-empty.
        if (!string.IsNullOrEmpty(x))
            _toolTip.SetToolTip(y, x);
        // Every input box shares this handler, which is what keeps the OK button's state current.
        y.TextChanged += OnFieldTextChanged;
        return y;
    }

    private TextBox AddStringField(StringField b, string x) {
        var y = CreateFieldLabel(b._HAC4GNG9XEQDEzY2oj3DwvdZBSM());
        _fieldsTable.Controls.Add(y, 0, _rowIndex);
        var z = CreateFieldTextBox(x, b._wLxemiJAAcrhujKyoLLZXm0LRGn());
        _fieldsTable.Controls.Add(z, 1, _rowIndex);
        _rowIndex++;
        return z;
    }

    private TextBox AddPasswordField(StringField b, string x) {
        var y = CreateFieldLabel(b._HAC4GNG9XEQDEzY2oj3DwvdZBSM());
        _fieldsTable.Controls.Add(y, 0, _rowIndex);
        var z = CreateFieldTextBox(x, b._wLxemiJAAcrhujKyoLLZXm0LRGn());
        var aa = new Button {
            Anchor = AnchorStyles.Left | AnchorStyles.Top,
            Margin = new (0, 5, 5, 5),
            Size = new (56, 21),
            Text = Module.q<string>(1645032126),
            Tag = z,
        };
        aa.Click += OnTogglePasswordClick;
        z.PasswordChar = '●';
        _fieldsTable.Controls.Add(z, 1, _rowIndex);
        _fieldsTable.Controls.Add(aa, 2, _rowIndex);
        _rowIndex++;
        return z;
    }

    private TextBox AddIntegerField(IntegerField b, string x) {
        var y = CreateFieldLabel(b._HAC4GNG9XEQDEzY2oj3DwvdZBSM());
        _fieldsTable.Controls.Add(y, 0, _rowIndex);
        var z = CreateFieldTextBox(x, b._wLxemiJAAcrhujKyoLLZXm0LRGn());
        z.KeyPress += OnDigitKeyPress;
        _fieldsTable.Controls.Add(z, 1, _rowIndex);
        _rowIndex++;
        return z;
    }

    private TextBox AddFileField(FileField b, string x) {
        var y = CreateFieldLabel(b._HAC4GNG9XEQDEzY2oj3DwvdZBSM());
        _fieldsTable.Controls.Add(y, 0, _rowIndex);
        var z = CreateFieldTextBox(x, b._wLxemiJAAcrhujKyoLLZXm0LRGn());
        var aa = new Button {
            Anchor = AnchorStyles.Left | AnchorStyles.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Margin = new (0, 5, 5, 5),
            Tag = z,
            Text = Module.s<string>(2016294126),
        };
        aa.Click += OnBrowseClick;
        _fieldsTable.Controls.Add(aa, 2, _rowIndex);
        // The text box's Tag holds the FileField so OnBrowseClick can read its title and filter.
        // The browse button's Tag holds the text box.
        z.Tag = b;
        z.ReadOnlyChanged += OnReadOnlyChanged;
        // The handler is attached before ReadOnly is set, so this false-to-true change fires it
        // and restores the normal Window background.
        z.ReadOnly = true;
        _fieldsTable.Controls.Add(z, 1, _rowIndex);
        _rowIndex++;
        return z;
    }

    private void OnReadOnlyChanged(object b, System.EventArgs x) {
        if (b is not TextBox bqi) return;
        bqi.BackColor = Color.FromKnownColor(KnownColor.Window);
    }

    private void OnFieldTextChanged(object b, System.EventArgs x) => UpdateOkButton();

    /// <summary>
    /// For example, three boxes with one empty disable OK. With no boxes at all, Any is false and
    /// OK is enabled.
    /// </summary>
    private void UpdateOkButton() => _okButton.Enabled = !_fieldInputs.Any(static b => string.IsNullOrEmpty(b.Value.Text));

    private void OnTogglePasswordClick(object b, System.EventArgs x) {
        if (b is not Button a) return;
        if (a.Tag is not TextBox c) return;
        // A PasswordChar of '\0' shows plain text, and '●' masks it.
        c.PasswordChar = c.PasswordChar == '\0' ? '●' : '\0';
        a.Text = string.Equals(a.Text, Module.t<string>(2077127751), System.StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-620193745) : Module.t<string>(2077127751);
    }

    private void OnDigitKeyPress(object b, KeyPressEventArgs x) {
        // Control characters such as Backspace still pass, and any other non-digit keystroke is
        // discarded.
        if (!char.IsControl(x.KeyChar))
            if (!char.IsDigit(x.KeyChar))
                x.Handled = true;
        return;
    }

    private void OnBrowseClick(object b, System.EventArgs x) {
        if (b is not Button a) return;
        if (a.Tag is not TextBox c) return;
        if (c.Tag is not FileField d) return;
        _openFileDialog.Title = d._WM4tor3sFa046uUM9DBI711bDFD();
        _openFileDialog.Filter = d._MNrCpqeMO7yV4hxs0QtPQSkUCKd();
        // The current path is preselected in the file dialog. Cancelling leaves the text
        // unchanged.
        _openFileDialog.FileName = c.Text;
        if (_openFileDialog.ShowDialog() != DialogResult.OK) return;
        // Setting Text raises TextChanged, which re-evaluates the OK button.
        c.Text = _openFileDialog.FileName;
        return;
    }

    protected override void Dispose(bool b) {
        if (b)
            _components?.Dispose();
        base.Dispose(b);
    }

    /// <summary>
    /// The table has three columns: an auto-sized label column, a text box column that takes all
    /// remaining width, and an auto-sized button column. The OK and Cancel buttons carry
    /// DialogResult values, so clicking either closes the modal dialog with the result Prompt
    /// checks. AcceptButton and CancelButton bind Enter and Escape to them.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void InitializeComponent() {
        _components = new Container();
        _openFileDialog = new ();
        _toolTip = new ToolTip(_components);
        _fieldsTable = new ();
        _contentPanel = new ();
        _buttonPanel = new ();
        _okButton = new ();
        _buttonSpacer = new ();
        _cancelButton = new ();
        _footerPanel = new ();
        _separatorLabel = new ();
        _contentPanel.SuspendLayout();
        _buttonPanel.SuspendLayout();
        _footerPanel.SuspendLayout();
        SuspendLayout();
        _openFileDialog.FileName = Module.r<string>(-1268728065);
        _fieldsTable.AutoSize = true;
        _fieldsTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _fieldsTable.ColumnCount = 3;
        _fieldsTable.ColumnStyles.Add(new ColumnStyle());
        _fieldsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        _fieldsTable.ColumnStyles.Add(new ColumnStyle());
        _fieldsTable.Dock = DockStyle.Fill;
        _fieldsTable.Location = new (5, 10);
        _fieldsTable.Name = Module.p<string>(1874488585);
        _fieldsTable.RowCount = 1;
        _fieldsTable.RowStyles.Add(new RowStyle());
        _fieldsTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        _fieldsTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        _fieldsTable.Size = new (790, 381);
        _fieldsTable.TabIndex = 1;
        _contentPanel.AutoSize = true;
        _contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _contentPanel.Controls.Add(_fieldsTable);
        _contentPanel.Dock = DockStyle.Fill;
        _contentPanel.Location = new (0, 0);
        _contentPanel.Name = Module.s<string>(1545128279);
        _contentPanel.Padding = new (5, 10, 5, 10);
        _contentPanel.Size = new (800, 401);
        _contentPanel.TabIndex = 2;
        _buttonPanel.Controls.Add(_okButton);
        _buttonPanel.Controls.Add(_buttonSpacer);
        _buttonPanel.Controls.Add(_cancelButton);
        _buttonPanel.Dock = DockStyle.Bottom;
        _buttonPanel.Location = new (10, 10);
        _buttonPanel.Name = Module.t<string>(624803743);
        _buttonPanel.Size = new (780, 28);
        _buttonPanel.TabIndex = 7;
        _okButton.DialogResult = DialogResult.OK;
        _okButton.Dock = DockStyle.Right;
        _okButton.Location = new (624, 0);
        _okButton.Name = Module.q<string>(2057643057);
        _okButton.Size = new (75, 28);
        _okButton.TabIndex = 1;
        _okButton.Text = Module.q<string>(-658294818);
        _okButton.UseVisualStyleBackColor = true;
        _buttonSpacer.Dock = DockStyle.Right;
        _buttonSpacer.Location = new (699, 0);
        _buttonSpacer.Name = Module.q<string>(1757975907);
        _buttonSpacer.Size = new (6, 28);
        _buttonSpacer.TabIndex = 2;
        _cancelButton.DialogResult = DialogResult.Cancel;
        _cancelButton.Dock = DockStyle.Right;
        _cancelButton.Location = new (705, 0);
        _cancelButton.Name = Module.p<string>(-530075453);
        _cancelButton.Size = new (75, 28);
        _cancelButton.TabIndex = 0;
        _cancelButton.Text = Module.r<string>(-765612005);
        _cancelButton.UseVisualStyleBackColor = true;
        _footerPanel.AutoSize = true;
        _footerPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _footerPanel.Controls.Add(_buttonPanel);
        _footerPanel.Dock = DockStyle.Bottom;
        _footerPanel.Location = new (0, 402);
        _footerPanel.Name = Module.s<string>(-746595057);
        _footerPanel.Padding = new (10);
        _footerPanel.Size = new (800, 48);
        _footerPanel.TabIndex = 0;
        _separatorLabel.BorderStyle = BorderStyle.Fixed3D;
        _separatorLabel.Dock = DockStyle.Bottom;
        _separatorLabel.Location = new (0, 401);
        _separatorLabel.Margin = new (2, 0, 2, 0);
        _separatorLabel.Name = Module.r<string>(741427792);
        _separatorLabel.Size = new (800, 1);
        _separatorLabel.TabIndex = 68;
        AcceptButton = _okButton;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        CancelButton = _cancelButton;
        ClientSize = new (800, 450);
        Controls.Add(_contentPanel);
        Controls.Add(_separatorLabel);
        Controls.Add(_footerPanel);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = Module.r<string>(1883737043);
        Text = Module.p<string>(1966683567);
        _contentPanel.ResumeLayout(false);
        _contentPanel.PerformLayout();
        _buttonPanel.ResumeLayout(false);
        _footerPanel.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}

/*
 * Builds a modal dialog for editing the settings of a plugin looked up by name in PluginRegistry.
 * ShowEditor lays out one row per setting attribute from CredentialsBase.GetSettingAttributes,
 * with a label in column 0, a text box in column 1 and, for secrets and files, a button in column
 * 2. Boxes are pre-filled from the supplied JSON and recorded in m_controls. Each text change
 * re-runs UpdateOptions, which enables Apply only while every recorded box has text. On OK the box
 * texts are returned as a JObject keyed by setting name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;

public partial class JsonEditorForm : Form {
    /// <summary>
    /// Index of the next free layout row; each Add method places its controls at this row and then
    /// increments it.
    /// </summary>
    private Int32 m_row = 0;

    /// <summary>
    /// Maps setting name to the box holding its value. Assigning by key means a repeated name keeps
    /// only the last box.
    /// </summary>
    private readonly Dictionary<String, TextBox> m_controls = new Dictionary<String, TextBox>();

    /// <summary>
    /// Apply starts disabled until UpdateOptions finds every tracked box filled.
    /// </summary>
    public JsonEditorForm() { InitializeComponent(); this.m_apply.Enabled = false; }

    /// <summary>
    /// Returns null for an unregistered name or a dialog not closed with OK. Returns an empty
    /// JObject, without showing the dialog, when the plugin attribute has no ValueType. Otherwise
    /// every value comes back as a string, integers included.
    /// </summary>
    public JObject ShowEditor(Form owner, String name, JObject json = null) {
        if (!PluginRegistry.PluginsById.TryGetValue(name, out var model))
            return null;

        var label = model.Attribute;
        var type = label.ValueType;

        if (type == null)
            return new JObject();

        // Prepare.
        this.Text = label.Name + " Configuration";
        this.StartPosition = FormStartPosition.CenterParent;

        var args = CredentialsBase.GetSettingAttributes(type);

        this.m_layout.Controls.Clear();
        this.m_layout.RowCount = args.Count;
        this.m_layout.RowStyles.Clear();

        foreach (var arg in args) {
            TextBox t = null;
            this.m_layout.RowStyles.Add(new RowStyle());

            // Required attributes become masked secret rows and the others plain text rows. Either
            // way, the JSON value is read as a string when the key exists and is empty otherwise.
            if (arg is BooleanSettingAttribute required) {
                if (required.Required) {
                    var value = String.Empty;
                    if (json?.ContainsKey(required.Name) ?? false)
                        value = json.Value<String>(required.Name);

                    t = this.AddSecret(required, value);
                } else {
                    var value = String.Empty;
                    if (json?.ContainsKey(required.Name) ?? false)
                        value = json.Value<String>(required.Name);

                    t = this.AddString(required, value);
                }
            } else if (arg is IntegerSettingAttribute integer) {
                // The attribute's Value is the default, and a JSON entry overrides it; with a
                // default of 30 and a stored 45, the box shows "45".
                var value = integer.Value;
                if (json?.ContainsKey(integer.Name) ?? false)
                    value = json.Value<Int32>(integer.Name);

                t = this.AddInteger(integer, value.ToString());
            } else if (arg is FileSettingAttribute file) {
                var value = String.Empty;
                if (json?.ContainsKey(file.Name) ?? false)
                    value = json.Value<String>(file.Name);

                t = this.AddFile(file, value);
            }

            // Attributes of any other kind get no row and are left out of the result.
            if (t != null)
                this.m_controls[arg.Name] = t;
        }

        // Needed for the initial state, because text set in CreateTextBox is assigned before the
        // TextChanged handler is attached and so fires nothing.
        this.UpdateOptions();

        // Execute.
        if (this.ShowDialog(owner) == DialogResult.OK) {
            var result = new JObject();

            foreach (var p in this.m_controls) {
                // Values are stored as JSON strings, whatever the setting type.
                result[p.Key] = p.Value.Text;
            }

            return result;
        }

        return null;
    }

    private Label CreateLabel(String text) {
        var label = new Label();

        label.Text = text;
        label.AutoSize = true;
        label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        label.TextAlign = ContentAlignment.MiddleRight;
        label.Margin = new Padding(5, 5, 5, 5);

        return label;
    }

    private TextBox CreateTextBox(String text, String tooltip) {
        var textBox = new TextBox();

        // No left margin, so the box sits flush against its right-aligned label.
        textBox.Margin = new Padding(0, 5, 5, 5);

        if (!String.IsNullOrEmpty(tooltip))
            this.m_tooltip.SetToolTip(textBox, tooltip);

        textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        textBox.Text = text;
        textBox.Width = 350;
        // Every edit re-checks whether Apply may be enabled.
        textBox.TextChanged += new EventHandler(OnTextChanged);

        return textBox;
    }

    private TextBox AddString(BooleanSettingAttribute property, String value) {
        var label = this.CreateLabel(property.Label);

        this.m_layout.Controls.Add(label, 0, this.m_row);

        var textBox = this.CreateTextBox(value, property.Description);

        this.m_layout.Controls.Add(textBox, 1, this.m_row);
        this.m_row++;

        return textBox;
    }

    private TextBox AddSecret(BooleanSettingAttribute property, String value) {
        var label = this.CreateLabel(property.Label);

        this.m_layout.Controls.Add(label, 0, this.m_row);

        var textBox = this.CreateTextBox(value, property.Description);
        // Starts masked; OnReadonlyClickEvent toggles the mask using the Tag set below.
        textBox.PasswordChar = '●';

        this.m_layout.Controls.Add(textBox, 1, this.m_row);

        var button = new Button();

        button.Text = "show";
        button.Size = new Size(56, 21);
        button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        // The Tag links the button to its box for the click handler.
        button.Tag = textBox;

        button.Click += new EventHandler(this.OnReadonlyClickEvent);

        button.Margin = new Padding(0, 5, 5, 5);

        this.m_layout.Controls.Add(button, 2, this.m_row);
        this.m_row++;

        return textBox;
    }

    private TextBox AddInteger(IntegerSettingAttribute property, String value) {
        var label = this.CreateLabel(property.Label);

        this.m_layout.Controls.Add(label, 0, this.m_row);

        var textBox = this.CreateTextBox(value, property.Description);
        // Only the integer box gets the key filter that limits typing to digits.
        textBox.KeyPress += new KeyPressEventHandler(this.OnKeyPressEvent);

        this.m_layout.Controls.Add(textBox, 1, this.m_row);
        this.m_row++;

        return textBox;
    }

    private TextBox AddFile(FileSettingAttribute property, String value) {
        var label = this.CreateLabel(property.Label);

        this.m_layout.Controls.Add(label, 0, this.m_row);

        var textBox = this.CreateTextBox(value, property.Description);
        // The Tag carries the attribute so OnLoadFileEvent can read the prompt and filter.
        textBox.Tag = property;

        // The handler is attached before ReadOnly is set so it fires and restores the normal
        // window background. The path can then only be changed through the load button.
        textBox.ReadOnlyChanged += new EventHandler(this.OnReadOnlyChangedEvent);
        textBox.ReadOnly = true;

        this.m_layout.Controls.Add(textBox, 1, this.m_row);

        var button = new Button();

        button.Tag = textBox;
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        button.Margin = new Padding(0, 5, 5, 5);
        button.Text = "load";

        button.Click += new EventHandler(this.OnLoadFileEvent);

        this.m_layout.Controls.Add(button, 2, this.m_row);
        this.m_row++;

        return textBox;
    }

    private void OnReadOnlyChangedEvent(Object sender, EventArgs e) {
        var box = sender as TextBox;

        if (null == box)
            return;

        box.BackColor = Color.FromKnownColor(KnownColor.Window);
    }

    private void OnTextChanged(Object sender, EventArgs e) {
        this.UpdateOptions();
    }

    private void UpdateOptions() {
        // Apply is enabled when no tracked box is empty; with no tracked boxes at all, Any is
        // false and Apply is enabled.
        this.m_apply.Enabled = !this.m_controls.Any(p => String.IsNullOrEmpty(p.Value.Text));
    }

    private void OnReadonlyClickEvent(Object sender, EventArgs e) {
        var button = sender as Button;
        var textBox = (button?.Tag) as TextBox;

        if (null == textBox)
            return;

        // PasswordChar '\0' shows plain text, so each click flips between masked and visible, and
        // the caption swaps to match.
        textBox.PasswordChar = (textBox.PasswordChar == 0) ? '●' : '\0';
        button.Text = (String.Equals(button.Text, "hide", StringComparison.OrdinalIgnoreCase))
            ? "show"
            : "hide";
    }

    private void OnKeyPressEvent(Object sender, KeyPressEventArgs e) {
        // Control keys such as backspace and digits pass through; any other character is discarded
        // by setting Handled.
        if (true == char.IsControl(e.KeyChar))
            return;
        if (true == char.IsDigit(e.KeyChar))
            return;

        e.Handled = true;
    }

    private void OnLoadFileEvent(Object sender, EventArgs e) {
        var button = sender as Button;

        if (null == button)
            return;

        var textBox = button.Tag as TextBox;

        if (null == textBox)
            return;

        var property = textBox.Tag as FileSettingAttribute;

        if (null == property)
            return;

        this.m_dialog.Title = property.FilePrompt;
        this.m_dialog.Filter = property.FileFilter;
        // The dialog opens at the current path. The box is updated only on OK, which raises
        // TextChanged and so re-runs UpdateOptions.
        this.m_dialog.FileName = textBox.Text;

        if (DialogResult.OK == this.m_dialog.ShowDialog())
            textBox.Text = this.m_dialog.FileName;
    }
}

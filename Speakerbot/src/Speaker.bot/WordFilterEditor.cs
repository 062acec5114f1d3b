/*
 * Edits a list of regex replacement rules and a word list held in settings, and previews the rules
 * on sample text. RefreshLists fills the rule list view and word list box from settings and
 * attaches the control handlers. The add, edit, delete and reorder handlers change the list view
 * and settings.Replacements together, save settings, then call ApplyReplacements so the preview
 * follows. selectedRule, set on selection change, gates the update button, and isReordering keeps
 * the key handler from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public partial class MainForm : Form {

    /// <summary>
    /// Removes the selected entry from both the list box and settings.IgnorePrefixes, then saves;
    /// with no selection, or a blank or non-string item, nothing changes.
    /// </summary>
    private void RemoveSelectedUrl(object sender, EventArgs e) {
        string url = null;
        if (urlListBox.SelectedIndex < 0) { return; }

        url = urlListBox.SelectedItem as string;
        if (!string.IsNullOrWhiteSpace(url)) {
            urlListBox.Items.Remove(url);
            settings.IgnorePrefixes.Remove(url);
            settings.Save();
            urlListBox.SelectedItem = null;
        }
    }

    private void OnUrlFilterChanged(object sender, EventArgs e) {
        // The combo index is cast straight to SpamFilterMode, so the combo's item order must match
        // the enum's values; index 2 stores the member whose value is 2.
        settings.UrlFilter = (SpamFilterMode)((ComboBox)sender).SelectedIndex;
        settings.Save();
    }

    private void RefreshLists() {
        ChatCommandOptions rule = default;
        string word = default;
        List<ListViewItem> items = new List<ListViewItem>();
        IEnumerator<ChatCommandOptions> enumerator = settings.Replacements.GetEnumerator();
        IEnumerator<string> wordEnumerator;

        // All rule items are built first so they can go into the list view with one AddRange
        // below.
        try {
            while (enumerator.MoveNext()) {
                rule = enumerator.Current;
                items.Add(new ReplacementRuleListItem(rule));
            }
        } finally { enumerator?.Dispose(); }

        // Sets the combo from the enum's numeric value, so it relies on the same item-to-value
        // ordering as OnUrlFilterChanged.
        urlFilterComboBox.SelectedIndex = (int)settings.BadWordFilter;

        // Cleared first so calling this again does not duplicate the words.
        wordListBox.Items.Clear();
        wordEnumerator = settings.BadWords.GetEnumerator();
        try {
            while (wordEnumerator.MoveNext()) {
                word = wordEnumerator.Current;
                wordListBox.Items.Add(word);
            }
        } finally { wordEnumerator?.Dispose(); }


        ruleListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(OnRuleSelectionChanged);
        wordListBox.SelectedIndexChanged += new EventHandler(WordSelectionChanged);
        removeButton.Click += new EventHandler(RemoveWordButtonClick);
        addButton4.Click += new EventHandler(AddWordButtonClick);
        _4MqjuR5nokNCULcLUnKIsm1DBIM.TextChanged += new EventHandler(OnNewWordChanged);
        urlFilterComboBox.SelectedIndexChanged += new EventHandler(FilterModeChanged);

        patternTextBox.TextChanged += new EventHandler(OnPatternChanged);
        replaceTextBox.TextChanged += new EventHandler(OnReplaceChanged);
        sourceTextBox.TextChanged += new EventHandler(OnSourceChanged);

        updateRuleButton.Click += new EventHandler(SaveRuleEdits);
        _FAi6KSLTDdafa5q16jxapUfN8tr.Click += new EventHandler(AddRule);
        deleteRuleButton.Click += new EventHandler(DeleteRule);
        // The list view is filled in settings.Replacements order; the reorder and delete handlers
        // rely on item.Index matching the rule's position in that list.
        ruleListView.Items.Clear();
        ruleListView.Items.AddRange(items.ToArray());
        ruleListView.KeyDown += new KeyEventHandler(OnRuleListKeyDown);

        // Reruns the preview so the result box reflects the rules just loaded.
        ApplyReplacements();

    }

    /// <summary>
    /// Loads the one selected rule into the editors (pattern from Replace, replacement from With)
    /// and enables update and delete; with zero or several rules selected it clears selectedRule
    /// and disables both. A selected item that is not a ReplacementRuleListItem throws.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnRuleSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
        ReplacementRuleListItem item = default;
        if (ruleListView.SelectedItems.Count == 1) {
            item = ruleListView.SelectedItems[0] as ReplacementRuleListItem;
            if (item == null) { throw new Exception(Module.p<string>(1665582376)); }

            enabledCheckBox2.Checked = item.Rule.Enabled;
            patternTextBox.Text = item.Rule.Replace;
            replaceTextBox.Text = item.Rule.With;
            selectedRule = item;
            updateRuleButton.Enabled = true;
            deleteRuleButton.Enabled = true;
            errorLabel.Visible = false;
        } else {
            updateRuleButton.Enabled = false;
            deleteRuleButton.Enabled = false;
            errorLabel.Visible = false;
            selectedRule = null;
        }
    }

    /// <summary>
    /// Shift+Down or Shift+Up moves the one selected rule one place. The same remove and insert
    /// positions are used on the list view and settings.Replacements so both stay in the same
    /// order; for index 2 of 5, Shift+Down removes at 2 and inserts at 3 in each.
    /// </summary>
    private void OnRuleListKeyDown(object sender, KeyEventArgs e) {
        ReplacementRuleListItem item;
        int index;
        bool canMoveUp = default, canMoveDown = default;
        Keys key = default;



        // Returns at once while a move is in progress; the flag is cleared at the end of the
        // method.
        if (isReordering) { return; }

        if (ruleListView.SelectedItems.Count != 1) { return; }

        isReordering = true;
        if (e.Shift) {
            item = ruleListView.SelectedItems[0] as ReplacementRuleListItem;
            if (item != null) {
                index = item.Index;
                // The first rule (index 0) cannot move up and the last (index Count - 1) cannot
                // move down, so those keys do nothing there.
                canMoveUp = index > 0;
                canMoveDown = index < ruleListView.Items.Count - 1;
                key = e.KeyCode;

                switch (key) {
                    case Keys.Down: if (canMoveDown) {
                            ruleListView.Items.RemoveAt(index);
                            ruleListView.Items.Insert(index + 1, item);
                            settings.Replacements.RemoveAt(index);
                            settings.Replacements.Insert(index + 1, item.Rule);
                            settings.Save();
                            ApplyReplacements();
                            // Reselects the moved item so the next Shift+arrow press acts on the
                            // same rule.
                            item.Selected = true;
                            e.Handled = true;
                        }
                        break;
                    case Keys.Up: if (canMoveUp) {
                            ruleListView.Items.RemoveAt(index);
                            ruleListView.Items.Insert(index - 1, item);
                            settings.Replacements.RemoveAt(index);
                            settings.Replacements.Insert(index - 1, item.Rule);
                            settings.Save();
                            ApplyReplacements();
                            item.Selected = true;
                            e.Handled = true;
                        }
                        break;
                }
            }
        }
        isReordering = false;
    }

    private void OnPatternChanged(object sender, EventArgs e) {
        UpdateButtonStates();
    }

    private void OnReplaceChanged(object sender, EventArgs e) {
        UpdateButtonStates();
    }

    private void UpdateButtonStates() {
        // Add needs a non-blank pattern; update also needs a rule to be selected.
        _FAi6KSLTDdafa5q16jxapUfN8tr.Enabled = !string.IsNullOrWhiteSpace(patternTextBox.Text);
        updateRuleButton.Enabled = selectedRule != null && _FAi6KSLTDdafa5q16jxapUfN8tr.Enabled;
    }

    /// <summary>
    /// The pattern is compiled once only to check its syntax; on error the message is shown and
    /// nothing is stored. The replacement may be empty, so matches are then deleted.
    /// </summary>
    private void AddRule(object sender, EventArgs e) {
        errorLabel.Visible = false;
        ChatCommandOptions rule = default;

        try {
            new Regex(patternTextBox.Text);
        } catch (ArgumentException ex) {
            errorLabel.Text = ex.Message;
            errorLabel.Visible = true;
            return;
        }
        rule = new ChatCommandOptions(patternTextBox.Text, replaceTextBox.Text, enabledCheckBox2.Checked);
        settings.Replacements.Add(rule);
        ruleListView.Items.Add(new ReplacementRuleListItem(rule));
        // Editors are cleared and selection dropped so the next entry starts as a new rule.
        patternTextBox.Text = string.Empty;
        replaceTextBox.Text = string.Empty;
        ruleListView.SelectedItems.Clear();
        settings.Save();
        ApplyReplacements();
    }

    /// <summary>
    /// Removes the selected rule from the list view by its index and from settings.Replacements by
    /// the rule itself, then saves and refreshes the preview.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void DeleteRule(object sender, EventArgs e) {
        ReplacementRuleListItem item;
        if (ruleListView.SelectedItems.Count != 1) { return; }

        item = ruleListView.SelectedItems[0] as ReplacementRuleListItem;
        if (item == null) {
            throw new Exception(Module.q<string>(1782750875));
        }
        ruleListView.Items.RemoveAt(item.Index);
        settings.Replacements.Remove(item.Rule);
        settings.Save();
        ApplyReplacements();
    }

    /// <summary>
    /// Validates the pattern as AddRule does, then writes the enabled flag, pattern and replacement
    /// onto the selected item's rule before saving; an invalid pattern leaves the rule unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SaveRuleEdits(object sender, EventArgs e) {
        ReplacementRuleListItem item;
        errorLabel.Visible = false;

        if (ruleListView.SelectedItems.Count != 1) { return; }

        item = ruleListView.SelectedItems[0] as ReplacementRuleListItem;
        if (item == null) { throw new Exception(Module.p<string>(1665582376)); }

        try {
            new Regex(patternTextBox.Text);
        } catch (ArgumentException ex) {
            errorLabel.Text = ex.Message;
            errorLabel.Visible = true;
            return;
        }

        item.Rule.Enabled = enabledCheckBox2.Checked;
        item.Rule.Replace = patternTextBox.Text;
        item.Rule.With = replaceTextBox.Text;
        settings.Save();
        ApplyReplacements();
    }

    /// <summary>
    /// Applies each enabled rule in list order, each to the previous rule's output: rules "a"→"b"
    /// then "b"→"c" turn "a" into "c". A blank source gives an empty result.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ApplyReplacements() {
        string text = sourceTextBox.Text;
        if (string.IsNullOrWhiteSpace(text)) {
            resultTextBox.Text = string.Empty;
            return;
        }

        foreach (var rule in settings.Replacements) {
            if (!rule.Enabled) { continue; }

            try {
                text = Regex.Replace(text, rule.Replace, rule.With);
            } catch (ArgumentException ex) {
                Debug.WriteLine(Module.r<string>(1356558746) + rule.Replace + Module.p<string>(-2011561308) + ex.Message);
            }
        }
        resultTextBox.Text = text;
    }

    private void OnSourceChanged(object sender, EventArgs e) {
        ApplyReplacements();
    }

    private void OnNewWordChanged(object sender, EventArgs e) {
        // addButton4 is enabled only while this text box holds text other than whitespace.
        addButton4.Enabled = !string.IsNullOrWhiteSpace(_4MqjuR5nokNCULcLUnKIsm1DBIM.Text);
    }
}

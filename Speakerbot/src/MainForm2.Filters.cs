/*
 * Edits the user's message filter settings from this form: ignore prefixes, the URL filter mode,
 * the bad-word list and an ordered list of regex replacement rules. Each edit changes the matching
 * `settings` collection, mirrors it in a list control and calls `settings.Save()` right away, and
 * rule edits then call `FilterMessageText()` so the shown text reflects the new rules.
 * `LoadFilterSettings` fills the controls and subscribes the handlers; calling it again would
 * subscribe every handler a second time. `selectedItem` is shared state, set by
 * `RuleSelectionChanged` and read by `UpdateButtonStates`.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
    private void AddPrefixClick(object sender, EventArgs e)
    {
        var prefix = prefixTextBox.Text;
        // Blank or whitespace-only input is ignored, so nothing is added to the list box or saved.
        if (string.IsNullOrWhiteSpace(prefix)) return;
        resultListBox.Items.Add(prefix);
        settings.ignorePrefixes.Add(prefix);
        settings.Save();
        prefixTextBox.Text = string.Empty;
        searchButton.Enabled = false;
    }

    /// <summary>
    /// Selecting an ignore-prefix entry removes it from both the list box and the settings at once,
    /// rather than only selecting it.
    /// </summary>
    private void ResultSelectionChanged(object sender, EventArgs e)
    {
        if (resultListBox.SelectedIndex < 0) return;

        var prefix = resultListBox.SelectedItem as string;
        if (string.IsNullOrWhiteSpace(prefix)) return;

        resultListBox.Items.Remove(prefix);
        settings.ignorePrefixes.Remove(prefix);
        settings.Save();
        resultListBox.SelectedItem = null;
    }

    private void ApplyUrlFilter(object sender, EventArgs e)
    {
        // The combo box's selected position is cast straight to the enum, so the order of its
        // entries must match the `ProfanityFilterMode` values.
        settings.UrlFilter = (ProfanityFilterMode) ((ComboBox) sender).SelectedIndex;
        settings.Save();
    }

    private void LoadFilterSettings()
    {
        // The rule items are built before the list view is cleared, so they can all be added at
        // once with `AddRange`.
        var items = new List<ListViewItem>();
        foreach (var rule in settings.replacements)
            items.Add(new FilterRuleItem(rule));

        filterModeComboBox.SelectedIndex = (int) settings.BadWordFilter;
        badWordListBox.Items.Clear();
        foreach (var word in settings.badWords)
            badWordListBox.Items.Add(word);

        ruleListView.ItemSelectionChanged += RuleSelectionChanged;
        ruleListView.Items.Clear();
        ruleListView.Items.AddRange(items.ToArray());
        deleteWordButton.Click += OnAddWordClicked;
        patternTextBox.TextChanged += OnMessageTextChanged;
        badWordListBox.SelectedIndexChanged += BadWordSelectionChanged;
        addWordButton.Click += OnRemoveWordClicked;
        replaceTextBox.TextChanged += ReplaceTextChanged;
        withTextBox.TextChanged += WithTextChanged;
        removeButton.Click += RemoveRuleClick;
        addButton.Click += AddRuleClick;
        updateButton.Click += UpdateRuleClick;
        filterModeComboBox.SelectedIndexChanged += OnFilterSelectionChanged;
        commentTextBox.TextChanged += OnApplyFilterClicked;
        ruleListView.KeyDown += RuleListKeyDown;
        FilterMessageText();
    }

    private void RuleSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        // Zero or several selected rules clear the edit state, so update and remove act only on
        // exactly one rule.
        if (ruleListView.SelectedItems.Count != 1)
        {
            updateButton.Enabled = false;
            removeButton.Enabled = false;
            errorLabel.Visible = false;
            selectedItem = null;
            return;
        }

        var item = ruleListView.SelectedItems[0] as FilterRuleItem;
        if (item == null) throw new Exception("Invalid item type: " + ruleListView.SelectedItems[0]);
        // Setting these text boxes raises `TextChanged`, which runs `UpdateButtonStates` while
        // `selectedItem` still holds the previous rule; the button states are set explicitly
        // below.
        enabledCheckBox.Checked = item.Model.Enabled;
        replaceTextBox.Text = item.Model.Replace;
        withTextBox.Text = item.Model.With;
        selectedItem = item;
        updateButton.Enabled = true;
        removeButton.Enabled = true;
        errorLabel.Visible = false;
    }

    private void RuleListKeyDown(object sender, KeyEventArgs e)
    {
        // `isKeyHandling` stops the handler from running again while a move is in progress.
        if (isKeyHandling) return;
        if (ruleListView.SelectedItems.Count != 1) return;

        isKeyHandling = true;
        if (!e.Control)
        {
            isKeyHandling = false;
            return;
        }

        var item = ruleListView.SelectedItems[0] as FilterRuleItem;
        if (item == null) return;

        // `settings.replacements` and the list view items are kept in the same order, so one index
        // addresses both. For example, with Ctrl+Down at index 2 of 5, both lists remove the rule
        // at 2 and insert it at 3.
        var index = item.Index;
        var canMoveUp = index > 0;
        var canMoveDown = index < ruleListView.Items.Count - 1;
        var key = e.KeyCode;
        if (key == Keys.Down)
        {
            if (canMoveDown)
            {
                settings.replacements.RemoveAt(index);
                settings.replacements.Insert(index + 1,
                    item.Model);
                ruleListView.Items.RemoveAt(index);
                ruleListView.Items.Insert(index + 1, item);
                settings.Save();
                FilterMessageText();
                // Re-selecting the moved item lets repeated Ctrl+arrow presses keep moving the
                // same rule, and `Handled` keeps the list view from also moving its selection.
                item.Selected = true;
                e.Handled = true;
            }
        }
        else if (key == Keys.Up)
        {
            if (canMoveUp)
            {
                settings.replacements.RemoveAt(index);
                settings.replacements.Insert(index - 1,
                    item.Model);
                ruleListView.Items.RemoveAt(index);
                ruleListView.Items.Insert(index - 1, item);
                settings.Save();
                FilterMessageText();
                item.Selected = true;
                e.Handled = true;
            }
        }

        isKeyHandling = false;
    }

    private void ReplaceTextChanged(object sender, EventArgs e)
    {
        UpdateButtonStates();
    }

    private void WithTextChanged(object sender, EventArgs e)
    {
        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        addButton.Enabled = !string.IsNullOrWhiteSpace(replaceTextBox.Text);
        // Update needs both a selected rule and a non-blank pattern, while Add needs only the
        // pattern.
        updateButton.Enabled =
            selectedItem != null && addButton.Enabled;
    }

    private void AddRuleClick(object sender, EventArgs e)
    {
        errorLabel.Visible = false;
        try
        {
            // The pattern is compiled only to check it. An invalid one, such as "a(", throws
            // `ArgumentException`, and its message is shown in `errorLabel` instead of saving the
            // rule.
            new Regex(replaceTextBox.Text);
        }
        catch (ArgumentException ex)
        {
            errorLabel.Text = ex.Message;
            errorLabel.Visible = true;
            return;
        }

        var rule = new FilterRule(replaceTextBox.Text,
            withTextBox.Text, enabledCheckBox.Checked);
        settings.replacements.Add(rule);
        ruleListView.SelectedItems.Clear();
        ruleListView.Items.Add(new FilterRuleItem(rule));
        replaceTextBox.Text = string.Empty;
        withTextBox.Text = string.Empty;
        settings.Save();
        FilterMessageText();
    }

    private void RemoveRuleClick(object sender, EventArgs e)
    {
        if (ruleListView.SelectedItems.Count != 1)
            return;
        var item = ruleListView.SelectedItems[0] as FilterRuleItem;
        if (item == null)
            throw new Exception("Should be able to remove only when one item is selected.");
        ruleListView.Items.Remove(item);
        // The rule's own `Model` object is removed from the settings list, so the two lists stay
        // in step.
        settings.replacements.Remove(item.Model);
        settings.Save();
        FilterMessageText();
    }

    private void UpdateRuleClick(object sender, EventArgs e)
    {
        errorLabel.Visible = false;
        if (ruleListView.SelectedItems.Count != 1)
            return;
        var item = ruleListView.SelectedItems[0] as FilterRuleItem;
        if (item == null)
            throw new Exception("Should be able to remove only when one item is selected.");
        try
        {
            new Regex(replaceTextBox.Text);
        }
        catch (ArgumentException ex)
        {
            errorLabel.Text = ex.Message;
            errorLabel.Visible = true;
            return;
        }

        // The model is the same object held in `settings.replacements`, so editing it in place and
        // saving stores the change without adding the rule again.
        item.Model.Enabled = enabledCheckBox.Checked;
        item.Model.Replace = replaceTextBox.Text;
        item.Model.With = withTextBox.Text;
        settings.Save();
        FilterMessageText();
    }
}

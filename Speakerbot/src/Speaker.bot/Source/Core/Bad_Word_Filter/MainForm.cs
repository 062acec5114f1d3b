/*
 * Edits the filter settings through the form: a list of ignore prefixes, two combo-box options,
 * the bad-word list and an ordered list of regex replacement rules shown in EntryView. Handlers
 * that change data update both the on-screen list and the matching list in settings, then call
 * SaveSettings, and rule changes also call ApplyReplacements. LoadView fills the views and
 * subscribes the rule-editor handlers, so those handlers do nothing until it has run. The
 * dataSource field holds the currently selected rule item, and UpdateButtonStates reads it to
 * decide whether Update is enabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void AddWordClicked(object sender, EventArgs e)
    {
        string word = NewPatternBox.Text;
        // Empty input is ignored, but a word already in the list is not checked for, so the same
        // word can be added twice to both lists.
        if (string.IsNullOrEmpty(word))
        {
            return;
        }
        // The list box and settings.ignorePrefixes are appended in the same call so they stay in
        // the same order before the settings are saved.
        WordList.Items.Add(word);
        settings.ignorePrefixes.Add(word);
        settings.SaveSettings();
        NewPatternBox.Text = string.Empty;
        ResetButton.Enabled = false;
    }

    private void RemoveWordClicked(object sender, EventArgs e)
    {
        if (WordList.SelectedIndex < 0)
        {
            return;
        }
        string word = WordList.SelectedItem as string;
        if (string.IsNullOrEmpty(word))
        {
            return;
        }
        // Removal is by value, so if the word appears more than once, only the first match is
        // removed from each list.
        WordList.Items.Remove(word);
        settings.ignorePrefixes.Remove(word);
        settings.SaveSettings();
        WordList.SelectedItem = null;
    }

    private void OnUrlFilterChanged(object sender, EventArgs e)
    {
        // The combo index is cast straight to ProfanityFilterMode, so the combo's item order must
        // match the enum's numeric values.
        settings.UrlFilter = (ProfanityFilterMode)((ComboBox)sender).SelectedIndex;
        settings.SaveSettings();
    }

    private void OnMaxTypeChanged(object sender, EventArgs e)
    {
        // MaxType stores the raw combo index with no mapping.
        settings.MaxType = ((ComboBox)sender).SelectedIndex;
        settings.SaveSettings();
    }

    private void LoadView()
    {
        List<ListViewItem> items = new List<ListViewItem>();
        foreach (ReplacementRule rule in settings.replacements)
        {
            items.Add(new CommandListItem(rule));
        }
        // This index is set before SelectedIndexChanged is subscribed below, so loading the saved
        // mode does not run HandleFilterModeChanged.
        ModeCombo.SelectedIndex = (int)settings.BadWordFilter;
        PatternList.Items.Clear();
        foreach (string word in settings.badWords)
        {
            PatternList.Items.Add(word);
        }
        EntryView.ItemSelectionChanged += OnEntrySelected;
        EntryView.KeyDown += OnEntryKeyDown;
        PatternBox.TextChanged += OnPatternTextChanged;
        ReplacementBox.TextChanged += OnReplacementTextChanged;
        NotesBox.TextChanged += HandleApplyClick;
        DeleteButton.Click += DeleteEntryClicked;
        AddButton.Click += AddEntryClicked;
        UpdateButton.Click += UpdateEntryClicked;
        ModeCombo.SelectedIndexChanged += HandleFilterModeChanged;
        ClearButton.Click += HandleRemoveEntryClick;
        _jNeQYu3BlG4JUH6gQyUderw6Vy.Click += HandleAddEntryClick;
        SearchBox.TextChanged += HandleEntryTextChanged;
        PatternList.SelectedIndexChanged += HandleEntrySelectionChanged;
        EntryView.Items.Clear();
        EntryView.Items.AddRange(items.ToArray());
        ApplyReplacements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEntrySelected(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        // With exactly one item selected, its rule fills the editor and becomes dataSource. Any
        // other count, including zero or a multi-select, clears dataSource and disables Update and
        // Delete. A selected item that is not a CommandListItem throws.
        if (EntryView.SelectedItems.Count == 1)
        {
            CommandListItem item = EntryView.SelectedItems[0] as CommandListItem;
            if (item == null)
            {
                throw new ArgumentException();
            }
            EnabledCheck.Checked = item.CommandModel.Enabled;
            PatternBox.Text = item.CommandModel.Replace;
            ReplacementBox.Text = item.CommandModel.With;
            dataSource = item;
            UpdateButton.Enabled = true;
            DeleteButton.Enabled = true;
            StatusLabel.Visible = false;
            return;
        }
        UpdateButton.Enabled = false;
        DeleteButton.Enabled = false;
        StatusLabel.Visible = false;
        dataSource = null;
    }

    private void OnEntryKeyDown(object sender, KeyEventArgs e)
    {
        // isLoaded is set to true while a Ctrl+arrow move runs and reset to false at the end, so a
        // KeyDown arriving while it is true returns at once.
        if (isLoaded)
        {
            return;
        }
        if (EntryView.SelectedItems.Count != 1)
        {
            return;
        }
        isLoaded = true;
        if (!e.Control)
        {
            isLoaded = false;
            return;
        }
        CommandListItem item = EntryView.SelectedItems[0] as CommandListItem;
        if (item == null)
        {
            return;
        }
        // Example: with three rules and the selected one at index 0, canMoveUp is false and
        // canMoveDown is true. Ctrl+Down removes index 0 and inserts at 1 in both EntryView and
        // settings.replacements. This keeps view and settings indices aligned, which relies on
        // both lists already being in the same order.
        int index = item.Index;
        bool canMoveUp = index > 0;
        bool canMoveDown = index < EntryView.Items.Count - 1;
        Keys key = e.KeyCode;
        if (key == Keys.Up)
        {
            if (canMoveUp)
            {
                EntryView.Items.RemoveAt(index);
                EntryView.Items.Insert(index - 1, item);
                settings.replacements.RemoveAt(index);
                settings.replacements.Insert(index - 1, item.CommandModel);
                settings.SaveSettings();
                // The new order is saved and the replacements are reapplied, then focus is
                // returned to the moved item.
                ApplyReplacements();
                item.Focused = true;
                e.Handled = true;
            }
        }
        else if (key == Keys.Down)
        {
            if (canMoveDown)
            {
                EntryView.Items.RemoveAt(index);
                EntryView.Items.Insert(index + 1, item);
                settings.replacements.RemoveAt(index);
                settings.replacements.Insert(index + 1, item.CommandModel);
                settings.SaveSettings();
                ApplyReplacements();
                item.Focused = true;
                e.Handled = true;
            }
        }
        isLoaded = false;
    }

    private void OnPatternTextChanged(object sender, EventArgs e)
    {
        UpdateButtonStates();
    }

    private void OnReplacementTextChanged(object sender, EventArgs e)
    {
        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        AddButton.Enabled = !string.IsNullOrEmpty(PatternBox.Text);
        // Update requires both a selected rule and a non-empty pattern. The replacement text may
        // be empty.
        UpdateButton.Enabled = dataSource != null && AddButton.Enabled;
    }

    private void AddEntryClicked(object sender, EventArgs e)
    {
        StatusLabel.Visible = false;
        try
        {
            // The Regex is built only to validate the pattern. On an ArgumentException its message
            // is shown in StatusLabel and no rule is added.
            new Regex(PatternBox.Text);
        }
        catch (ArgumentException ex)
        {
            StatusLabel.Text = ex.Message;
            StatusLabel.Visible = true;
            return;
        }
        ReplacementRule rule = new ReplacementRule(PatternBox.Text, ReplacementBox.Text, EnabledCheck.Checked);
        settings.replacements.Add(rule);
        EntryView.Items.Add(new CommandListItem(rule));
        PatternBox.Text = string.Empty;
        ReplacementBox.Text = string.Empty;
        EntryView.SelectedItems.Clear();
        settings.SaveSettings();
        ApplyReplacements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteEntryClicked(object sender, EventArgs e)
    {
        if (EntryView.SelectedItems.Count != 1)
        {
            return;
        }
        CommandListItem item = EntryView.SelectedItems[0] as CommandListItem;
        if (item == null)
        {
            throw new ArgumentException();
        }
        // The view item is removed by its index, and the rule is removed from
        // settings.replacements by reference through CommandModel.
        EntryView.Items.RemoveAt(item.Index);
        settings.replacements.Remove(item.CommandModel);
        settings.SaveSettings();
        ApplyReplacements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEntryClicked(object sender, EventArgs e)
    {
        StatusLabel.Visible = false;
        if (EntryView.SelectedItems.Count != 1)
        {
            return;
        }
        CommandListItem item = EntryView.SelectedItems[0] as CommandListItem;
        if (item == null)
        {
            throw new ArgumentException();
        }
        try
        {
            // The pattern is validated before the rule object is touched, so a bad pattern leaves
            // the stored rule unchanged.
            new Regex(PatternBox.Text);
        }
        catch (ArgumentException ex)
        {
            StatusLabel.Text = ex.Message;
            StatusLabel.Visible = true;
            return;
        }
        // The rule is changed through item.CommandModel instead of replacing a list entry, so
        // settings.replacements is saved without any add or remove.
        item.CommandModel.Enabled = EnabledCheck.Checked;
        item.CommandModel.Replace = PatternBox.Text;
        item.CommandModel.With = ReplacementBox.Text;
        settings.SaveSettings();
        ApplyReplacements();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private void RemovePrefix(object b, EventArgs x)
    {
        if (prefixListBox.SelectedIndex < 0)
        {
            return;
        }
        var listBox = prefixListBox;
        var obj = listBox.SelectedItem;
        var s = obj as string;
        if (string.IsNullOrEmpty(s))
        {
            return;
        }
        listBox.Items.Remove(s);
        settings.IgnorePrefixes.Remove(s);
        settings.Save();
        prefixListBox.SelectedItem = null;
    }

    private void OnLinkFilterModeChanged(object b, EventArgs x)
    {
        var comboBox = (ComboBox)b;
        settings.UrlFilter = (ProfanityFilterMode)comboBox.SelectedIndex;
        settings.Save();
    }

    private void InitializeForm()
    {
        var items = new List<ListViewItem>();
        var replacementEnumerator = settings.replacements.GetEnumerator();
        try
        {
            while (replacementEnumerator.MoveNext())
            {
                var replacement = replacementEnumerator.Current;
                items.Add(new CommandListItem(replacement));
            }
        }
        finally
        {
            if (replacementEnumerator != null)
            {
                replacementEnumerator.Dispose();
            }
        }
        filterModeBox.SelectedIndex = (int)settings.BadWordFilter;
        wordListBox.Items.Clear();
        var wordEnumerator = settings.badWords.GetEnumerator();
        try
        {
            while (wordEnumerator.MoveNext())
            {
                var word = wordEnumerator.Current;
                wordListBox.Items.Add(word);
            }
        }
        finally
        {
            if (wordEnumerator != null)
            {
                wordEnumerator.Dispose();
            }
        }
        entryListView.ItemSelectionChanged += OnEntrySelectionChanged;
        wordListBox.SelectedIndexChanged += WordListSelectionChanged;
        addButton.Click += AddEntry;
        saveButton.Click += SaveEntry;
        inputTextBox.TextChanged += OnInputTextChanged;
        filterModeBox.SelectedIndexChanged += FilterModeChanged;
        replaceTextBox.TextChanged += OnReplaceChanged;
        deleteButton3.Click += RemoveEntry;
        replacementTextBox.TextChanged += OnWithChanged;
        filterTextBox.TextChanged += OnFilterTextChanged;
        entryListView.KeyDown += OnEntryKeyDown;
        removeBadWordButton.Click += RemoveWordButtonClick;
        addBadWordButton.Click += addWordButton_Click;
        entryListView.Items.Clear();
        entryListView.Items.AddRange(items.ToArray());
        UpdatePreview();
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEntrySelectionChanged(object b, ListViewItemSelectionChangedEventArgs x)
    {
        if (entryListView.SelectedItems.Count != 1)
        {
            saveButton.Enabled = false;
            deleteButton3.Enabled = false;
            replacementErrorLabel.Visible = false;
            selectedEntry = null;
            return;
        }
        var obj = entryListView.SelectedItems[0];
        if (!(obj is CommandListItem item))
        {
            throw new ArgumentException(Module.q<string>(-1136501486));
        }
        enabledCheckBox.Checked = item.CommandModel.Enabled;
        replaceTextBox.Text = item.CommandModel.Replace;
        replacementTextBox.Text = item.CommandModel.With;
        selectedEntry = item;
        saveButton.Enabled = true;
        deleteButton3.Enabled = true;
        replacementErrorLabel.Visible = false;
    }

    private void OnEntryKeyDown(object b, KeyEventArgs x)
    {
        if (isKeyHeld)
        {
            return;
        }
        if (entryListView.SelectedItems.Count != 1)
        {
            return;
        }
        isKeyHeld = true;
        if (x.Control)
        {
            var item = entryListView.SelectedItems[0] as CommandListItem;
            if (item == null)
            {
                return;
            }
            var index = item.Index;
            var canMoveUp = index > 0;
            var canMoveDown = index < entryListView.Items.Count - 1;
            var keyCode = x.KeyCode;
            if ((keyCode == Keys.Up && canMoveUp) || (keyCode == Keys.Down && canMoveDown))
            {
                var newIndex = keyCode == Keys.Up ? (index - 1) : (index + 1);
                entryListView.Items.RemoveAt(index);
                entryListView.Items.Insert(newIndex, item);
                settings.replacements.RemoveAt(index);
                settings.replacements.Insert(newIndex, item.CommandModel);
                settings.Save();
                UpdatePreview();
                item.Focused = true;
                x.Handled = true;
            }
        }
        isKeyHeld = false;
    }

    private void OnReplaceChanged(object b, EventArgs x)
    {
        UpdateButtonStates();
    }

    private void OnWithChanged(object b, EventArgs x)
    {
        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        addButton.Enabled = !string.IsNullOrEmpty(replaceTextBox.Text);
        saveButton.Enabled = (selectedEntry != null && addButton.Enabled);
    }

    private void AddEntry(object b, EventArgs x)
    {
        replacementErrorLabel.Visible = false;
        Replacement replacement;
        try
        {
            new Regex(replaceTextBox.Text);
        }
        catch (ArgumentException ex)
        {
            replacementErrorLabel.Text = ex.Message;
            replacementErrorLabel.Visible = true;
            return;
        }
        replacement = new Replacement(replaceTextBox.Text, replacementTextBox.Text, enabledCheckBox.Checked);
        settings.replacements.Add(replacement);
        entryListView.Items.Add(new CommandListItem(replacement));
        replaceTextBox.Text = string.Empty;
        replacementTextBox.Text = string.Empty;
        entryListView.SelectedItems.Clear();
        settings.Save();
        UpdatePreview();
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveEntry(object b, EventArgs x)
    {
        if (entryListView.SelectedItems.Count != 1)
        {
            return;
        }
        var obj = entryListView.SelectedItems[0];
        if (!(obj is CommandListItem item))
        {
            throw new ArgumentException(Module.s<string>(-619609762));
        }
        entryListView.Items.RemoveAt(item.Index);
        settings.replacements.Remove(item.CommandModel);
        settings.Save();
        UpdatePreview();
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveEntry(object b, EventArgs x)
    {
        replacementErrorLabel.Visible = false;
        if (entryListView.SelectedItems.Count != 1)
        {
            return;
        }
        var obj = entryListView.SelectedItems[0];
        if (!(obj is CommandListItem item))
        {
            throw new ArgumentException(Module.s<string>(-619609762));
        }
        try
        {
            new Regex(replaceTextBox.Text);
        }
        catch (ArgumentException ex)
        {
            replacementErrorLabel.Text = ex.Message;
            replacementErrorLabel.Visible = true;
            return;
        }

        item.CommandModel.Enabled = enabledCheckBox.Checked;
        item.CommandModel.Replace = replaceTextBox.Text;
        item.CommandModel.With = replacementTextBox.Text;
        settings.Save();
        UpdatePreview();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePreview()
    {
        var text = inputTextBox.Text;
        if (string.IsNullOrEmpty(text))
        {
            previewTextBox.Text = string.Empty;
            return;
        }
        var enumerator = settings.replacements.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                var replacement = enumerator.Current;
                if (!replacement.Enabled)
                {
                    continue;
                }
                try
                {
                    text = Regex.Replace(text, replacement.Replace, replacement.With);
                }
                catch (ArgumentException ex)
                {
                    Serilog.Log.Error(string.Concat(Module.t<string>(149544793), replacement.Replace, Module.r<string>(1074844213), ex.Message));
                }
            }
        }
        finally
        {
            if (enumerator != null)
            {
                enumerator.Dispose();
            }
        }
        previewTextBox.Text = text;
    }

    private void OnInputTextChanged(object b, EventArgs x)
    {
        UpdatePreview();
    }

    private void OnFilterTextChanged(object b, EventArgs x)
    {
        addBadWordButton.Enabled = !string.IsNullOrEmpty(filterTextBox.Text);
    }
}

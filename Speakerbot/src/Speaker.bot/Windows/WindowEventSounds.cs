/*
 * Backs an editor for weighted event strings. Selecting a tree node fills the list with the
 * entries from settings.events whose Type matches that node's EventValue. The weight, text and
 * enabled flag are edited through templateTextBox, limitTextBox and enabledCheckBox. Adding,
 * removing and applying edits each change both the list and settings.events and then save the
 * settings, which keeps the list and the stored events in step. ValidateInputs and PopulateFields
 * decide which buttons are enabled, and choosing a new node resets the fields and disables them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Speaker.bot.Enums;

public partial class MainForm : Form
{
    void HandleTreeSelection(object sender, TreeViewEventArgs e)
    {
        EventNode StringItem = e.Node as EventNode;
        if (StringItem == null)
            return;

        // Each item is unsubscribed from its model before the list is cleared, so discarded items
        // stop following model changes.
        foreach (WeightListItem item in eventList.Items)
            item.UnsubscribeModel();

        eventList.Items.Clear();

        List<ListViewItem> items = new List<ListViewItem>();
        // A node type with no matching strings leaves the list empty.
        var eventStrings = settings.events.EventStrings.Where(f => f.Type == StringItem.EventValue);

        foreach (var s in eventStrings)
            items.Add(new WeightListItem(s));

        eventList.Items.AddRange(items.ToArray());

        limitTextBox.Clear();

        templateTextBox.Text = "1";
        enabledCheckBox.Checked = false;

        addButton.Enabled = false;
        applyButton.Enabled = false;
        _ImwtXvSP6WAE1F1Wssy3c4XjWvD.Enabled = false;
    }

    void ValidateInputs(object sender, EventArgs e)
    {
        float x;
        // For example, a weight of "1.5" with non-empty text enables Add, while "abc" disables it;
        // Apply additionally needs exactly one selected item.
        addButton.Enabled = !string.IsNullOrEmpty(limitTextBox.Text) && (!string.IsNullOrEmpty(templateTextBox.Text) && float.TryParse(templateTextBox.Text, out x));
        applyButton.Enabled = eventList.SelectedItems.Count == 1 && addButton.Enabled;
    }

    void CommitEntry(object sender, EventArgs e)
    {
        EventNode node = eventTree.SelectedNode as EventNode;
        if (node == null)
            return;

        float weight;
        // The TryParse result is ignored, so unparsable text stores a weight of 0.
        float.TryParse(templateTextBox.Text, out weight);

        WeightedEvent entry = new WeightedEvent(node.EventValue, weight, limitTextBox.Text, enabledCheckBox.Checked);
        settings.events.AddEvent(entry);
        eventList.Items.Add(new WeightListItem(entry));
        settings.SaveSettings();

        eventList.SelectedItems.Clear();
        templateTextBox.Text = Module.r<string>(-1157449593);
        limitTextBox.Text = string.Empty;
    }

    void RemoveSelected(object sender, EventArgs e)
    {
        if (eventList.SelectedItems.Count != 1)
            return;

        WeightListItem selected = eventList.SelectedItems[0] as WeightListItem;
        if (selected == null)
            throw new ArgumentException(Module.r<string>(-931966039));

        // Index is read before the item is removed from the list, and the model is then removed
        // from settings.
        eventList.Items.RemoveAt(selected.Index);
        settings.events.RemoveEvent(selected.Model);
        settings.SaveSettings();
    }

    void HandleDeleteKey(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            if (eventList.SelectedItems.Count != 1)
                return;

            WeightListItem selected = eventList.SelectedItems[0] as WeightListItem;
            if (selected == null)
                throw new ArgumentException(Module.q<string>(1687639807));

            // The index is kept so the selection can move to a neighbouring item after the
            // removal.
            int selectedIndex = selected.Index;

            eventList.Items.RemoveAt(selectedIndex);
            settings.events.RemoveEvent(selected.Model);
            settings.SaveSettings();

            // Deleting index 2 of three items leaves two, so the selection steps back to index 1;
            // deleting index 0 selects the item that shifted into index 0.
            if (selectedIndex >= eventList.Items.Count)
                selectedIndex--;

            if (eventList.Items.Count > 0)
                eventList.Items[selectedIndex].Selected = true;
        }
    }

    void ApplyEdits(object sender, EventArgs e)
    {
        if (eventList.SelectedItems.Count != 1)
            throw new ArgumentException(Module.s<string>(-1364917704));

        WeightListItem selected = eventList.SelectedItems[0] as WeightListItem;
        if (selected == null)
            throw new ArgumentException(Module.s<string>(-1364917704));

        // The model is changed in place, and NotifyEventChanged runs only after all three fields
        // are set.
        selected.Model.String = limitTextBox.Text;
        float weight;
        float.TryParse(templateTextBox.Text, out weight);
        selected.Model.Weight = weight;
        selected.Model.Enabled = enabledCheckBox.Checked;
        settings.events.NotifyEventChanged(selected.Model.Type);
        settings.SaveSettings();
    }

    void PopulateFields(object sender, EventArgs e)
    {
        // With zero or several items selected, editing is disabled but the fields keep their
        // current text.
        if (eventList.SelectedItems.Count != 1)
        {
            applyButton.Enabled = false;
            _ImwtXvSP6WAE1F1Wssy3c4XjWvD.Enabled = false;

            return;
        }

        WeightListItem selected = eventList.SelectedItems[0] as WeightListItem;
        if (selected == null)
            throw new ArgumentException(Module.q<string>(1687639807));

        templateTextBox.Text = selected.Model.Weight.ToString(Module.s<string>(199933046));
        enabledCheckBox.Checked = selected.Model.Enabled;
        limitTextBox.Text = selected.Model.String;
        applyButton.Enabled = true;
        _ImwtXvSP6WAE1F1Wssy3c4XjWvD.Enabled = true;
    }
}

/*
 * Drives the event-strings editor. Selecting an event node in the tree fills the list view with
 * one ScoredListItem per WeightedEvent of that node's type. The input handlers turn the add and
 * save buttons on or off, and selecting a row copies its entry into the inputs. The add, edit and
 * delete handlers change both the list view and settings.events, then call settings.Save().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnEventNodeSelected(object sender, TreeViewEventArgs e)
    {
        if (e.Node is not EventTreeNode node)
        {
            return;
        }

        // Each row that is about to be discarded calls Unsubscribe before Clear removes it.
        foreach (ScoredListItem item in eventStringsListView.Items)
        {
            item.Unsubscribe();
        }

        eventStringsListView.Items.Clear();

        // Matching entries are collected into derp so they can be added with one AddRange call.
        var derp = new List<ListViewItem>();

        foreach (var t1 in settings.events.EventStrings.Where(t => t.Type == node.Event))
        {
            derp.Add(new ScoredListItem(t1));
        }

        eventStringsListView.Items.AddRange([.. derp]);
        // No row is selected after the refill, so the inputs are reset and all three buttons are
        // disabled.
        weightTextBox.Text = Module.p<string>(828497);
        eventMessageEnabledCheck.Checked = false;
        eventMessageTextBox.Text = string.Empty;
        addButton3.Enabled = false;
        saveButton3.Enabled = false;
        deleteButton.Enabled = false;
    }

    private void OnInputChanged(object sender, EventArgs e)
    {
        // Add needs a non-empty message and a weight that parses as a float: "1.5" enables it, but
        // "abc" or an empty box does not. Save also needs exactly one selected row.
        addButton3.Enabled = eventMessageTextBox.Text != string.Empty && weightTextBox.Text != string.Empty && float.TryParse(weightTextBox.Text, out _);
        saveButton3.Enabled = eventStringsListView.SelectedItems.Count == 1 && addButton3.Enabled;
    }

    private void OnAddEventMessageClick(object sender, EventArgs e)
    {
        // The new entry takes its type from the tree's current node, and nothing is added when
        // that node is not an EventTreeNode.
        if (eventTree.SelectedNode is not EventTreeNode node)
        {
            return;
        }

        var eventType = node.Event;
        // If parsing fails, the out value is 0.
        float.TryParse(weightTextBox.Text, out var _patternWeightToken);
        var eventString = new WeightedEvent(eventType, _patternWeightToken, eventMessageTextBox.Text, eventMessageEnabledCheck.Checked);
        settings.events.AddEvent(eventString);
        eventStringsListView.Items.Add(new ScoredListItem(eventString));
        weightTextBox.Text = Module.p<string>(828497);
        eventMessageTextBox.Text = string.Empty;
        // Clearing the selection makes OnEventListSelectionChanged disable the save and delete
        // buttons.
        eventStringsListView.SelectedIndices.Clear();
        settings.Save();
    }

    private void OnDeleteClicked(object? sender, EventArgs e)
    {
        if (eventStringsListView.SelectedItems.Count != 1)
        {
            return;
        }

        var selected = eventStringsListView.SelectedItems[0] as ScoredListItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.q<string>(1606690791));
        }

        // The row is found by its list Index, and the same WeightedEvent object is then removed
        // from settings.
        eventStringsListView.Items.RemoveAt(selected.Index);
        settings.events.RemoveEvent(selected.ItemValue);
        settings.Save();
    }

    private void OnEventListKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyData != Keys.Delete)
        {
            return;
        }

        if (eventStringsListView.SelectedItems.Count != 1)
        {
            return;
        }

        ScoredListItem? selected = eventStringsListView.SelectedItems[0] as ScoredListItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.p<string>(1972824827));
        }

        // The index is taken before removal so the selection can move. Deleting index 1 of 3
        // selects the row that moved up to index 1. Deleting index 2 of 3 leaves 2 rows, so the
        // index drops to 1. Deleting the only row gives -1, and nothing is selected.
        var index = selected.Index;
        eventStringsListView.Items.RemoveAt(index);
        settings.events.RemoveEvent(selected.ItemValue);
        settings.Save();

        if (index >= eventStringsListView.Items.Count)
        {
            index--;
        }

        if (index >= 0)
        {
            eventStringsListView.Items[index].Selected = true;
        }
    }

    private void ApplyInputToEvent(object sender, EventArgs e)
    {
        if (eventStringsListView.SelectedItems.Count != 1)
        {
            return;
        }

        var selected = eventStringsListView.SelectedItems[0] as ScoredListItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.r<string>(-2034756309));
        }

        float.TryParse(weightTextBox.Text, out var _patternWeightToken);
        // The selected row holds this WeightedEvent, so it is edited in place. TypeChanged is then
        // told its type before saving.
        selected.ItemValue.Weight = _patternWeightToken;
        selected.ItemValue.Enabled = eventMessageEnabledCheck.Checked;
        selected.ItemValue.String = eventMessageTextBox.Text;
        settings.events.TypeChanged(selected.ItemValue.Type);
        settings.Save();
    }

    private void OnEventListSelectionChanged(object sender, EventArgs e)
    {
        // With zero rows or several rows selected, save and delete are disabled but the inputs
        // keep their text.
        if (eventStringsListView.SelectedItems.Count != 1)
        {
            saveButton3.Enabled = false;
            deleteButton.Enabled = false;
            return;
        }

        var selected = eventStringsListView.SelectedItems[0] as ScoredListItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.s<string>(2034870581));
        }

        weightTextBox.Text = selected.ItemValue.Weight.ToString(Module.r<string>(-1957379583));
        eventMessageEnabledCheck.Checked = selected.ItemValue.Enabled;
        eventMessageTextBox.Text = selected.ItemValue.String;
        saveButton3.Enabled = true;
        deleteButton.Enabled = true;
    }
}

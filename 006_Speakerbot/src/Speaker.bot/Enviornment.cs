using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnEventTreeAfterSelect(object sender, TreeViewEventArgs e)
    {
        if (e.Node is not EventTreeNode node)
        {
            return;
        }

        foreach (ToneListViewItem item in _mNSPNMtU3CERDsXtyoTInPlpNmi.Items)
        {
            item.UnsubscribeTone();
        }

        _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.Clear();

        var derp = new List<ListViewItem>();

        foreach (var t1 in settings.events.EventStrings.Where(t => t.Type == node.Event))
        {
            derp.Add(new ToneListViewItem(t1));
        }

        _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.AddRange([.. derp]);
        weightTextBox.Text = Module.p<string>(828497);
        clearCheck.Checked = false;
        nameTextBox5.Text = string.Empty;
        addButton3.Enabled = false;
        saveButton3.Enabled = false;
        deleteButton.Enabled = false;
    }

    private void OnInputChanged(object sender, EventArgs e)
    {
        addButton3.Enabled = nameTextBox5.Text != string.Empty && (weightTextBox.Text != string.Empty || !float.TryParse(weightTextBox.Text, out _));
        saveButton3.Enabled = _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems.Count == 1 && addButton3.Enabled;
    }

    private void OnSaveClicked(object sender, EventArgs e)
    {
        if (eventTree.SelectedNode is not EventTreeNode node)
        {
            return;
        }

        var eventType = node.Event;
        float.TryParse(weightTextBox.Text, out var _patternWeightToken);
        var eventString = new WeightedPhrase(eventType, _patternWeightToken, nameTextBox5.Text, clearCheck.Checked);
        settings.events.AddEventString(eventString);
        _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.Add(new ToneListViewItem(eventString));
        weightTextBox.Text = Module.p<string>(828497);
        nameTextBox5.Text = string.Empty;
        _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedIndices.Clear();
        settings.Save();
    }

    private void OnDeleteClicked(object? sender, EventArgs e)
    {
        if (_mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems.Count != 1)
        {
            return;
        }

        var selected = _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems[0] as ToneListViewItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.q<string>(1606690791));
        }

        _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.RemoveAt(selected.Index);
        settings.events.RemoveEventString(selected.Tone);
        settings.Save();
    }

    private void OnEventListKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyData != Keys.Delete)
        {
            return;
        }

        if (_mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems.Count != 1)
        {
            return;
        }

        ToneListViewItem? selected = _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems[0] as ToneListViewItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.p<string>(1972824827));
        }

        var index = selected.Index;
        _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.RemoveAt(index);
        settings.events.RemoveEventString(selected.Tone);
        settings.Save();

        if (index >= _mNSPNMtU3CERDsXtyoTInPlpNmi.Items.Count)
        {
            index--;
        }

        if (index >= 0)
        {
            _mNSPNMtU3CERDsXtyoTInPlpNmi.Items[index].Selected = true;
        }
    }

    private void ApplyInputToEvent(object sender, EventArgs e)
    {
        if (_mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems.Count != 1)
        {
            return;
        }

        var selected = _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems[0] as ToneListViewItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.r<string>(-2034756309));
        }

        float.TryParse(weightTextBox.Text, out var _patternWeightToken);
        selected.Tone.Weight = _patternWeightToken;
        selected.Tone.Enabled = clearCheck.Checked;
        selected.Tone.String = nameTextBox5.Text;
        settings.events.RefreshEventType(selected.Tone.Type);
        settings.Save();
    }

    private void OnEventListSelectionChanged(object sender, EventArgs e)
    {
        if (_mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems.Count != 1)
        {
            saveButton3.Enabled = false;
            deleteButton.Enabled = false;
            return;
        }

        var selected = _mNSPNMtU3CERDsXtyoTInPlpNmi.SelectedItems[0] as ToneListViewItem;
        if (selected == null)
        {
            throw new ArgumentException(Module.s<string>(2034870581));
        }

        weightTextBox.Text = selected.Tone.Weight.ToString(Module.r<string>(-1957379583));
        clearCheck.Checked = selected.Tone.Enabled;
        nameTextBox5.Text = selected.Tone.String;
        saveButton3.Enabled = true;
        deleteButton.Enabled = true;
    }
}

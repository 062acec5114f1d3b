/*
 * Manages event alerts in a Windows Forms editor. Selecting an event node in the category tree
 * fills the list with the alerts of that node's event type. The add, save and delete handlers then
 * change both the list and settings.events, and each one persists the result with settings.Save().
 * The name and weight text boxes and the enabled check box form one shared edit area: it is loaded
 * from the single selected list item and read back when adding or saving. The Add button is
 * enabled only while the name is non-empty and the weight parses as a float, and Save additionally
 * needs exactly one selected item.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Speaker.bot.Enums;

public partial class MainForm2 : Form
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void categoryTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        EventNode node = e.Node as EventNode;

        if (node == null)
        {
            return;
        }

        EventString eventType = node.EventType;

        // Each old item's UnsubscribeScore is called before Clear, while the items are still
        // reachable through Items.
        foreach (ScoreListItem item in this.commandList.Items)
        {
            item.UnsubscribeScore();
        }

        this.commandList.Items.Clear();

        // Matching alerts are collected first and inserted with one AddRange call rather than one
        // Add per alert.
        List<ListViewItem> items = new List<ListViewItem>();

        foreach (EventAlert alert in this.settings.events.EventStrings.Where(a => a.Type == eventType))
        {
            items.Add(new ScoreListItem(alert));
        }

        this.commandList.Items.AddRange(items.ToArray());

        // After the list is rebuilt no alert is selected, so the edit area is reset and every
        // action button is disabled.
        this.weightTextBox.Text = Module.p<string>(-922903074);
        this.nameTextBox.Text = string.Empty;
        this.enabledCheckBox2.Checked = false;
        this.addButton3.Enabled = false;
        this.saveButton.Enabled = false;
        this.revertButton.Enabled = false;
    }

    private void inputs_TextChanged(object sender, EventArgs e)
    {
        float weight;

        // TryParse runs only when both boxes are non-empty; for example, name "Hi" with weight
        // "1.5" enables Add, while weight "abc" disables it.
        this.addButton3.Enabled = !string.IsNullOrEmpty(this.nameTextBox.Text) && (!string.IsNullOrEmpty(this.weightTextBox.Text) && float.TryParse(this.weightTextBox.Text, out weight));

        this.saveButton.Enabled = this.commandList.SelectedItems.Count == 1 && this.addButton3.Enabled;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void addButton3_Click(object sender, EventArgs e)
    {
        EventNode node = this.categoryTree.SelectedNode as EventNode;

        if (node == null)
        {
            return;
        }

        float weight;
        // The parse result is not checked here; inputs_TextChanged enables Add only after the
        // weight text parses.
        float.TryParse(this.weightTextBox.Text, out weight);

        EventAlert alert = new EventAlert(node.EventType, weight, this.nameTextBox.Text, this.enabledCheckBox2.Checked);

        // The new alert goes into settings.events and into the list as a ScoreListItem, so each
        // list entry stays paired with its stored alert.
        this.settings.events.Add(alert);

        this.commandList.Items.Add(new ScoreListItem(alert));

        this.weightTextBox.Text = Module.r<string>(41291410);
        this.nameTextBox.Text = string.Empty;

        this.commandList.SelectedItems.Clear();

        this.settings.Save();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void deleteEvent_Click(object sender, EventArgs e)
    {
        if (this.commandList.SelectedItems.Count != 1)
        {
            return;
        }

        ScoreListItem item = this.commandList.SelectedItems[0] as ScoreListItem;

        if (item == null)
        {
            throw new Exception(Module.q<string>(-1212737197));
        }

        // The entry is removed from the list by its own Index and from settings by its Score,
        // which keeps the two in step.
        this.commandList.Items.RemoveAt(item.Index);

        this.settings.events.Remove(item.Score);

        this.settings.Save();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void commandList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Delete)
        {
            return;
        }

        if (this.commandList.SelectedItems.Count != 1)
        {
            return;
        }

        ScoreListItem item = this.commandList.SelectedItems[0] as ScoreListItem;

        if (item == null)
        {
            throw new Exception(Module.r<string>(2021481456));
        }

        // The index is saved before removal so the following item, which moves into that slot, can
        // be selected; deleting the last of 3 items (index 2) selects index 1, and deleting the
        // only item gives -1, so nothing is selected.
        int index = item.Index;
        this.commandList.Items.RemoveAt(index);

        this.settings.events.Remove(item.Score);
        this.settings.Save();

        if (index >= this.commandList.Items.Count)
        {
            index--;
        }

        if (index >= 0)
        {
            this.commandList.Items[index].Selected = true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void saveButton_Click(object sender, EventArgs e)
    {
        if (this.commandList.SelectedItems.Count != 1)
        {
            return;
        }

        ScoreListItem item = this.commandList.SelectedItems[0] as ScoreListItem;

        if (item == null)
        {
            throw new Exception(Module.q<string>(-1212737197));
        }

        float weight;
        float.TryParse(this.weightTextBox.Text, out weight);

        // The alert object is edited in place, so the list item and settings.events both see the
        // change; RefreshScores is then called for that alert's type.
        item.Score.Weight = weight;
        item.Score.Enabled = this.enabledCheckBox2.Checked;
        item.Score.String = this.nameTextBox.Text;

        this.settings.events.RefreshScores(item.Score.Type);

        this.settings.Save();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void commandList_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.commandList.SelectedItems.Count == 1)
        {
            ScoreListItem item = this.commandList.SelectedItems[0] as ScoreListItem;

            if (item == null)
            {
                throw new Exception(Module.r<string>(2021481456));
            }

            // The edit area is filled from the selected alert, so a later Save writes back to this
            // same object.
            this.weightTextBox.Text = item.Score.Weight.ToString(Module.q<string>(-389152447));
            this.enabledCheckBox2.Checked = item.Score.Enabled;
            this.nameTextBox.Text = item.Score.String;

            this.saveButton.Enabled = true;
            this.revertButton.Enabled = true;

            return;
        }

        // With zero or several items selected, the edit area matches no single alert, so Save and
        // Revert are disabled.
        this.saveButton.Enabled = false;
        this.revertButton.Enabled = false;
    }
}

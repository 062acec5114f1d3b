using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnEntrySelected(object? b, ListViewItemSelectionChangedEventArgs x)
    {
        SelectionContext context = new SelectionContext();

        idTextBox!.Text = "";
        autoSpeakCheck!.Checked = false;
        nameTextBox2!.Text = string.Empty;

        addButton2!.Enabled = false;
        deleteButton!.Enabled = false;
        clearButton!.Enabled = false;

        if (itemList!.SelectedItems.Count != 1)
        {
            editButton!.Enabled = false;
            sayInputCheck!.Enabled = false;
            ignoredCheck!.Enabled = false;
            ignoredCheck!.Checked = false;
            sayInputCheck!.Checked = false;
            return;
        }

        context.Item = x.Item as VoiceListItem;
        if (context.Item == null)
        {
            throw new ArgumentNullException();
        }

        foreach (object? selectedItem in messageListView!.SelectedItems)
        {
            ((WeightedTextListItem)selectedItem!).DetachSource();
        }

        List<WeightedTextListItem> list = (from message in context.Item.Model.Messages
            select new WeightedTextListItem(message)).ToList();
        messageListView!.Items.Clear();
        messageListView!.Items.AddRange(list.ToArray());

        int selectedIndex = voiceProfiles.ToList().FindIndex(context.Matches);

        sayInputCheck!.Enabled = true;
        ignoredCheck!.Enabled = true;

        voiceComboBox!.SelectedIndex = selectedIndex;
        editButton!.Enabled = true;

        ignoredCheck!.Checked = context.Item.Model.Ignored;
        sayInputCheck!.Checked = context.Item.Model.SayInput;
    }

    private void OnVoiceSelected(object? b, EventArgs x)
    {
        if (itemList!.SelectedItems.Count != 1)
        {
            return;
        }

        VoiceListItem? obj = itemList!.SelectedItems[0] as VoiceListItem;
        if (obj == null)
        {
            throw new ArgumentNullException();
        }

        ComboBox comboBox = (ComboBox)b!;
        if (comboBox.SelectedItem == null)
        {
            return;
        }

        ProfileSnapshot? obj2 = comboBox.SelectedItem as ProfileSnapshot;
        if (obj2 == null)
        {
            throw new ArgumentNullException();
        }

        obj.Model.Voice = obj2.Id;
    }

    private void OnRemoveClicked(object? b, EventArgs x)
    {
        if (itemList!.SelectedItems.Count != 1)
        {
            return;
        }

        VoiceListItem? obj = itemList!.SelectedItems[0] as VoiceListItem;
        if (obj == null)
        {
            throw new ArgumentNullException();
        }

        obj.UnsubscribeProfile();
        itemList!.Items.RemoveAt(obj.Index);

        settings.ChannelPoints.Rewards.Remove(obj.Model);
        settings.Save();
    }

    private void OnIgnoredChanged(object? b, EventArgs x)
    {
        if (itemList!.SelectedItems.Count != 1)
        {
            return;
        }

        VoiceListItem? obj = itemList?.SelectedItems[0] as VoiceListItem;
        if (obj == null)
        {
            throw new ArgumentNullException();
        }

        obj.Model.Ignored = ignoredCheck!.Checked;
        settings.Save();
    }

    private void OnSayInputChanged(object? b, EventArgs x)
    {
        if (itemList!.SelectedItems.Count != 1)
        {
            return;
        }

        VoiceListItem? obj = itemList?.SelectedItems[0] as VoiceListItem;
        if (obj == null)
        {
            throw new ArgumentNullException();
        }

        obj.Model.SayInput = sayInputCheck!.Checked;
        settings.Save();
    }

    private void WireEvents()
    {
        entryListBox!.DataSource = presetBindingList;
        entryListBox!.SelectedIndexChanged += OnEntryListSelectionChanged;
        entryListBox!.MouseDown += OnEntryListMouseDown;
        appEvents.SpeakCompleted += OnEntryChanged;
        appEvents.PlaybackCompleted += OnEntryRemoved;
        removeButton2!.Click += OnRemoveEntryClicked;
        menuButton!.Click += OnMenuButtonClicked;
    }

    private void OnEntryChanged(object? b, CommandDescriptor x)
    {
        ChangeContext context = new ChangeContext();
        context.Owner = this;
        context.Target = b;
        context.Container = x;
        if (InvokeRequired)
        {
            Invoke(new Action(context.Execute));
            return;
        }

        if (presetsByKey.TryGetValue(context.Container.Command.Id, out ItemArgs existing))
        {
            return;
        }

        if (presetList.FindIndex(context.Matches) > -1)
        {
            return;
        }

        TreeNode treeNode = new TreeNode(context.Container.Command.Name);
        ItemArgs obj = new ItemArgs
        {
            Id = context.Container.Command.Id, 
            Name = context.Container.Command.Name, 
            Node = treeNode
        };
        presetsByKey.Add(obj.Id, obj);
        presetList.Add(obj);
        presetList.Sort((ItemArgs n, ItemArgs nn) => string.Compare(n.Name, nn.Name));
        presetBindingList.ResetBindings();
    }

    private void OnEntryRemoved(object? b, CommandDescriptor x)
    {
        RefreshContext context = new RefreshContext();
        context.Owner = this;
        context.Container = x;
        context.Target = b;
        if (InvokeRequired)
        {
            Invoke(new Action(context.Invoke));
            return;
        }

        int num = presetList.FindIndex(context.Matches);
        if (num != -1)
        {
            presetsByKey.Remove(presetList[num].Id);
            presetList.RemoveAt(num);
            presetBindingList.ResetBindings();
        }
    }

    private void OnEntryListSelectionChanged(object? b, EventArgs x)
    {
        ListBox? obj = b as ListBox;
        if (obj == null)
        {
            return;
        }

        ItemArgs? obj2 = ((obj.SelectedIndex != -1) ? (obj.Items[obj.SelectedIndex] as ItemArgs) : null);
        if (obj2 == null)
        {
            removeButton2!.Enabled = false;
            statusLabel!.Text = "Select a filter to configure.";
            phraseTree!.Nodes.Clear();
        }
        else
        {
            removeButton2!.Enabled = true;
            LoadPhrases(obj2);
        }
    }

    private void LoadPhrases(ItemArgs b)
    {
        List<SpeechHistoryEntry> s = appEvents.GetSpeechHistory(b.Id);
        statusLabel!.Text = $"Filter: {b.Name} (Items: {s.Count})";
        phraseTree!.BeginUpdate();

        phraseTree!.Nodes.Clear();
        foreach (SpeechHistoryEntry item in s)
        {
            TreeNode treeNode = new TreeNode(item.Text);
            phraseTree.Nodes.Add(treeNode);
        }

        phraseTree!.EndUpdate();
    }
}

/*
 * Event handlers of the main form for a profile editor. The single selected entry in entryList
 * fills the voice list (pageList), the name box, a usage tree and the output-device combo. Most
 * handlers do nothing unless exactly one entry is selected, and they throw if that entry is not a
 * ProfileListItem. Changes go through speechService. The form's own list is edited directly only
 * on removal.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// With zero or several selections this disables play and clears the voice list, but it leaves
    /// the name box, tree and combo unchanged. Otherwise it rebuilds them all from the selected
    /// profile.
    /// </summary>
    private void RefreshVoiceTree(object b, EventArgs x)
    {
        // The filter holds the selected item and its profile id, and its predicate methods are
        // passed to Where and FindIndex below.
        DeviceVoiceMatchFilter filter = new DeviceVoiceMatchFilter();
        if (entryList.SelectedItems.Count != 1)
        {
            playButton.Enabled = false;
            pageList.Items.Clear();
            return;
        }

        ListViewItem selectedItem = entryList.SelectedItems[0];
        filter.Configuration = selectedItem as ProfileListItem;
        if (filter.Configuration == null)
        {
            throw new Exception(Module.r<string>(-1474097852));
        }

        pageList.Items.Clear();
        // BeginUpdate/EndUpdate suspend repainting while the items are added in bulk.
        pageList.BeginUpdate();
        foreach (var voice in filter.Configuration.Profile.Voices)
        {
            pageList.Items.Add(new DetailListItem(voice));
        }
        pageList.EndUpdate();

        nameTextBox.Text = filter.Configuration.Profile.Name;
        playButton.Enabled = true;
        // This must be set before any of the comparisons below read filter.VoiceId.
        filter.VoiceId = filter.Configuration.Profile.Id;

        voiceTreeView.BeginUpdate();
        voiceTreeView.Nodes.Clear();

        // Each settings slot that uses this profile's id adds one plain top-level node, so up to
        // three can appear.
        if (settings.DefaultVoice == filter.VoiceId)
        {
            voiceTreeView.Nodes.Add(Module.q<string>(-1549278059));
        }

        if (settings.HighlightVoice == filter.VoiceId)
        {
            voiceTreeView.Nodes.Add(Module.q<string>(1667803104));
        }

        if (settings.Events.Voice == filter.VoiceId)
        {
            voiceTreeView.Nodes.Add(Module.r<string>(-1126304596));
        }

        TreeNode treeNode = new TreeNode(Module.t<string>(-1875341673));
        var commands = settings.CustomCommands.Commands.Where(filter.MatchesVoiceSelection);
        // The ?? stores the selector delegate in a static field the first time, so later refreshes
        // reuse it. ToArray materializes the nodes before AddRange.
        TreeNode[] items = commands.Select(ComparisonCache.CommandNodeSelector ?? (ComparisonCache.CommandNodeSelector = ComparisonCache.Instance.CreateCommandNode)).ToArray();
        treeNode.Nodes.AddRange(items);
        // A group node is attached only if it got children, so empty categories never show.
        if (treeNode.Nodes.Count > 0)
        {
            voiceTreeView.Nodes.Add(treeNode);
        }

        TreeNode item = new TreeNode(Module.r<string>(646536264));
        var rewards = settings.ChannelPoints.Rewards.Where(filter.MatchesVoiceItem);
        TreeNode[] items2 = rewards.Select(ComparisonCache.NameNodeSelector ?? (ComparisonCache.NameNodeSelector = ComparisonCache.Instance.CreateNameNode)).ToArray();
        item.Nodes.AddRange(items2);
        if (item.Nodes.Count > 0)
        {
            voiceTreeView.Nodes.Add(item);
        }

        TreeNode viewersNode = new TreeNode(Module.p<string>(663853751));
        var viewers = voiceCatalog.GetAllViewers().Where(filter.MatchesViewer);
        TreeNode[] items3 = viewers.Select(ComparisonCache.TopicNodeSelector ?? (ComparisonCache.TopicNodeSelector = ComparisonCache.Instance.CreateTopicNode)).ToArray();
        viewersNode.Nodes.AddRange(items3);
        if (viewersNode.Nodes.Count > 0)
        {
            voiceTreeView.Nodes.Add(viewersNode);
        }

        // If no flag or group matched, one placeholder node is added so the tree is never blank.
        if (voiceTreeView.Nodes.Count == 0)
        {
            voiceTreeView.Nodes.Add(Module.s<string>(1257313704));
        }

        voiceTreeView.ExpandAll();
        voiceTreeView.EndUpdate();

        // FindIndex returns -1 when no device matches, and setting SelectedIndex to -1 clears the
        // combo selection.
        voiceComboBox3.SelectedIndex = channelList.FindIndex(filter.MatchesAudioDevice);
    }

    private void ApplyComboSelection(object b, EventArgs x)
    {
        if (entryList.SelectedItems.Count != 1)
        {
            return;
        }

        var info = entryList.SelectedItems[0] as ProfileListItem;
        if (info == null)
        {
            throw new Exception(Module.s<string>(1100990262));
        }

        // With no AudioDevice selected (for example after the -1 index above), this returns
        // without changing the profile.
        var commandInfo = voiceComboBox3.SelectedItem as AudioDevice;
        if (commandInfo == null)
        {
            return;
        }

        speechService.SetOutputDevice(info.Profile, commandInfo.GetId());
    }

    private void RemoveSelectedVoice(object b, EventArgs x)
    {
        if (entryList.SelectedItems.Count != 1)
        {
            return;
        }

        var info = entryList.SelectedItems[0] as ProfileListItem;
        if (info == null)
        {
            throw new Exception(Module.r<string>(-1474097852));
        }

        // The profile is removed from the service first. Then the selection is cleared before its
        // list item is removed.
        speechService.RemoveItem(info.Profile);
        entryList.SelectedItems.Clear();
        entryList.Items.Remove(info);
    }

    private void ImportVoiceEntries(object b, EventArgs x)
    {
        if (entryList.SelectedItems.Count != 1)
        {
            return;
        }

        var info = entryList.SelectedItems[0] as ProfileListItem;
        if (info == null)
        {
            throw new Exception(Module.t<string>(1317732086));
        }

        // Builds an unused name from the profile's name. The first candidate uses only the suffix.
        // After that, i += 1 makes the counter start at 2 and grow by one per clash, e.g. 2, then
        // 3. The new profile then gets a copy of every voice.
        string defaultName = info.Profile.Name + Module.t<string>(1140999204);
        string name = defaultName;
        int i = 1;
        while (speechService.ContainsName(name))
        {
            name = string.Format(Module.q<string>(-1788464214), info.Profile.Name, (i += 1));
        }

        var newVoiceGroup = speechService.AddItem(name);
        foreach (var voice in info.Profile.Voices)
        {
            speechService.AddVoice(newVoiceGroup, voice);
        }
    }

    private void UpdateButtonStates(object b, EventArgs x)
    {
        // removeButton3 stays enabled unless the text is a different name that already exists. For
        // profile "A", text "A" enables it even though the name exists, but text "B" that already
        // exists disables it. Without a single selection, its state is left unchanged.
        bool nameExists = speechService.ContainsName(nameTextBox.Text);

        if (entryList.SelectedItems.Count == 1)
        {
            var info = entryList.SelectedItems[0] as ProfileListItem;
            if (info == null)
            {
                throw new Exception(Module.p<string>(1252375520));
            }

            removeButton3.Enabled = !(info.Profile.Name != nameTextBox.Text && nameExists);
        }

        // applyButton2 is enabled only for a name no profile uses.
        applyButton2.Enabled = !nameExists;
    }

    private void CreateEntry(object b, EventArgs x)
    {
        speechService.AddItem(nameTextBox.Text);
    }

    private void ResetVoiceEditor(object b, EventArgs x)
    {
        if (entryList.SelectedItems.Count != 1)
        {
            return;
        }

        var info = entryList.SelectedItems[0] as ProfileListItem;
        if (info == null)
        {
            throw new Exception(Module.r<string>(-1474097852));
        }

        // After renaming, both buttons stay disabled until UpdateButtonStates runs again.
        speechService.RenameItem(info.Profile, nameTextBox.Text);
        removeButton3.Enabled = false;
        applyButton2.Enabled = false;
    }

    private void ShowVoiceContextMenu(object b, MouseEventArgs x)
    {
        if (x.Button != MouseButtons.Right)
            return;
        if (entryList.SelectedItems.Count != 1)
            return;

        // The hit test uses pageList coordinates, while the selection check above is on entryList.
        ListViewHitTestInfo listViewHitTestInfo = pageList.HitTest(x.X, x.Y);
        // Visibility is reset on every click, so the remove item shows only when the click lands
        // on a voice. That voice is stored in contextMenu.Tag.
        removeVoiceMenuItem.Visible = false;
        clearMenuItem.Visible = true;
        var item = listViewHitTestInfo.Item as DetailListItem;
        if (item != null)
        {
            contextMenu.Tag = item;
            removeVoiceMenuItem.Visible = true;
        }
        contextMenu.Show(Control.MousePosition);
    }
}

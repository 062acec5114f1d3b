using System;
using System.Windows.Forms;
using System.Linq;

public partial class MainForm : Form {
    private void OptionsMouseDown(object sender, MouseEventArgs e) {
        if (e.Button != MouseButtons.Right) {
            return;
        }

        var index = groupList.IndexFromPoint(e.Location);

        if (index == -1) {
            return;
        }

        groupList.SelectedIndex = index;
        var viewer = GetSelectedViewer();

        optionsContextMenu.Tag = viewer;
        defaultMenuItem.Checked = viewer.IsDefault;
        favoriteMenuItem.Checked = viewer.IsFavorite;
        highlightMenuItem.Checked = viewer.IsHighlighted;
        optionsContextMenu.Show(Cursor.Position);
    }

    private void WireEvents2() {
        pendingEvents.Add("<unreadable>");
        objectItems = new(pendingEvents);
        categoryComboBox.DataSource = objectItems;
        channelList.Add(new() { Name = "<unreadable>", Id = null, IsDefault = true });
        channelList.AddRange(
            pages
                .Voices
                .OrderBy(ComparisonCache.Instance.HasNoGuid)
                .ThenBy(ComparisonCache.Instance.HasNonEmptyGuid)
                .ThenBy(ComparisonCache.Instance.IsNotFlagSet)
                .ThenBy(ComparisonCache.Instance.GetTextOf)
        );
        voiceRows = new(channelList);
        voiceComboBox3.DataSource = voiceRows;
        RefreshOptions(null, EventArgs.Empty);

        {
            playButton.Enabled = false;
            playButton.Click += this.PlayButtonClick;
        }

        {
            cancelButton.Click += this.CancelButtonClick;
        }

        {
            pageList.MouseClick += this.PageListMouseClick;
            pageList.KeyDown += this.PageListKeyDown;
            previewMenuItem.Click += this.RemoveSelectedVoice;
            _IYUF7Sy2uAZMUWOaaP7TArydYph.Click += this.ImportVoiceEntries;
            pageList.MouseDown += this.ShowVoiceContextMenu;
        }

        {
            removeButton3.Click += this.ResetVoiceEditor;
            removeButton3.Enabled = false;
        }

        {
            nextButton.Click += this.NextButtonClick;
            _NJOTISPL9UZ9OzCvXVRi2Sp6o2c.Click += this.OptionMenuItemClick;
            clearMenuItem.Click += this.ClearMenuItemClick;
        }

        {
            applyButton2.Click += this.ApplyButtonClick;
            applyButton2.Enabled = false;
            voiceComboBox3.SelectedIndexChanged += this.UpdateComboWidth;
            voiceComboBox3.SelectionChangeCommitted += this.ApplyComboSelection;
            pages.VoicesChanged += this.RebuildVoiceRows;
            appEvents.Cleared += this.RefreshOptions;
            entryList.MouseDown += this.VoiceListMouseDown;
            speedTrackBar.ValueChanged += this.SpeedTrackBarValueChanged;
            nameTextBox.TextChanged += this.UpdateButtonStates;
            entryList.SelectedIndexChanged += this.RefreshVoiceTree;
        }
    }

    private void RebuildVoiceRows(object sender, EventArgs e) {
        channelList.Clear();

        {
            channelList.Add(new() { Name = "<unreadable>", Id = null, IsDefault = true });
            channelList.AddRange(
                pages
                    .Voices
                    .OrderBy(ComparisonCache.Instance.HasNoValue)
                    .ThenBy(ComparisonCache.Instance.HasGuidValue)
                    .ThenBy(ComparisonCache.Instance.IsNotFlagged)
                    .ThenBy(ComparisonCache.Instance.GetLabel)
            );
        }

        voiceRows.ResetBindings();
    }

    private void RefreshOptions(object sender, EventArgs e) {
        pendingEvents.Clear();
        pendingEvents.Add("<unreadable>");
        pendingEvents.AddRange(appEvents.History.ToArray());

        objectItems.ResetBindings();
        nextButton.Enabled = pendingEvents.Count > 1;
    }

    private void VoiceListMouseDown(object sender, MouseEventArgs e) {
        if (e.Button != MouseButtons.Right) {
            return;
        }

        if ((entryList.GetItemAt(x: e.X, y: e.Y)?.Tag as VoiceEntry) is not { } entry) {
            return;
        }

        voiceContextMenu.Tag = entry;
        var isSelected = IsVoiceSelected(entry.Profile);
        previewMenuItem.Visible = !isSelected;
        _IYUF7Sy2uAZMUWOaaP7TArydYph.Enabled = true;
        voiceContextMenu.Show(Cursor.Position);
    }

    private bool IsVoiceSelected(VoiceProfile2 voice) {
        var filter = new VoiceMatchFilter { Entry = voice };

        return settings.DefaultVoice == filter.Entry.Id
            || settings.HighlightVoice == filter.Entry.Id
            || settings.Events.Voice == filter.Entry.Id
            || settings.CustomCommands.Commands.Any(filter.IsVoiceMatch)
            || settings.ChannelPoints.Rewards.Any(filter.IsSelectedVoice)
            || voiceCatalog.GetAllViewers().Any(filter.IsAssignedVoice);
    }
}

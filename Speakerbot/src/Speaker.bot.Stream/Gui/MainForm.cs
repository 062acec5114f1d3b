/*
 * Handles the main window's context-menu, list and settings events. The viewer-option handlers
 * read the target viewer from optionsContextMenu.Tag, which must be set before any of those menu
 * items fire, and pass flag or name changes to voiceCatalog. The past-voice handlers tie a voice
 * reference picked in instanceList to the currently selected viewer's voice profile through
 * speechService. The custom-command handlers keep optionListView, settings.CustomCommands.Commands
 * and the saved settings in step, and set applyButton3 and enableButton from the command text and
 * the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;

public partial class MainForm : Form
{
    private void OnFirstMenuItemClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("Selected item is not a valid action");

        // The new value is the inverse of the item's Checked state, so a checked item clears the
        // flag and an unchecked one sets it. This relies on Checked matching the viewer's state
        // when the menu opened.
        voiceCatalog.SetFlagged(viewer, !defaultMenuItem.Checked);
    }

    private void OnSecondMenuItemClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("Selected item is not a valid viewer");

        voiceCatalog.SetFollowerFlag(viewer, !highlightMenuItem.Checked);
    }

    private void OnThirdMenuItemClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("Selected viewer is missing");

        voiceCatalog.SetSubscriberFlag(viewer, !favoriteMenuItem.Checked);
    }

    private void OnAccessRuleMenuClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("Selected item is not a valid action");

        // The dialog is resolved from the service container on each click, and the viewer list is
        // reloaded only when ShowDialogFor returns true.
        DeviceSelectionForm dialog = Program.Services.GetRequiredService<IValueSource<DeviceSelectionForm>>().Resolve();
        if (dialog.ShowDialogFor(this, viewer))
            RefreshViewers();
    }

    private void OnResolvePathClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("Selected item is not a valid viewer");

        var inputDialog = new InputDialog();
        string name = inputDialog.Prompt(this, "Display name", viewer.DisplayName);
        // A null result means the prompt was cancelled. An empty string is not caught here and is
        // stored as the name.
        if (name == null)
            return;

        voiceCatalog.SetDisplayName(viewer, name);
    }

    private void OnClearSelectionClick(object sender, EventArgs e)
    {
        if (!(optionsContextMenu.Tag is Viewer viewer))
            throw new ApplicationException("No viewer selected");

        // Passing null removes the display name set by OnResolvePathClick.
        voiceCatalog.SetDisplayName(viewer, null);
    }

    private void OnVoiceListSelectionChanged(object sender, EventArgs e)
    {
        if (instanceList.SelectedItems.Count != 1)
            return;

        if (!(instanceList.SelectedItems[0] is ReferenceListItem item))
            throw new InvalidOperationException("Selected item is not a valid voice");

        Viewer viewer = GetSelectedViewer();
        // A viewer named alice gets a profile called "Voice of alice". The reference is cloned so
        // later changes to the list item do not reach the profile.
        VoiceProfile2 profile = speechService.AddItem(string.Format("Voice of {0}", viewer.Name));
        speechService.AddReference(profile, item.Reference.Clone());
        viewer.VoiceProfileId = profile.Id;
    }

    private void OnVoiceListItemEdited(object sender, EventArgs e)
    {
        if (instanceList.SelectedItems.Count != 1)
            return;

        if (!(instanceList.SelectedItems[0] is ReferenceListItem item))
            throw new InvalidOperationException("Selected item is not a valid voice");

        Viewer viewer = GetSelectedViewer();
        Guid? profileId = viewer.VoiceProfileId;
        // If the viewer already has a profile, the cloned reference is added to it. Otherwise the
        // same creation path as OnVoiceListSelectionChanged runs.
        if (profileId.HasValue)
        {
            speechService.AddVoiceById(viewer.VoiceProfileId, item.Reference.Clone());
            return;
        }

        VoiceProfile2 profile = speechService.AddItem(string.Format("Voice of {0}", viewer.Name));
        speechService.AddReference(profile, item.Reference.Clone());
        viewer.VoiceProfileId = profile.Id;
    }

    private void OnVoiceListClear(object sender, EventArgs e)
    {
        if (instanceList.SelectedItems.Count != 1)
            return;

        if (!(instanceList.SelectedItems[0] is ReferenceListItem))
            throw new InvalidOperationException("Selected item is not a valid voice clip");

        Viewer viewer = GetSelectedViewer();
        // The tracker's history is cleared before the list view. The selection is cleared before
        // the items.
        pastVoiceTracker.ClearPastVoicesFor(viewer);

        instanceList.SelectedItems.Clear();
        instanceList.Items.Clear();
    }

    private void OnPastVoicesMouseDown(object sender, MouseEventArgs e)
    {
        // Only show context menu for right mouse button clicks
        if (e.Button != MouseButtons.Right)
            return;

        // Find the item that was right-clicked
        ListViewHitTestInfo hitTest = instanceList.HitTest(e.X, e.Y);
        // The menu reflects the viewer selected elsewhere, not the row under the cursor.
        Viewer viewer = GetSelectedViewer();

        // The item-specific entries are hidden first, so a click on empty space shows only the
        // past-voice entry, and only when history exists.
        removeMenuItem.Visible = false;
        _dO1nP02s9jvKYzuiFQBuImojRSH.Visible = false;
        pastVoiceSeparator.Visible = false;

        int pastVoicesCount = pastVoiceTracker.GetPastVoicesCountFor(viewer);
        pastVoiceMenuItem.Visible = pastVoicesCount > 0;

        // hitTest.Item is null on empty space, and the as cast also gives null for rows of any
        // other type.
        ReferenceListItem clickedItem = hitTest.Item as ReferenceListItem;
        if (clickedItem != null)
        {
            // The menu's item handlers read the clicked row from this Tag.
            pastVoiceMenu.Tag = clickedItem;
            removeMenuItem.Visible = true;
            _dO1nP02s9jvKYzuiFQBuImojRSH.Visible = true;
            pastVoiceSeparator.Visible = true;
            pastVoiceMenuItem.Enabled = true;
        }

        pastVoiceMenu.Show(Cursor.Position);
    }

    private void OnOptionListMouseDown(object sender, MouseEventArgs e)
    {
        // This runs for any mouse button and does nothing when no EventData is selected.
        if (!(optionListBox.SelectedItem is EventData request))
            return;

        appEvents.AddRequest(request);
    }

    private void OnOptionSelectionChanged(object sender, EventArgs e)
    {
        // With zero or several rows selected, the add button depends only on the text, and the
        // enable button is turned off.
        if (optionListView.SelectedItems.Count != 1)
        {
            applyButton3.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
            enableButton.Enabled = false;
            return;
        }

        if (!(optionListView.SelectedItems[0] is VoiceItemView item))
            throw new InvalidOperationException("Selected item is not a valid command");

        commandTextBox.Text = item.Voice.Command;

        // This finds the command's voice id among availableVoices. With no match, FindIndex
        // returns -1, which clears the combo box selection. The combo box items must be in the
        // same order as availableVoices.
        int index = Enumerable.ToList((IEnumerable<ProfileSnapshot>)availableVoices)
            .FindIndex(o => item.Voice.Voice == o.Id);
        voiceComboBox2.SelectedIndex = index;
        applyButton3.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
        enableButton.Enabled = true;
    }

    private void OnVoiceOptionChanged(object sender, EventArgs e)
    {
        if (optionListView.SelectedItems.Count != 1)
            return;

        if (!(optionListView.SelectedItems[0] is VoiceItemView item))
            throw new InvalidOperationException("Selected item is not a valid command");

        // A null selection occurs after SelectedIndex is set to -1, and the command is left
        // unchanged.
        if (((ComboBox)sender).SelectedItem == null)
            return;

        if (!(((ComboBox)sender).SelectedItem is ProfileSnapshot voice))
            throw new InvalidOperationException("Selected voice is not valid");

        item.Voice.Voice = voice.Id;
    }

    private void OnVoiceItemRemove(object sender, EventArgs e)
    {
        if (optionListView.SelectedItems.Count != 1)
            return;

        if (!(optionListView.SelectedItems[0] is VoiceItemView item))
            throw new InvalidOperationException("Selected item is not a valid command");

        item.DetachVoice();
        // Index is read before the row is removed. The command is then removed from settings and
        // saved.
        optionListView.Items.RemoveAt(item.Index);

        settings.CustomCommands.Commands.Remove(item.Voice);
        settings.Save();

        applyButton3.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
        enableButton.Enabled = false;
    }

    private void OnAddVoiceClick(object sender, EventArgs e)
    {
        var command = new VoiceCommand { Command = commandTextBox.Text };

        // The same VoiceCommand instance goes into both the list and settings, so later edits
        // through item.Voice reach the saved command on the next Save.
        optionListView.Items.Add(new VoiceItemView(command));
        settings.CustomCommands.Commands.Add(command);
        settings.Save();
        optionListView.SelectedItems.Clear();
        commandTextBox.Text = string.Empty;
    }

    private void OnCommandTextChanged(object sender, EventArgs e)
    {
        applyButton3.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
    }

    private void OnPermissionCheckChanged(object sender, EventArgs e)
    {
        var checkBox = (System.Windows.Forms.CheckBox)sender;
        // Tag must hold a UserRoles value, or the cast throws. If Permissions holds flags A and B
        // and this box carries B, unchecking it leaves only A.
        var flag = (UserRoles)checkBox.Tag;

        if (checkBox.Checked)
            settings.CustomCommands.Permissions |= flag;
        else
            settings.CustomCommands.Permissions &= ~flag; // Clear the flag

        // Settings are saved on every toggle.
        settings.Save();
    }
}

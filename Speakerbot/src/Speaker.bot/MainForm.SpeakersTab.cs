/*
 * Builds the speaker tab's voice and device pickers and wires its controls to their handlers. Each
 * picker is bound to a backing list through a BindingList, so a refresh clears and refills that
 * list and then calls ResetBindings to redraw the combo. Device-change and voice-loaded events
 * rebuild these lists. The device list's right-click menu uses MatchesVoice to block deleting a
 * device that settings or viewers still reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void InitializeControls()
    {
        // The "None" entry stays at index 0 so the combo always has a no-voice choice.
        statusItems.Add("None");

        ComboItems = new BindingList<object>(statusItems);
        SetComboBoxDataSource(speakerVoiceCombo, ComboItems);

        // A "Default" device with a null id goes first, ahead of the sorted devices.
        NamedItem filter = CreateDeviceItem();
        SetDeviceName(filter, "Default");
        SetDeviceId(filter, null);
        SetDeviceActive(filter, true);
        filteredVoices.Add(filter);

        // The sort puts devices with an id before those without, then Guid.Empty ids before
        // others, then SuppressSuffix devices first, then by name, since false sorts before true.
        filteredVoices.AddRange(GetRenderDevices(Provider)
            .OrderBy(x => !x.Id.HasValue)
            .ThenBy(x => x.Id != Guid.Empty)
            .ThenBy(x => !x.SuppressSuffix)
            .ThenBy(x => x.Name));

        Voices = new BindingList<NamedItem>(filteredVoices);
        SetComboBoxDataSource(speakerDeviceCombo, Voices);

        AddDropDownHandler(speakerDeviceCombo, new EventHandler(AdjustDropDownWidth));
        AddSelectionChangedHandler(speakerDeviceCombo, new EventHandler(SpeakerDeviceCombo_SelectionChangeCommitted));

        // Device changes may arrive off the UI thread, which RefreshVoices handles by re-posting
        // itself.
        SubscribeDevicesChanged(Provider, new EventHandler(RefreshVoices));

        // Presets are loaded once now and again each time VoicesLoaded fires.
        ReloadPresets(null, EventArgs.Empty);
        EventSource.VoicesLoaded += new EventHandler(ReloadPresets);

        BindMouseDown(deviceListView, new MouseEventHandler(VoiceListMouseDown));
        AddListViewSelectedIndexChanged(deviceListView, new EventHandler(DeviceList_SelectedIndexChanged));

        AddControlTextChanged(speakerNameTextBox, new EventHandler(SpeakerNameTextBox_TextChanged));

        AddClickHandler(renameSpeakerButton, new EventHandler(RenameSpeakerButton_Click));
        SetEnabled(renameSpeakerButton, false);
        AddClickHandler(addSpeakerButton, new EventHandler(AddSpeakerButton_Click));
        SetEnabled(addSpeakerButton, false);

        AddToolStripItemClick(deleteDeviceMenuItem, new EventHandler(DeleteDeviceButton_Click));
        AddToolStripItemClick(duplicateDeviceMenuItem, new EventHandler(DuplicateDeviceButton_Click));

        BindMouseDown(speakerVoicesListView, new MouseEventHandler(SpeakerVoicesListView_MouseDown));
        AddControlMouseDoubleClick(speakerVoicesListView, new MouseEventHandler(SpeakerVoicesListView_SelectedIndexChanged));
        AddKeyUpHandler(speakerVoicesListView, new KeyEventHandler(SpeakerVoicesListView_KeyUp));

        AddToolStripItemClick(removeSpeakerVoiceMenuItem, new EventHandler(OnRemoveSpeakerVoiceClick));
        AddToolStripItemClick(removeAllSpeakerVoicesMenuItem, new EventHandler(OnRemoveAllSpeakerVoicesClick));

        AddClickHandler(testVoiceButton, new EventHandler(TestVoice));
        AddClickHandler(addVoiceToSpeakerButton, new EventHandler(AddVoiceToSpeaker));
        AddClickHandler(resetVoiceButton, new EventHandler(ResetFormFields));

        SetEnabled(addVoiceToSpeakerButton, false);
        AddTrackBarValueChanged(volumeSlider, new EventHandler(UpdateLevelLabel));
    }

    private void RefreshVoices(object? sender, EventArgs e)
    {
        // Re-posts itself to the UI thread, because the lists are bound to combos that only the UI
        // thread may touch.
        if (NeedsInvoke())
        {
            BeginInvoke(new EventHandler(RefreshVoices), sender, e);
            return;
        }
        filteredVoices.Clear();

        NamedItem filter = CreateDeviceItem();
        SetDeviceName(filter, "Default");
        SetDeviceId(filter, null);
        SetDeviceActive(filter, true);
        filteredVoices.Add(filter);

        filteredVoices.AddRange(GetRenderDevices(Provider)
            .OrderBy(x => !x.Id.HasValue)
            .ThenBy(x => x.Id != Guid.Empty)
            .ThenBy(x => !x.SuppressSuffix)
            .ThenBy(x => x.Name));
        // The BindingList wraps filteredVoices, so the combo sees the new items only after this
        // reset.
        Voices.ResetBindings();
    }

    private void ReloadPresets(object? sender, EventArgs e)
    {
        statusItems.Clear();
        statusItems.Add("None");
        statusItems.AddRange(EventSource.Voices.ToArray());

        ComboItems.ResetBindings();

        // The test button is enabled only when a real voice exists beyond the "None" entry.
        SetEnabled(testVoiceButton, statusItems.Count > 1);
    }

    private void VoiceListMouseDown(object? sender, MouseEventArgs e)
    {
        // Only a right click opens the device menu.
        if (GetMouseButton(e) != MouseButtons.Right)
        {
            return;
        }

        DeviceListItem selectedListViewItem = GetHitTestItem(HitTestListView(deviceListView, GetMouseX(e), GetMouseY(e))) as DeviceListItem;

        if (selectedListViewItem == null)
        {
            return;
        }

        // The menu tag records which item was clicked, for the delete and duplicate handlers.
        SetControlTag(deviceListMenu, selectedListViewItem);
        bool isInUse = MatchesVoice(selectedListViewItem.Device);

        // A device that MatchesVoice reports as in use cannot be deleted.
        SetToolStripItemEnabled(deleteDeviceMenuItem, !isInUse);

        SetToolStripItemVisible(duplicateDeviceMenuItem, true);
        ShowDropDownAt(deviceListMenu, GetCursorPosition());
    }

    /// <summary>
    /// Returns true as soon as any setting, custom command, channel point reward or viewer uses the
    /// device's id as its voice, checking them in the order listed; it returns false only when none
    /// do.
    /// </summary>
    private bool MatchesVoice(DeviceModel device)
    {
        Guid id = device.Id;

        if (settings.DefaultVoice == id)
        {
            return true;
        }

        if (settings.HighlightVoice == id)
        {
            return true;
        }

        if (settings.events.Voice == id)
        {
            return true;
        }

        if (settings.customCommands.Commands.Any(x => x.Voice == device.Id))
        {
            return true;
        }

        if (settings.channelPoints.Rewards.Any(x => x.Voice == device.Id))
        {
            return true;
        }

        if (Catalog.GetAllViewers().Any(x => x.Voice == device.Id))
        {
            return true;
        }

        return false;
    }
}

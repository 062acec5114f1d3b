using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void InitializeControls()
    {
        statusItems.Add("None");

        ComboItems = new BindingList<object>(statusItems);
        SetComboBoxDataSource(PresetCombo, ComboItems);

        NamedItem filter = CreateProfileRecord();
        SetProfileName(filter, "Default");
        SetProfileId(filter, null);
        SetProfileActive(filter, true);
        filteredVoices.Add(filter);

        filteredVoices.AddRange(GetProfileRecords(Provider)
            .OrderBy(x => !x.Id.HasValue)
            .ThenBy(x => x.Id != Guid.Empty)
            .ThenBy(x => !x.SuppressSuffix)
            .ThenBy(x => x.Name));

        Voices = new BindingList<NamedItem>(filteredVoices);
        SetComboBoxDataSource(VoiceCombo, Voices);

        AddDropDownHandler(VoiceCombo, new EventHandler(AdjustDropDownWidth));
        AddSelectionChangedHandler(VoiceCombo, new EventHandler(VoiceCombo_SelectionChangeCommitted));

        SubscribeProfilesChanged(Provider, new EventHandler(RefreshVoices));

        ReloadPresets(null, EventArgs.Empty);
        EventSource.VoicesLoaded += new EventHandler(ReloadPresets);

        BindMouseDown(deviceListView, new MouseEventHandler(VoiceListMouseDown));
        AddListViewSelectedIndexChanged(deviceListView, new EventHandler(DeviceList_SelectedIndexChanged));

        AddControlTextChanged(SearchBox, new EventHandler(SearchBox_TextChanged));

        AddClickHandler(SaveButton, new EventHandler(SaveButton_Click));
        SetEnabled(SaveButton, false);
        AddClickHandler(ApplyButton, new EventHandler(ApplyButton_Click));
        SetEnabled(ApplyButton, false);

        AddToolStripItemClick(deleteDeviceMenuItem, new EventHandler(DeleteDeviceButton_Click));
        AddToolStripItemClick(duplicateDeviceMenuItem, new EventHandler(DuplicateDeviceButton_Click));

        BindMouseDown(RewardList, new MouseEventHandler(RewardList_MouseUp));
        AddControlMouseDoubleClick(RewardList, new MouseEventHandler(RewardList_SelectedIndexChanged));
        AddKeyUpHandler(RewardList, new KeyEventHandler(DeviceList_KeyDown));

        AddToolStripItemClick(SortMenuItem, new EventHandler(OnRefreshClick));
        AddToolStripItemClick(DeleteMenuItem, new EventHandler(RemoveSelectedDevice));

        AddClickHandler(RemoveButton, new EventHandler(AddDevice));
        AddClickHandler(ResetButton, new EventHandler(SaveDevice));
        AddClickHandler(AddButton, new EventHandler(ResetFormFields));

        SetEnabled(ResetButton, false);
        AddTrackBarValueChanged(SpeedSlider, new EventHandler(UpdateLevelLabel));
    }

    private void RefreshVoices(object? sender, EventArgs e)
    {
        if (NeedsInvoke())
        {
            BeginInvoke(new EventHandler(RefreshVoices), sender, e);
            return;
        }
        filteredVoices.Clear();

        NamedItem filter = CreateProfileRecord();
        SetProfileName(filter, "Default");
        SetProfileId(filter, null);
        SetProfileActive(filter, true);
        filteredVoices.Add(filter);

        filteredVoices.AddRange(GetProfileRecords(Provider)
            .OrderBy(x => !x.Id.HasValue)
            .ThenBy(x => x.Id != Guid.Empty)
            .ThenBy(x => !x.SuppressSuffix)
            .ThenBy(x => x.Name));
        Voices.ResetBindings();
    }

    private void ReloadPresets(object? sender, EventArgs e)
    {
        statusItems.Clear();
        statusItems.Add("None");
        statusItems.AddRange(EventSource.Voices.ToArray());

        ComboItems.ResetBindings();

        SetEnabled(RemoveButton, statusItems.Count > 1);
    }

    private void VoiceListMouseDown(object? sender, MouseEventArgs e)
    {
        if (GetMouseButton(e) != MouseButtons.Right)
        {
            return;
        }

        DeviceListItem selectedListViewItem = GetHitTestItem(HitTestListView(deviceListView, GetMouseX(e), GetMouseY(e))) as DeviceListItem;

        if (selectedListViewItem == null)
        {
            return;
        }

        SetControlTag(deviceListMenu, selectedListViewItem);
        bool isInUse = MatchesVoice(selectedListViewItem.Device);

        SetToolStripItemEnabled(deleteDeviceMenuItem, !isInUse);

        SetToolStripItemVisible(duplicateDeviceMenuItem, true);
        ShowDropDownAt(deviceListMenu, GetCursorPosition());
    }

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

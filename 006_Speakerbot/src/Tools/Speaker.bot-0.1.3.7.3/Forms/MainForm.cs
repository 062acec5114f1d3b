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

        AudioDeviceInfo filter = CreateRecordItem();
        SetRecordItemName(filter, "No deaf peoples");
        SetRecordItemId(filter, null);
        SetRecordItemFlag(filter, true);
        filteredVoices.Add(filter);

        filteredVoices.AddRange(GetRecordItems(Provider)
            .OrderBy(x => x.IsPaused)
            .ThenBy(x => x.IsUserInputRequired)
            .ThenBy(x => x.IsBackgroundAppDisabled)
            .ThenBy(x => x.NormalizedName));

        Voices = new BindingList<AudioDeviceInfo>(filteredVoices);
        SetComboBoxDataSource(VoiceCombo, Voices);

        AddDropDownHandler(VoiceCombo, new EventHandler(AdjustDropDownWidth));
        AddSelectionChangedHandler(VoiceCombo, new EventHandler(OnVoiceSelected));

        BindRecordSetChanged(Provider, new EventHandler(RefreshVoices));

        ReloadPresets(null, EventArgs.Empty);
        EventSource.VoicesUpdated += new EventHandler(ReloadPresets);

        BindMouseDown(_sxgPDace9BhHl4FCcoDaG55FZI1, new MouseEventHandler(VoiceListMouseDown));
        BindListViewSelectionChanged(_sxgPDace9BhHl4FCcoDaG55FZI1, new EventHandler(VoiceListSelectionChanged));

        BindTextChanged(SearchBox, new EventHandler(OnSearchTextChanged));

        AddClickHandler(SaveButton, new EventHandler(OnSaveClick));
        SetEnabled(SaveButton, false);
        AddClickHandler(ApplyButton, new EventHandler(OnApplyClick));
        SetEnabled(ApplyButton, false);

        BindToolStripItemClick(FilterMenuItem, new EventHandler(OnFilterMenuItemClick));
        BindToolStripItemClick(AddMenuItem, new EventHandler(OnAddMenuItemClick));

        BindMouseDown(RewardList, new MouseEventHandler(RewardListMouseDown));
        BindMouseDoubleClick(RewardList, new MouseEventHandler(RewardListDoubleClick));
        AddKeyUpHandler(RewardList, new KeyEventHandler(RewardListKeyUp));

        BindToolStripItemClick(SortMenuItem, new EventHandler(OnRefreshClick));
        BindToolStripItemClick(DeleteMenuItem, new EventHandler(RemoveSelectedDevice));

        AddClickHandler(RemoveButton, new EventHandler(AddDevice));
        AddClickHandler(ResetButton, new EventHandler(SaveDevice));
        AddClickHandler(AddButton, new EventHandler(ResetFormFields));

        SetEnabled(ResetButton, false);
        BindTrackBarValueChanged(SpeedSlider, new EventHandler(UpdateLevelLabel));
    }

    private void RefreshVoices(object? sender, EventArgs e)
    {
        filteredVoices.Clear();

        AudioDeviceInfo filter = CreateRecordItem();
        SetRecordItemName(filter, "No deaf peoples");
        SetRecordItemId(filter, null);
        SetRecordItemFlag(filter, true);
        filteredVoices.Add(filter);

        filteredVoices.AddRange(GetRecordItems(Provider)
            .OrderBy(x => x.IsPaused)
            .ThenBy(x => x.IsUserInputRequired)
            .ThenBy(x => x.IsBackgroundAppDisabled)
            .ThenBy(x => x.NormalizedName));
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

        DeviceListItem selectedListViewItem = GetHitTestItem(HitTestListView(_sxgPDace9BhHl4FCcoDaG55FZI1, GetMouseX(e), GetMouseY(e))) as DeviceListItem;

        if (selectedListViewItem == null)
        {
            return;
        }

        SetControlTag(_b7YDoFdVoro65dpplrSiYb7WOol, selectedListViewItem);
        bool isInUse = MatchesVoice(selectedListViewItem.Device);

        SetToolStripItemEnabled(FilterMenuItem, !isInUse);

        SetToolStripItemVisible(AddMenuItem, true);
        ShowDropDownAt(_b7YDoFdVoro65dpplrSiYb7WOol, GetCursorPosition());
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

        if (Catalog.GetViewers().Any(x => x.Voice == device.Id))
        {
            return true;
        }

        return false;
    }
}

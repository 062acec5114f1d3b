/*
 * Sets up the form's voice and profile controls. It fills two bound lists: catalog voices behind a
 * blank first entry, and audio devices behind a default entry with a null Id. It wires control
 * events to handlers and rebuilds each list when the catalog reports loaded voices or the device
 * source reports changed devices. Right-clicking a profile item opens a context menu in which one
 * item is disabled while the profile is still referenced by settings or viewers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
    private void InitializeVoiceControls()
    {
        messageQueue.Add("None");
        // The BindingList wraps messageQueue itself, so later direct edits to messageQueue only
        // reach the combo box after ResetBindings.
        comboItems = new BindingList<object>(messageQueue);
        profileComboBox.DataSource = comboItems;

        // This entry, with a null Id and IsDefault set, stays first, ahead of the sorted devices.
        pendingVoices.Add(new AudioDeviceSource
        {
            Name = "",
            Id = null,
            IsDefault = true,
        });
        pendingVoices.AddRange(voiceSource.Devices
            .OrderBy(DelegateCache.Instance._hTJFwV274TeecJLf9vEt1zzzak)
            .ThenBy(DelegateCache.Instance.HasEmptyGuidId)
            .ThenBy(DelegateCache.Instance.HasNoFlag)
            .ThenBy(DelegateCache.Instance.GetIdText));
        voiceRows = new BindingList<AudioDeviceSource>(pendingVoices);
        sourceCombo.DataSource = voiceRows;

        targetList.KeyDown += HandleDeleteKeyDown;
        sourceCombo.SelectedIndexChanged += LoadSelectedVoiceGroup;
        sourceCombo.SelectionChangeCommitted += _n8OWMcjczcbdCL79BoAMsgRDrEH;
        volumeTrack.ValueChanged += HandleVolumeChanged;

        _R5hcExzD7nbHhS038qy4zg4uKEDA.Enabled = false;
        _R5hcExzD7nbHhS038qy4zg4uKEDA.Click += ShowVoiceDetails;
        mergeButton.Click += HandleSendClick;
        closeButton.Click += HandleFormLoad;
        applyButton.Click += _NkTl8cepeXaKN696oPYch6pkpKF;
        applyButton.Enabled = false;
        saveButton2.Click += ClearVoiceSelection;
        saveButton2.Enabled = false;

        renameMenuItem.Click += HandleSelectionChanged;
        clearMenuItem.Click += SyncVoiceGroupSelection;
        removeMenuItem.Click += HandleSourceChanged;
        selectMenuItem.Click += _XZfdkoODDuNGd3wIL4rW8NeesaP;

        sourceList.MouseUp += OnSourceListMouseUp;
        sourceList.SelectedIndexChanged += RebuildVoiceTree;
        targetList.MouseUp += OnVoiceListRightClick;
        targetList.MouseDoubleClick += ShowVoiceStatistics;
        searchBox2.TextChanged += EnableVoiceButtons;

        catalog2.VoicesLoaded += ReloadVoices;
        voiceSource.DevicesChanged += ReloadDevices;
        // Runs once now, so the "None" added above is cleared and replaced by a blank entry before
        // the form is shown.
        ReloadVoices(null, EventArgs.Empty);
    }

    private void ReloadDevices(object sender, EventArgs e)
    {
        // Clears and refills the same list instance that voiceRows wraps, so the binding stays
        // intact and only needs a reset.
        pendingVoices.Clear();
        pendingVoices.Add(new AudioDeviceSource
        {
            Name = "",
            Id = null,
            IsDefault = true,
        });
        pendingVoices.AddRange(voiceSource.Devices
            .OrderBy(DelegateCache.Instance.HasNoIdentifier)
            .ThenBy(DelegateCache.Instance.HasNonEmptyGuid)
            .ThenBy(DelegateCache.Instance.HasNoMarker)
            .ThenBy(DelegateCache.Instance.GetIdentifierText));
        voiceRows.ResetBindings();
    }

    private void ReloadVoices(object sender, EventArgs e)
    {
        messageQueue.Clear();
        messageQueue.Add("");
        messageQueue.AddRange(catalog2.Voices.ToArray());
        comboItems.ResetBindings();
        // The blank entry always counts as one, so merging is enabled only when the catalog has at
        // least one voice. For example, 0 voices gives a Count of 1, which disables the button.
        mergeButton.Enabled = messageQueue.Count > 1;
    }

    private void OnSourceListMouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right)
        {
            return;
        }

        // Item is null both when the click misses every row and when the hit row is not a
        // ProfileListItem.
        ProfileListItem item = sourceList.HitTest(e.X, e.Y).Item as ProfileListItem;
        if (item == null)
        {
            return;
        }

        // The clicked item travels to the menu item handlers through the menu's Tag.
        _Ww3iMLE50SbsOlpZkRLt7dViaEC.Tag = item;
        bool inUse = IsProfileInUse(item.Profile);
        clearMenuItem.Enabled = !inUse;

        selectMenuItem.Visible = true;
        // Cursor.Position gives screen coordinates, unlike e.X and e.Y, which are relative to the
        // list.
        _Ww3iMLE50SbsOlpZkRLt7dViaEC.Show(Cursor.Position);
    }

    /// <summary>
    /// Checks each place that stores a voice id in turn and returns true on the first match. It
    /// returns false only when none of them reference the profile.
    /// </summary>
    private bool IsProfileInUse(SpeechProfile profile)
    {
        VoiceMatcher matcher = new VoiceMatcher();
        matcher.Device = profile;

        if (settings.DefaultVoice == matcher.Device.Id)
        {
            return true;
        }

        if (settings.HighlightVoice == matcher.Device.Id)
        {
            return true;
        }

        if (settings.events.Voice == matcher.Device.Id)
        {
            return true;
        }

        if (settings.customCommands._Z502OYqOP51s8QybGq21r6Q61iG.Any(matcher.MatchesVoiceId))
        {
            return true;
        }

        if (settings.channelPoints.Rewards.Any(matcher.MatchesVoiceTarget))
        {
            return true;
        }

        if (catalog.GetAllViewers().Any(matcher.HasSameVoice))
        {
            return true;
        }

        return false;
    }
}

/*
 * Event handlers for the main form. Checkbox and combo handlers copy the user's choice onto the
 * chatter selected in the hidden-items list. Right-click handlers select the clicked row and open
 * a context menu whose Tag carries that row. InitializeControls must run first: it builds the
 * lists that back the pending-action and profile combos, which RefreshPendingActions and
 * ReloadProfiles later rebuild in place. IsAudioSourceInUse checks an audio source against the
 * settings and chatters.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void toolsBtnRunDebug_CheckedChanged(object sender, EventArgs e)
    {
        // The cast assumes this handler is wired only to a CheckBox; any other sender throws
        // InvalidCastException.
        var checkBox = (CheckBox)sender;
        recordView.RowFilter = checkBox.Checked ? "debug" : string.Empty;
    }

    private void ignoredCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        // With no chatter selected, the checkbox change is dropped and nothing is stored in the
        // catalog.
        var chatter = GetSelectedChatter();
        if (chatter == null)
            return;

        catalog.SetIgnored(chatter, ((CheckBox)sender).Checked);
    }

    private void regularCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        var chatter = GetSelectedChatter();
        if (chatter == null)
            return;

        catalog.SetRegular(chatter, ((CheckBox)sender).Checked);
    }

    private void forcedCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        var chatter = GetSelectedChatter();
        if (chatter == null)
            return;

        catalog.SetForced(chatter, ((CheckBox)sender).Checked);
    }

    private void voiceComboBox_SelectedValueChanged(object sender, EventArgs e)
    {
        var chatter = GetSelectedChatter();
        if (chatter == null)
            return;

        var comboBox = (ComboBox)sender;
        // A null selection is ignored and leaves the chatter's voice unchanged.
        if (comboBox.SelectedValue == null)
            return;

        // A non-null value of any other type throws, so the combo must be bound to AudioSourceView
        // items.
        var source = comboBox.SelectedValue as AudioSourceView;
        if (source == null)
            throw new ArgumentException("Selected value is not an audio source.");

        chatter.VoiceId = source.Id;
    }

    private void hiddenItemsList_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right)
            return;

        // IndexFromPoint returns -1 when the click is not on an item, so clicks on empty space
        // open no menu.
        var index = hiddenItemsList.IndexFromPoint(e.Location);
        if (index == -1)
            return;

        // The clicked row is selected first so that GetSelectedChatter returns it rather than the
        // earlier selection.
        hiddenItemsList.SelectedIndex = index;

        var chatter = GetSelectedChatter();
        // The menu's Tag carries the chatter, so its item handlers can act on it after the list
        // selection changes.
        contextMenu.Tag = chatter;

        ignoreMenuItem.Checked = chatter.Ignored;
        editMenuItem.Checked = chatter.Regular;
        exportMenuItem.Checked = chatter.Forced;

        contextMenu.Show(Cursor.Position);
    }

    private void InitializeControls()
    {
        // "None" always sits at index 0 of pendingActions, so real queue entries start at index 1.
        pendingActions.Add("None");
        // The BindingList wraps pendingActions, so rebuilding that list and calling ResetBindings
        // refreshes the combo.
        logEntries = new BindingList<object>(pendingActions);
        presetCombo.DataSource = logEntries;

        botState.Changed += RefreshPendingActions;

        // A default profile with a null id goes first. The sorted records follow it: OrderBy on a
        // bool puts false before true, so records where HasNoVoiceId is false come first, with
        // ties broken by the later keys and finally by name.
        var defaultProfile = CreateProfileRecord();
        SetProfileName(defaultProfile, "Default");
        SetProfileId(defaultProfile, null);
        SetProfileActive(defaultProfile, true);
        participantSnapshot.Add(defaultProfile);
        participantSnapshot.AddRange(GetProfileRecords(entryProvider)
            .OrderBy(HasNoVoiceId)
            .ThenBy(IsVoiceIdSet)
            .ThenBy(IsStableVersion)
            .ThenBy(GetSpeakerName));

        rowItems = new BindingList<DeviceInfo>(participantSnapshot);
        matchModeCombo.DataSource = rowItems;
        matchModeCombo.DropDown += ResizeDeviceComboBox;
        matchModeCombo.SelectionChangeCommitted += UpdateProfileSelection;
        SubscribeProfilesChanged(entryProvider, ReloadProfiles);

        characterList.MouseDown += characterList_MouseDown;
        characterList.SelectedIndexChanged += RefreshVoiceTree;
        nameTextBox.TextChanged += ValidateVoiceName;
        clearButton.Click += RenameVoice;
        clearButton.Enabled = false;

        queueExportButton.Click += ResetNameFilter;
        queueExportButton.Enabled = false;

        recentOpenItem.Click += ClearCharacterVoice;
        recentRemoveItem.Click += RebuildVoiceTree;

        profileList.MouseDown += OnVoiceTreeMouseDown;
        profileList.MouseDoubleClick += profileList_MouseDoubleClick;
        profileList.KeyUp += profileList_KeyUp;
        highlightMenuItem.Click += highlightMenuItem_Click;
        assignMenuItem.Click += assignMenuItem_Click;

        queueRetryButton.Click += queueRetryButton_Click;
        queueStopButton.Click += queueStopButton_Click;
        previewButton.Click += previewButton_Click;
        previewButton.Enabled = false;

        // Fills the queue combo once at startup and sets the retry button's state before any
        // Changed event fires.
        RefreshPendingActions(null, EventArgs.Empty);

        levelTrackBar.ValueChanged += levelTrackBar_ValueChanged;
    }

    private void ReloadProfiles(object sender, EventArgs e)
    {
        // The same list is cleared and refilled, not replaced, so rowItems still wraps it and
        // ResetBindings updates the combo.
        participantSnapshot.Clear();

        var defaultProfile = CreateProfileRecord();
        SetProfileName(defaultProfile, "Default");
        SetProfileId(defaultProfile, null);
        SetProfileActive(defaultProfile, true);
        participantSnapshot.Add(defaultProfile);
        participantSnapshot.AddRange(GetProfileRecords(entryProvider)
            .OrderBy(HasNoSpeakerVoice)
            .ThenBy(IsVoiceIdEmpty)
            .ThenBy(IsNotPrereleaseVersion)
            .ThenBy(GetSpeakerLabel));
        rowItems.ResetBindings();
    }

    private void RefreshPendingActions(object sender, EventArgs e)
    {
        pendingActions.Clear();
        pendingActions.Add("None");
        // Example: a queue holding two entries gives ["None", a, b], so Count is 3 and retry is
        // enabled. An empty queue leaves Count at 1, which disables it.
        pendingActions.AddRange(botState.Queue.ToArray());
        logEntries.ResetBindings();

        queueRetryButton.Enabled = pendingActions.Count > 1;
    }

    private void characterList_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right)
            return;

        // HitTest gives no usable item for empty space or a row of another type, and both cases
        // show no menu.
        var item = characterList.HitTest(e.X, e.Y).Item as AudioSourceListItem;
        if (item == null)
            return;

        var inUse = IsAudioSourceInUse(item.Source);

        recentContextMenu.Tag = item;
        // The open item is disabled while any setting or chatter still uses the source.
        recentOpenItem.Enabled = !inUse;
        recentRemoveItem.Visible = true;

        recentContextMenu.Show(Cursor.Position);
    }

    private bool IsAudioSourceInUse(AudioSource source)
    {
        // The context carries the source so the predicate methods passed to Any can compare each
        // entry with it.
        var context = new VoiceMatchContext();
        context.Owner = source;

        // The checks run in order and return true at the first match. The method returns false
        // only when no check matches.
        if (settings.DefaultVoice == context.Owner.Id)
            return true;

        if (settings.Commands.Items.Any(context.VoiceMatchesOwner))
            return true;

        if (settings.HighlightVoice == context.Owner.Id)
            return true;

        if (settings.Alerts.Voice == context.Owner.Id)
            return true;

        if (catalog.GetChatters().Any(context.ProfileMatchesOwner))
            return true;

        if (settings.ChannelPoints.Rewards.Any(context.VoiceMatchesOwnerDevice))
            return true;

        return false;
    }
}

/*
 * Handles the main window's control events. It copies typed credentials and options into
 * settings.textToSpeech, and keeps the bad-word list box in step with settings.badWords. It also
 * toggles masking on paired credential boxes, sends test lines to the message source, and edits
 * the weighted messages of the single reward selected in rewardListView. Word-list and
 * weighted-message changes call settings.Save() at once, while the credential and option handlers
 * only assign fields. The weighted handlers read the same shared editors
 * (rewardMessageWeightTextBox, sayTextBox, rewardMessageEnabledCheck) that
 * weightedListView_SelectedIndexChanged fills from the selected row.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Each credential handler writes the sender box's full current text on every change, so the
    /// setting matches the box after each keystroke; none of them calls Save.
    /// </summary>
    private void acapelaPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AcapelaPassword = GetControlText((TextBox)sender);
    }

    private void allaVelUsernameTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AllaVelUsername = GetControlText((TextBox)sender);
    }

    private void allaVelPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AllaVelPassword = GetControlText((TextBox)sender);
    }

    private void mideMexClientTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.MideMexClient = GetControlText((TextBox)sender);
    }

    private void mideMexSecretTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.MideMexSecret = GetControlText((TextBox)sender);
    }

    private void talteNoUserIdTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.TalteNoUserId = GetControlText((TextBox)sender);
    }

    private void talteNoApiKeyTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.TalteNoApiKey = GetControlText((TextBox)sender);
    }

    /// <summary>
    /// Marks any typed character that is neither a control character nor a digit as handled, so it
    /// never reaches the box; Backspace still works, but minus signs and decimal points are
    /// dropped. Pasted text does not pass through KeyPress, which is why the TextChanged handler
    /// below still parses.
    /// </summary>
    private void numericTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
        if (!char.IsControl(GetKeyPressChar(e)) && !char.IsDigit(GetKeyPressChar(e)))
            SetKeyPressHandled(e, true);
    }

    /// <summary>
    /// Only text that parses as an int is stored; clearing the box or leaving junk in it keeps the
    /// last stored quality.
    /// </summary>
    private void mideMexMinimumQualityTextBox_TextChanged(object sender, EventArgs e)
    {
        if (int.TryParse(GetControlText((TextBox)sender), out int quality))
            settings.textToSpeech.MideMexMinimumQuality = quality;
    }

    /// <summary>
    /// Returns early on empty text. A word already in badWords is not added again, which stops the
    /// list box from showing duplicates. The filter box is cleared and the add button disabled even
    /// when a duplicate was skipped.
    /// </summary>
    private void addWordButton_Click(object sender, EventArgs e)
    {
        string word = GetControlText(filterTextBox);
        if (IsTextEmpty(word))
            return;

        if (!settings.badWords.Contains(word))
        {
            AddListBoxItem(GetListBoxItems(wordListBox), word);
            settings.badWords.Add(word);
            settings.Save();
        }

        SetText(filterTextBox, string.Empty);
        SetEnabled(addBadWordButton, false);
    }

    /// <summary>
    /// Returns early when nothing is selected (index -1) or the selected item is not a non-empty
    /// string, so the list box and settings.badWords are only changed together, followed by a save.
    /// </summary>
    private void removeWordButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedIndex(wordListBox) < 0)
            return;

        string word = GetListBoxSelectedItem(wordListBox) as string;
        if (IsTextEmpty(word))
            return;

        RemoveListBoxItem(GetListBoxItems(wordListBox), word);
        settings.badWords.Remove(word);
        settings.Save();
        // Clears the selection so no stale item stays selected after removal.
        SetListBoxSelectedItem(wordListBox, null);
    }

    /// <summary>
    /// Reuses the remove path, so a double-click removes whatever item is selected at that moment.
    /// </summary>
    private void wordListBox_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        removeWordButton_Click(sender, EventArgs.Empty);
    }

    private void wordListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        SetEnabled(removeBadWordButton, GetListBoxSelectedItem((ListBox)sender) != null);
    }

    /// <summary>
    /// Uses the same checks as addWordButton_Click (non-empty, not already listed), so the button
    /// is only enabled when a click would add something.
    /// </summary>
    private void wordTextBox_TextChanged(object sender, EventArgs e)
    {
        SetEnabled(addBadWordButton, !IsTextEmpty(GetControlText(filterTextBox)) && !settings.badWords.Contains(GetControlText(filterTextBox)));
    }

    /// <summary>
    /// Saves settings, catalog state and the device registry in that order, each through its own
    /// call.
    /// </summary>
    private void saveAllButton_Click(object sender, EventArgs e)
    {
        settings.Save();
        Catalog.SaveState();
        deviceRegistry.Save();
    }

    /// <summary>
    /// Each reveal handler flips its two boxes independently: a box with PasswordChar 0 (text
    /// shown) gets '●', and a masked box gets '\0', which shows it. The caption then switches
    /// between two labels by comparing its current text, ignoring case, with one fixed label.
    /// Because the boxes flip separately, the pair only stays in step if both start in the same
    /// state.
    /// </summary>
    private void revealButton1_Click(object sender, EventArgs e)
    {
        SetPasswordChar(awsAccessKeyTextBox, GetPasswordChar(awsAccessKeyTextBox) == 0 ? '●' : '\0');
        SetPasswordChar(awsSecretKeyTextBox, GetPasswordChar(awsSecretKeyTextBox) == 0 ? '●' : '\0');
        SetText(revealButton1, StringsEqualWithComparison(GetControlText(revealButton1), Module.t<string>(-1701636929), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.s<string>(1618241135));
    }

    private void revealButton2_Click(object sender, EventArgs e)
    {
        SetPasswordChar(acapelaUsernameTextBox, GetPasswordChar(acapelaUsernameTextBox) == 0 ? '●' : '\0');
        SetPasswordChar(acapelaPasswordTextBox, GetPasswordChar(acapelaPasswordTextBox) == 0 ? '●' : '\0');
        SetText(revealButton2, StringsEqualWithComparison(GetControlText(revealButton2), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.p<string>(904270257));
    }

    private void revealButton3_Click(object sender, EventArgs e)
    {
        SetPasswordChar(allaVelUsernameTextBox, GetPasswordChar(allaVelUsernameTextBox) == 0 ? '●' : '\0');
        SetPasswordChar(allaVelPasswordTextBox, GetPasswordChar(allaVelPasswordTextBox) == 0 ? '●' : '\0');
        SetText(revealButton3, StringsEqualWithComparison(GetControlText(revealButton3), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.p<string>(904270257));
    }

    private void revealButton4_Click(object sender, EventArgs e)
    {
        SetPasswordChar(mideMexClientTextBox, GetPasswordChar(mideMexClientTextBox) == 0 ? '●' : '\0');
        SetPasswordChar(mideMexSecretTextBox, GetPasswordChar(mideMexSecretTextBox) == 0 ? '●' : '\0');
        SetText(revealButton4, StringsEqualWithComparison(GetControlText(revealButton4), Module.r<string>(-452321503), StringComparison.OrdinalIgnoreCase) ? Module.q<string>(1341245699) : Module.s<string>(1618241135));
    }

    private void revealButton5_Click(object sender, EventArgs e)
    {
        SetPasswordChar(talteNoUserIdTextBox, GetPasswordChar(talteNoUserIdTextBox) == 0 ? '●' : '\0');
        SetPasswordChar(talteNoApiKeyTextBox, GetPasswordChar(talteNoApiKeyTextBox) == 0 ? '●' : '\0');
        SetText(revealButton5, StringsEqualWithComparison(GetControlText(revealButton5), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.s<string>(-2053985687) : Module.p<string>(904270257));
    }

    /// <summary>
    /// Splits the test text on the environment newline and drops empty lines, so a trailing blank
    /// line sends nothing. Mode index 0 simulates each line with true and index 1 with false. Any
    /// other index, including -1 when nothing is chosen, sends no lines.
    /// </summary>
    private void sendTestButton_Click(object sender, EventArgs e)
    {
        string[] lines = SplitText(GetControlText(testMessagesTextBox), new string[] { GetNewLine() }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            int mode = GetSelectedIndex(modeComboBox);
            if (mode == 0)
                source.SimulateMessage(line, true);
            else if (mode == 1)
                source.SimulateMessage(line, false);
        }
    }

    /// <summary>
    /// Turns speaking off in settings before clearing the queue and stopping current speech.
    /// </summary>
    private void stopSpeakingButton_Click(object sender, EventArgs e)
    {
        settings.Enabled = false;
        EventSource.ClearQueue();
        EventSource.StopSpeaking();
    }

    /// <summary>
    /// Debounces nickname edits. The timer is created once with a 500 ms interval, then stopped and
    /// restarted on every change with the latest text in its Tag. Typing "Bob" quickly therefore
    /// yields a single tick carrying "Bob" 500 ms after the last keystroke.
    /// </summary>
    private void nicknameBox_TextChanged(object sender, EventArgs e)
    {
        if (nicknameTimer == null)
        {
            nicknameTimer = CreateFormsTimer();
            SetFormsTimerInterval(nicknameTimer, 500);
            AddFormsTimerTick(nicknameTimer, new EventHandler(nicknameTimer_Tick));
        }

        StopTimer(nicknameTimer);
        SetFormsTimerTag(nicknameTimer, GetControlText(sender as TextBox));
        StartFormsTimer(nicknameTimer);
    }

    /// <summary>
    /// Stops the timer after applying the tagged text, so it fires once per pause. The nickname is
    /// only set when a current viewer exists. If the sender is not a Timer, the handler returns
    /// without stopping anything.
    /// </summary>
    private void nicknameTimer_Tick(object sender, EventArgs e)
    {
        WriteConsoleLine(Module.t<string>(1897652004));
        Timer timer = sender as Timer;
        if (timer == null)
            return;

        Viewer viewer = _CurrentViewer();
        if (viewer != null)
            Catalog.SetNickname(viewer, ObjectToString(GetFormsTimerTag(timer)));

        StopTimer(timer);
    }

    private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only a NamedItem selection updates DeviceGuid; a null or other selection leaves the
        // stored device unchanged.
        NamedItem device = GetSelectedItem(outputDeviceComboBox) as NamedItem;
        if (device != null)
            settings.textToSpeech.DeviceGuid = GetDeviceId(device);
    }

    private void refreshDevicesButton_Click(object sender, EventArgs e)
    {
        RefreshRenderDevices(Provider);
    }

    /// <summary>
    /// Needs exactly one selected reward and returns silently otherwise; a selected row that is not
    /// a SpeechListViewItem throws. The new entry goes into the reward's model and gets a matching
    /// ListWeights row. The editors are then reset and settings saved.
    /// </summary>
    private void addWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(rewardListView)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(rewardListView), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.r<string>(-728666953));

        // A failed parse leaves weight at 0. The add button is enabled only after
        // weightedInput_TextChanged confirms the text parses.
        float weight;
        float.TryParse(GetControlText(rewardMessageWeightTextBox), out weight);
        WeightedEntry entry = new WeightedEntry(weight, GetControlText(sayTextBox), IsChecked(rewardMessageEnabledCheck));
        item.Entry.AddMessage(entry);
        AddListViewItem(GetItems(weightedListView), new ListWeights(entry));

        SetText(rewardMessageWeightTextBox, Module.q<string>(1433842613));
        SetText(sayTextBox, string.Empty);
        ClearSelectedListViewItems(GetSelectedItems(weightedListView));
        settings.Save();
    }

    /// <summary>
    /// Returns silently unless exactly one reward and one weighted row are selected. The row is
    /// removed by its index, and the matching model is removed from the reward's entry.
    /// </summary>
    private void removeWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(rewardListView)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(rewardListView), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.s<string>(-841387447));

        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
            return;

        ListWeights weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as ListWeights;
        if (weighted == null)
            throw CreateArgumentException(Module.r<string>(-320545103));

        RemoveItemAt(GetItems(weightedListView), GetIndex(weighted));
        item.Entry.RemoveMessage(weighted.WeightModel);
        settings.Save();
    }

    /// <summary>
    /// Writes the editor values into the selected row's model in place. A weight that fails to
    /// parse becomes 0. ResetWeightCache is called after the weight and enabled flag change, and
    /// before saving.
    /// </summary>
    private void updateWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(rewardListView)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(rewardListView), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.s<string>(-841387447));

        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
            return;

        ListWeights weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as ListWeights;
        if (weighted == null)
            throw CreateArgumentException(Module.p<string>(501285281));

        float weight;
        float.TryParse(GetControlText(rewardMessageWeightTextBox), out weight);
        weighted.WeightModel.Weight = weight;
        weighted.WeightModel.Enabled = IsChecked(rewardMessageEnabledCheck);
        weighted.WeightModel.String = GetControlText(sayTextBox);

        item.Entry.ResetWeightCache();
        settings.Save();
    }

    /// <summary>
    /// Add requires non-empty message text and weight text that parses as a float. Update
    /// additionally requires exactly one weighted row, and reads addButton2's state, so it must be
    /// set after the add button.
    /// </summary>
    private void weightedInput_TextChanged(object sender, EventArgs e)
    {
        float weight;
        SetEnabled(addButton2, !IsTextEmpty(GetControlText(sayTextBox)) && !IsTextEmpty(GetControlText(rewardMessageWeightTextBox)) && float.TryParse(GetControlText(rewardMessageWeightTextBox), out weight));
        SetEnabled(updateRewardMessageButton, GetSelectedCount(GetSelectedItems(weightedListView)) == 1 && IsControlEnabled(addButton2));
    }

    /// <summary>
    /// With anything other than one selected row, update and remove are disabled. With one row, its
    /// weight, enabled flag and text are loaded into the shared editors that the add and update
    /// handlers read.
    /// </summary>
    private void weightedListView_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
        {
            SetEnabled(updateRewardMessageButton, false);
            SetEnabled(removeButton, false);
            return;
        }

        ListWeights weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as ListWeights;
        if (weighted == null)
            throw CreateArgumentException(Module.p<string>(501285281));

        TextBox weightTextBox = rewardMessageWeightTextBox;
        float weight = weighted.WeightModel.Weight;
        SetText(weightTextBox, weight.ToString(Module.p<string>(828497)));
        SetChecked(rewardMessageEnabledCheck, weighted.WeightModel.Enabled);
        SetText(sayTextBox, weighted.WeightModel.String);
        SetEnabled(updateRewardMessageButton, true);
        SetEnabled(removeButton, true);
    }
}

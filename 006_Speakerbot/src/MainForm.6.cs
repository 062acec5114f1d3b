using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void acapelaPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.AcapelaPassword = GetControlText((TextBox)sender);
    }

    private void allaVelUsernameTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.AllaVelUsername = GetControlText((TextBox)sender);
    }

    private void allaVelPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.AllaVelPassword = GetControlText((TextBox)sender);
    }

    private void mideMexClientTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.MideMexClient = GetControlText((TextBox)sender);
    }

    private void mideMexSecretTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.MideMexSecret = GetControlText((TextBox)sender);
    }

    private void talteNoUserIdTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.TalteNoUserId = GetControlText((TextBox)sender);
    }

    private void talteNoApiKeyTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.TalteNoApiKey = GetControlText((TextBox)sender);
    }

    private void numericTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
        if (!char.IsControl(GetKeyChar(e)) && !char.IsDigit(GetKeyChar(e)))
            SetKeyPressHandled(e, true);
    }

    private void mideMexMinimumQualityTextBox_TextChanged(object sender, EventArgs e)
    {
        settings.Speech.MideMexMinimumQuality = ParseInt(GetControlText((TextBox)sender));
    }

    private void addWordButton_Click(object sender, EventArgs e)
    {
        string word = GetControlText(wordTextBox);
        if (IsNullOrEmptyText(word))
            return;

        if (!settings.Words.Contains(word))
        {
            AddListBoxItem(GetListBoxItems(wordListBox), word);
            settings.Words.Add(word);
            settings.Save();
        }

        SetText(wordTextBox, string.Empty);
        SetEnabled(addWordButton, false);
    }

    private void removeWordButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedIndex(wordListBox) < 0)
            return;

        string word = GetSelectedListBoxItem(wordListBox) as string;
        if (IsNullOrEmptyText(word))
            return;

        RemoveListBoxItem(GetListBoxItems(wordListBox), word);
        settings.Words.Remove(word);
        settings.Save();
        SetSelectedListBoxItem(wordListBox, null);
    }

    private void wordListBox_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        removeWordButton_Click(sender, EventArgs.Empty);
    }

    private void wordListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        SetEnabled(removeWordButton, GetSelectedListBoxItem((ListBox)sender) != null);
    }

    private void wordTextBox_TextChanged(object sender, EventArgs e)
    {
        SetEnabled(addWordButton, !IsNullOrEmptyText(GetControlText(wordTextBox)) && !settings.Words.Contains(GetControlText(wordTextBox)));
    }

    private void applyButton_Click(object sender, EventArgs e)
    {
        settings.Save();
        Catalog.Reload();
        deviceRegistry.Apply();
    }

    private void revealButton1_Click(object sender, EventArgs e)
    {
        SetPasswordChar(keyTextBox1, GetPasswordChar(keyTextBox1) == 0 ? '●' : '\0');
        SetPasswordChar(secretTextBox1, GetPasswordChar(secretTextBox1) == 0 ? '●' : '\0');
        SetText(revealButton1, IsSameTextWithComparison(GetControlText(revealButton1), Module.t<string>(-1701636929), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.s<string>(1618241135));
    }

    private void revealButton2_Click(object sender, EventArgs e)
    {
        SetPasswordChar(keyTextBox2, GetPasswordChar(keyTextBox2) == 0 ? '●' : '\0');
        SetPasswordChar(secretTextBox2, GetPasswordChar(secretTextBox2) == 0 ? '●' : '\0');
        SetText(revealButton2, IsSameTextWithComparison(GetControlText(revealButton2), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.p<string>(904270257));
    }

    private void revealButton3_Click(object sender, EventArgs e)
    {
        SetPasswordChar(keyTextBox3, GetPasswordChar(keyTextBox3) == 0 ? '●' : '\0');
        SetPasswordChar(secretTextBox3, GetPasswordChar(secretTextBox3) == 0 ? '●' : '\0');
        SetText(revealButton3, IsSameTextWithComparison(GetControlText(revealButton3), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.p<string>(-150359769) : Module.p<string>(904270257));
    }

    private void revealButton4_Click(object sender, EventArgs e)
    {
        SetPasswordChar(keyTextBox4, GetPasswordChar(keyTextBox4) == 0 ? '●' : '\0');
        SetPasswordChar(secretTextBox4, GetPasswordChar(secretTextBox4) == 0 ? '●' : '\0');
        SetText(revealButton4, IsSameTextWithComparison(GetControlText(revealButton4), Module.r<string>(-452321503), StringComparison.OrdinalIgnoreCase) ? Module.q<string>(1341245699) : Module.s<string>(1618241135));
    }

    private void revealButton5_Click(object sender, EventArgs e)
    {
        SetPasswordChar(keyTextBox5, GetPasswordChar(keyTextBox5) == 0 ? '●' : '\0');
        SetPasswordChar(secretTextBox5, GetPasswordChar(secretTextBox5) == 0 ? '●' : '\0');
        SetText(revealButton5, IsSameTextWithComparison(GetControlText(revealButton5), Module.q<string>(-215930731), StringComparison.OrdinalIgnoreCase) ? Module.s<string>(-2053985687) : Module.p<string>(904270257));
    }

    private void sendTestButton_Click(object sender, EventArgs e)
    {
        string[] lines = SplitText(GetControlText(testMessagesTextBox), new string[] { GetNewLine() }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            int mode = GetSelectedIndex(testSourceComboBox);
            if (mode == 0)
                source.SimulateMessage(line, true);
            else if (mode == 1)
                source.SimulateMessage(line, false);
        }
    }

    private void disconnectButton_Click(object sender, EventArgs e)
    {
        settings.Enabled = false;
        EventSource.StopAll();
        EventSource.Clear();
    }

    private void previewTextBox_TextChanged(object sender, EventArgs e)
    {
        if (refreshTimer2 == null)
        {
            refreshTimer2 = CreateTimerControl();
            SetFormTimerInterval(refreshTimer2, 500);
            BindTimerTick(refreshTimer2, new EventHandler(refreshTimer2_Tick));
        }

        StopTimer(refreshTimer2);
        SetTimerTag(refreshTimer2, GetControlText(sender as TextBox));
        StartTimer(refreshTimer2);
    }

    private void refreshTimer2_Tick(object sender, EventArgs e)
    {
        WriteConsoleText(Module.t<string>(1897652004));
        Timer timer = sender as Timer;
        if (timer == null)
            return;

        Viewer viewer = CreateTestViewer();
        if (viewer != null)
            Catalog.Preview(viewer, ConvertToText(GetTimerTag(timer)));

        StopTimer(timer);
    }

    private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        AudioDeviceInfo device = GetSelectedItem(deviceComboBox) as AudioDeviceInfo;
        if (device != null)
            settings.Speech.DeviceGuid = GetRecordItemId(device);
    }

    private void clearButton_Click(object sender, EventArgs e)
    {
        ClearRecordSet(Provider);
    }

    private void addWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(eventList)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(eventList), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.r<string>(-728666953));

        float weight;
        float.TryParse(GetControlText(nameTextBox4), out weight);
        WeightedEntry entry = new WeightedEntry(weight, GetControlText(sayTextBox), IsChecked(enabledCheckBox));
        item.Entry.Add(entry);
        AddListViewItem(GetItems(weightedListView), new WeightedListItem(entry));

        SetText(nameTextBox4, Module.q<string>(1433842613));
        SetText(sayTextBox, string.Empty);
        ClearSelectedListViewItems(GetSelectedItems(weightedListView));
        settings.Save();
    }

    private void removeWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(eventList)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(eventList), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.s<string>(-841387447));

        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
            return;

        WeightedListItem weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as WeightedListItem;
        if (weighted == null)
            throw CreateArgumentException(Module.r<string>(-320545103));

        RemoveItemAt(GetItems(weightedListView), GetIndex(weighted));
        item.Entry.Remove(weighted.Weighted);
        settings.Save();
    }

    private void updateWeightedButton_Click(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(eventList)) != 1)
            return;

        SpeechListViewItem item = GetSelectedItemAt(GetSelectedItems(eventList), 0) as SpeechListViewItem;
        if (item == null)
            throw CreateArgumentException(Module.s<string>(-841387447));

        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
            return;

        WeightedListItem weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as WeightedListItem;
        if (weighted == null)
            throw CreateArgumentException(Module.p<string>(501285281));

        float weight;
        float.TryParse(GetControlText(nameTextBox4), out weight);
        weighted.Weighted.Weight = weight;
        weighted.Weighted.Enabled = IsChecked(enabledCheckBox);
        weighted.Weighted.String = GetControlText(sayTextBox);

        item.Entry.Recalculate();
        settings.Save();
    }

    private void weightedInput_TextChanged(object sender, EventArgs e)
    {
        float weight;
        SetEnabled(addButton2, !IsNullOrEmptyText(GetControlText(sayTextBox)) && (!IsNullOrEmptyText(GetControlText(nameTextBox4)) || !float.TryParse(GetControlText(nameTextBox4), out weight)));
        SetEnabled(testButton, GetSelectedCount(GetSelectedItems(weightedListView)) == 1 && IsControlEnabled(addButton2));
    }

    private void weightedListView_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (GetSelectedCount(GetSelectedItems(weightedListView)) != 1)
        {
            SetEnabled(testButton, false);
            SetEnabled(removeButton, false);
            return;
        }

        WeightedListItem weighted = GetSelectedItemAt(GetSelectedItems(weightedListView), 0) as WeightedListItem;
        if (weighted == null)
            throw CreateArgumentException(Module.p<string>(501285281));

        TextBox weightTextBox = nameTextBox4;
        float weight = weighted.Weighted.Weight;
        SetText(weightTextBox, weight.ToString(Module.p<string>(828497)));
        SetChecked(enabledCheckBox, weighted.Weighted.Enabled);
        SetText(sayTextBox, weighted.Weighted.String);
        SetEnabled(testButton, true);
        SetEnabled(removeButton, true);
    }
}

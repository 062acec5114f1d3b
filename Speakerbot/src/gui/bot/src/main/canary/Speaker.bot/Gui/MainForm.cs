using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void RemoveQueueEntry_Click(object sender, EventArgs e)
    {
        if (this.printQueueList.SelectedIndex < 0)
        {
            return;
        }

        string entry = this.printQueueList.SelectedItem as string;
        if (string.IsNullOrEmpty(entry))
        {
            return;
        }

        this.printQueueList.Items.Remove(entry);
        this.settings.PrintQueue.Remove(entry);
        this.settings.Save();
        this.printQueueList.SelectedItem = null;
    }

    private void printQueueList_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        this.RemoveQueueEntry_Click(sender, EventArgs.Empty);
    }

    private void printQueueList_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.printCancelButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }

    private void printCopiesTextBox_TextChanged(object sender, EventArgs e)
    {
        this.printStartButton.Enabled = !string.IsNullOrEmpty(this.printCopiesTextBox.Text)
            && !this.settings.PrintQueue.Contains(this.printCopiesTextBox.Text);
    }

    private void SaveSettings_Click(object sender, EventArgs e)
    {
        this.settings.Save();
        this.catalog.Reload();
        this.helpers.Refresh();
    }

    private void DisableButton_Click(object sender, EventArgs e)
    {
        this.settings.Enabled = false;
        this.botState.Stop();
        this.botState.ClearQueue();
    }

    private void previewTextBox_TextChanged(object sender, EventArgs e)
    {
        if (this.uiTimer == null)
        {
            this.uiTimer = new Timer();
            this.uiTimer.Interval = 500;
            this.uiTimer.Tick += new EventHandler(this.PreviewTimer_Tick);
        }
        else
        {
            this.uiTimer.Stop();
        }

        this.uiTimer.Tag = (sender as TextBox).Text;
        this.uiTimer.Start();
    }

    private void PreviewTimer_Tick(object sender, EventArgs e)
    {
        Console.WriteLine("");
        Timer timer = sender as Timer;
        if (timer == null)
        {
            return;
        }

        Chatter chatter = this.CreatePreviewChatter();
        if (chatter != null)
        {
            this.catalog.Speak(chatter, timer.Tag.ToString());
        }

        timer.Stop();
    }

    private void themeCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        DeviceInfo device = this.themeCombo.SelectedValue as DeviceInfo;
        if (device == null)
        {
            return;
        }

        this.settings.Audio.DeviceGuid = GetProfileId(device);
    }

    private void RefreshProfiles_Click(object sender, EventArgs e)
    {
        RefreshProfiles(this.entryProvider);
    }

    private void AddWeight_Click(object sender, EventArgs e)
    {
        if (this.pageList.SelectedItems.Count != 1)
        {
            return;
        }

        CharacterListItem item = this.pageList.SelectedItems[0] as CharacterListItem;
        if (item == null)
        {
            throw new ArgumentException("");
        }

        float weight;
        float.TryParse(this.cacheValueTextBox.Text, out weight);
        WeightedSetting setting = new WeightedSetting(weight, this.cacheKeyTextBox.Text, this.cacheEnabledCheckBox.Checked);
        item.Model.AddWeight(setting);

        this.cacheList.Items.Add(new WeightListItem(setting));
        this.cacheValueTextBox.Text = "";
        this.cacheKeyTextBox.Text = string.Empty;
        this.cacheList.SelectedItems.Clear();
        this.settings.Save();
    }

    private void RemoveWeight_Click(object sender, EventArgs e)
    {
        if (this.pageList.SelectedItems.Count != 1)
        {
            return;
        }

        CharacterListItem item = this.pageList.SelectedItems[0] as CharacterListItem;
        if (item == null)
        {
            throw new ArgumentException("");
        }

        if (this.cacheList.SelectedItems.Count != 1)
        {
            return;
        }

        WeightListItem weightItem = this.cacheList.SelectedItems[0] as WeightListItem;
        if (weightItem == null)
        {
            throw new ArgumentException("");
        }

        item.Model.RemoveWeight(weightItem.WeightModel);
        this.cacheList.Items.RemoveAt(weightItem.Index);
        this.settings.Save();
    }

    private void UpdateWeight_Click(object sender, EventArgs e)
    {
        if (this.pageList.SelectedItems.Count != 1)
        {
            return;
        }

        CharacterListItem item = this.pageList.SelectedItems[0] as CharacterListItem;
        if (item == null)
        {
            throw new ArgumentException("");
        }

        if (this.cacheList.SelectedItems.Count != 1)
        {
            return;
        }

        WeightListItem weightItem = this.cacheList.SelectedItems[0] as WeightListItem;
        if (weightItem == null)
        {
            throw new ArgumentException("");
        }

        float weight;
        float.TryParse(this.cacheValueTextBox.Text, out weight);
        weightItem.WeightModel.Weight = weight;
        weightItem.WeightModel.Enabled = this.cacheEnabledCheckBox.Checked;
        weightItem.WeightModel.String = this.cacheKeyTextBox.Text;

        item.Model.UpdateWeights();
        this.settings.Save();
    }

    private void WeightInput_TextChanged(object sender, EventArgs e)
    {
        float weight;
        this.cacheRefreshButton.Enabled = !string.IsNullOrEmpty(this.cacheKeyTextBox.Text)
            && (!string.IsNullOrEmpty(this.cacheValueTextBox.Text) && float.TryParse(this.cacheValueTextBox.Text, out weight));
        this.cacheSaveButton.Enabled = this.cacheList.SelectedItems.Count == 1 && this.cacheRefreshButton.Enabled;
    }

    private void cacheList_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.cacheList.SelectedItems.Count != 1)
        {
            this.cacheSaveButton.Enabled = false;
            this.cacheClearButton.Enabled = false;
            return;
        }

        WeightListItem weightItem = this.cacheList.SelectedItems[0] as WeightListItem;
        if (weightItem == null)
        {
            throw new ArgumentException("");
        }

        this.cacheValueTextBox.Text = weightItem.WeightModel.Weight.ToString("");
        this.cacheEnabledCheckBox.Checked = weightItem.WeightModel.Enabled;
        this.cacheKeyTextBox.Text = weightItem.WeightModel.String;

        this.cacheSaveButton.Enabled = true;
        this.cacheClearButton.Enabled = true;
    }

    private void LoadVoiceProfiles()
    {
        this.sessions.Add(new ModelWrapper() { Name = "", Id = null });

        foreach (VoiceProfile profile in this.settings.VoiceProfiles)
        {
            this.sessions.Add(new ModelWrapper(profile));
        }

        int index = this.sessions.ToList().FindIndex(this.IsIgnoredVoice);

        this.deviceSelector.BindingContext = new BindingContext();
        this.deviceSelector.DataSource = this.sessions;
        this.deviceSelector.SelectedIndex = index;
    }

    private void deviceSelector_SelectedIndexChanged(object sender, EventArgs e)
    {
        NullableIdCheck check = new NullableIdCheck();
        object selected = this.deviceSelector.SelectedValue;
        check.Target = selected as ModelWrapper;
        if (check.Target == null)
        {
            throw new ArgumentException("");
        }

        this.settings.IgnoredVoicesProfile = check.Target.Id;
        this.profileNameTextBox.Text = !check.Target.Id.HasValue ? string.Empty : check.Target.Name;

        this.configReader = this.settings.VoiceProfiles.FirstOrDefault(check.IsIdMatch);
        this.profileVoicesBox.Enabled = check.Target.Id.HasValue;
        this.selectedVoicesBox.Enabled = check.Target.Id.HasValue;
        this.availableVoicesBox.Enabled = check.Target.Id.HasValue;
        this.removeProfileButton.Enabled = check.Target.Id.HasValue;
        this.voiceRulesBox.Enabled = check.Target.Id.HasValue;

        this.RefreshVoiceLists();

        this.botState.SetProfile(this.configReader);
    }

    private void profileNameTextBox_TextChanged(object sender, EventArgs e)
    {
        this.disconnectButton2.Enabled = !string.IsNullOrEmpty(this.profileNameTextBox.Text);
    }

    private void AddProfile_Click(object sender, EventArgs e)
    {
        NameFilter filter = new NameFilter();
        filter.Name = this.profileNameTextBox.Text.Trim();

        if (this.settings.VoiceProfiles.Any(filter.Matches))
        {
            this.disconnectButton2.Enabled = false;
            return;
        }

        VoiceProfile profile = new VoiceProfile();
        profile.Id = Guid.NewGuid();
        profile.Name = filter.Name;
        this.settings.VoiceProfiles.Add(profile);

        ModelWrapper wrapper = new ModelWrapper(profile);
        this.sessions.Add(wrapper);
        this.deviceSelector.SelectedItem = wrapper;
    }
}

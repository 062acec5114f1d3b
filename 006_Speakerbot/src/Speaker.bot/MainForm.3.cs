using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPreviewTimerTick(object thing, EventArgs eventArgs)
    {
        Console.WriteLine(nameof(OnPreviewTimerTick));
        
        if (!(thing is System.Windows.Forms.Timer timer)) return;
        
        var viewer = this._Kf2ka63zoDAMcO3wJZ6kwiWh2XC();
        if (viewer != null)
        {
            this.voiceCatalog.SetDisplayName(viewer, timer.Tag.ToString());
        }

        timer.Stop();
    }

    private void OnPreviewTextChanged(object sender, EventArgs e)
    {
        if (this.previewTimer == null)
        {
            this.previewTimer = new System.Windows.Forms.Timer { Interval = 500 };
            this.previewTimer.Tick += OnPreviewTimerTick;
        }
        this.previewTimer.Stop();
        this.previewTimer.Tag = (sender as TextBox).Text;
        this.previewTimer.Start();
    }

    private void OnAudioDeviceSelectionChanged(object sender, EventArgs e)
    {
        if (!(this.audioDeviceComboBox.SelectedItem is AudioDevice mmDevice))
        {
            return;
        }

        this.settings.TextToSpeech.DeviceGuid = mmDevice.DeviceGuid;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnSaveVoiceOptionClick(object sender, EventArgs e)
    {
        if (this.itemList.SelectedItems.Count != 1)
        {
            return;
        }
        
        var voice = this.itemList.SelectedItems[0] as VoiceListItem;
        
        if (voice == null)
        {
            throw new InvalidOperationException(Module.s<string>(-1173755483));
        }
        float.TryParse(this.idTextBox.Text, out var weight);
        var option = new WeightRecord(weight, this.nameTextBox2.Text, this.enabledCheckBox3.Checked);

        voice.Model._Xe9OUc3bWWHe23RaXoCjE15y2KL(option);

        this.messageListView.Items.Add(new WeightedTextListItem(option));
        this.idTextBox.Text = Module.q<string>(-1457101266);
        this.nameTextBox2.Text = string.Empty;
        this.messageListView.SelectedItems.Clear();
        this.settings.Save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnRemoveVoiceOptionClick(object sender, EventArgs e)
    {
        if (this.itemList.SelectedItems.Count != 1)
        {
            return;
        }

        var voice = (this.itemList.SelectedItems[0] as VoiceListItem) ?? throw new InvalidOperationException(Module.p<string>(836143647));

        if (this.messageListView.SelectedItems.Count != 1)
        {
            return;
        }

        var option = this.messageListView.SelectedItems[0] as WeightedTextListItem;
        
        if (option == null)
        {
            throw new InvalidOperationException(Module.s<string>(-1355112352));
        }

        this.messageListView.Items.RemoveAt(option.Index);
        
        voice.Model._XW6V6YClOfSPBEoTWm0SIz2B6KK(option.Source);
     
        this.settings.Save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnUpdateVoiceOptionClick(object sender, EventArgs e)
    {
        if (this.itemList.SelectedItems.Count != 1)
        {
            return;
        }

        var voice = (this.itemList.SelectedItems[0] as VoiceListItem) ?? throw new InvalidOperationException(Module.s<string>(-1173755483));
        
        if (this.messageListView.SelectedItems.Count != 1)
        {
            return;
        }

        var option = (this.messageListView.SelectedItems[0] as WeightedTextListItem) ?? throw new InvalidOperationException(Module.q<string>(-625687911));

        float.TryParse(this.idTextBox.Text, out var weight);
        option.Source.Weight = weight;
        option.Source.Enabled = this.enabledCheckBox3.Checked;
        option.Source.String = this.nameTextBox2.Text;

        voice.Model._uQjoOtpEakGgQzU4OmWCJeucyi4();

        this.settings.Save();
    }

    private void UpdateSaveVoiceOptionButtonState(object sender, EventArgs e)
    {
        this.addButton2.Enabled = !string.IsNullOrWhiteSpace(this.nameTextBox2.Text) && (!string.IsNullOrWhiteSpace(this.idTextBox.Text) && float.TryParse(this.idTextBox.Text, out _));
        this.deleteButton.Enabled = this.messageListView.SelectedItems.Count == 1 && this.addButton2.Enabled;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadVoiceOptionIntoFields(object sender, EventArgs e)
    {
        if (this.messageListView.SelectedItems.Count != 1)
        {
            this.deleteButton.Enabled = false;
            this.clearButton.Enabled = false;
            
            return;
        }
        
        var option = (this.messageListView.SelectedItems[0] as WeightedTextListItem) ?? throw new InvalidOperationException(Module.t<string>(224211128));
        
        this.idTextBox.Text = option.Source.Weight.ToString(Module.s<string>(400797331));
        this.enabledCheckBox3.Checked = option.Source.Enabled;
        this.nameTextBox2.Text = option.Source.String;

        this.deleteButton.Enabled = true;
        this.clearButton.Enabled = true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnDeviceSelectionChanged(object sender, EventArgs e)
    {
        var selection = new DeviceSelection();
        selection.Owner = (this.channelComboBox.SelectedItem as ItemViewModel) ?? throw new InvalidOperationException(Module.s<string>(1435408015));

        this.settings.IgnoredVoicesProfile = selection.Owner.Id;

        this.deviceNameTextBox.Text = !selection.Owner.Id.HasValue ? string.Empty : selection.Owner.Name;
        
        this.selectedVoice = this.settings.IgnoredVoicesProfiles.FirstOrDefault(selection.Matches);

        this.availableVoicesListBox.Enabled = selection.Owner.Id.HasValue;
        this._0unsun1pfEUf0KXSc7armY9hYg.Enabled = selection.Owner.Id.HasValue;
        this.ignoredList.Enabled = selection.Owner.Id.HasValue;
        this.availableList.Enabled = selection.Owner.Id.HasValue;
        
        this.appEvents.ApplyVoiceProfile(this.selectedVoice);

        this.forgetDeviceButton.Enabled = selection.Owner.Id.HasValue;
        this.RefreshLists2();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddIgnoredVoice(object sender, EventArgs eventArgs)
    {
        var ignoredVoice = this.ignoredVoiceTextBox.Text;

        if (string.IsNullOrWhiteSpace(ignoredVoice))
        {
            return;
        }
        
        if (!this.settings.AllowedEmotes.Contains(ignoredVoice))
        {
            this.ignoredVoicesListBox.Items.Add(ignoredVoice);
            this.settings.AllowedEmotes.Add(ignoredVoice);
            this.settings.Save();
        }
        
        this.ignoredVoiceTextBox.Text = string.Empty;
        this.ignoreButton.Enabled = false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RemoveIgnoredVoice(object sender, EventArgs eventArgs)
    {
        var selected = this.ignoredVoicesListBox.SelectedIndex;

        if (selected < 0)
        {
            return;
        }

        var ignoredVoice = this.ignoredVoicesListBox.SelectedItem as string;

        if (string.IsNullOrWhiteSpace(ignoredVoice))
        {
            return;
        }

        this.ignoredVoicesListBox.Items.Remove(ignoredVoice);
        this.settings.AllowedEmotes.Remove(ignoredVoice);
        this.settings.Save();
        this.ignoredVoicesListBox.SelectedItem = null;
    }

    private void OnIgnoredVoiceMouseDoubleClick(object sender, MouseEventArgs e)
    {
        this.RemoveIgnoredVoice(sender, EventArgs.Empty);
    }

    private void UpdateRemoveIgnoredButtonState(object sender, EventArgs e)
    {
        this.removeIgnoredButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulateVoiceLists()
    {
        int index;

        this.presetItems.Add(new ItemViewModel { Name = Module.p<string>(-700288659), Id = null });

        foreach (var data in this.settings.IgnoredVoicesProfiles)
        {
            var profile = new ItemViewModel(data);
            this.presetItems.Add(profile);                
        }

        index = this.presetItems.ToList().FindIndex(this._NrSfnFBTxZXJmDh9q15LERPWaq);
        
        this.channelComboBox.BindingContext = new BindingContext();
        this.channelComboBox.DataSource = this.presetItems;
        this.channelComboBox.SelectedIndex = index;
    }

    private void UpdateClearButtonState(object sender, EventArgs e)
    {
        this.addButton3.Enabled = !string.IsNullOrWhiteSpace(this.deviceNameTextBox.Text);
    }

    private void OnRefreshSpeechEngineClick(object sender, EventArgs e)
    {
        this.pages.Refresh();
    }
    
    private void UpdateIgnoreButtonState(object sender, EventArgs e)
    {
        this.ignoreButton.Enabled = 
            !string.IsNullOrWhiteSpace(this.ignoredVoiceTextBox.Text) && 
            !this.settings.AllowedEmotes.Contains(this.ignoredVoiceTextBox.Text);
    }

    private void ReloadVoices(object sender, EventArgs e)
    {
        this.settings.Save();
        this.voiceCatalog.SaveCache();
        this.speechService.Save();
    }

    private void RefreshAfterVoiceChange(object sender, EventArgs e)
    {
        this.settings.Enabled = false;
        this.appEvents._Qz87kOfCbceV0L7ASSTX5UZdh4E();
        this.appEvents._LuScNy1jsOqEFt8prvaFLCqeURIA();
    }
}

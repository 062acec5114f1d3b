/*
 * Event handlers on the main form that edit the shared settings object and persist it. They cover
 * a delayed nickname update for the current viewer, output-device choice, adding, updating and
 * removing weighted messages on a selected reward, choosing an ignored-voices profile, and keeping
 * the allowed-emote list. Most handlers read the form's controls, change either settings or an
 * entry's message list, mirror the change in a list view, and then call settings.Save.
 * Button-state handlers enable actions as text and selections change, but the click handlers still
 * recheck selection counts themselves. OnDeviceSelectionChanged throws unless profileComboBox
 * holds an AudioDeviceLocalViewModel, and PopulateVoiceLists supplies these by binding the profile
 * list.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPreviewTimerTick(object thing, EventArgs eventArgs)
    {
        Console.WriteLine(nameof(OnPreviewTimerTick));
        
        // The timer's Tag carries the text captured at the last keystroke, so only a WinForms
        // Timer is useful here.
        if (!(thing is System.Windows.Forms.Timer timer)) return;
        
        var viewer = this._CurrentViewer();
        // With no current viewer the captured text is dropped, but the timer is still stopped
        // below.
        if (viewer != null)
        {
            this.Catalog.SetNickname(viewer, timer.Tag.ToString());
        }

        // Stopping makes each countdown fire once; without it the same nickname would be rewritten
        // every 500 ms.
        timer.Stop();
    }

    private void OnPreviewTextChanged(object sender, EventArgs e)
    {
        // One timer is created lazily and reused for every later edit.
        if (this.nicknameTimer == null)
        {
            this.nicknameTimer = new System.Windows.Forms.Timer { Interval = 500 };
            this.nicknameTimer.Tick += OnPreviewTimerTick;
        }
        // Stop then Start restarts the 500 ms countdown, so typing "Bob" quickly gives one
        // SetNickname call with "Bob", 500 ms after the last key, instead of three calls.
        this.nicknameTimer.Stop();
        this.nicknameTimer.Tag = (sender as TextBox).Text;
        this.nicknameTimer.Start();
    }

    private void OnAudioDeviceSelectionChanged(object sender, EventArgs e)
    {
        // No selection, or an item of another type, leaves the stored device unchanged; this
        // handler does not save settings.
        if (!(this.outputDeviceComboBox.SelectedItem is NamedItem mmDevice))
        {
            return;
        }

        this.settings.textToSpeech.DeviceGuid = mmDevice.Id;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnSaveVoiceOptionClick(object sender, EventArgs e)
    {
        // Exactly one reward must be selected; zero or several selections do nothing.
        if (this.rewardListView.SelectedItems.Count != 1)
        {
            return;
        }
        
        var voice = this.rewardListView.SelectedItems[0] as SpeechListViewItem;
        
        if (voice == null)
        {
            throw new InvalidOperationException(Module.s<string>(-1173755483));
        }
        // The parse result is ignored, so text that fails to parse gives weight 0;
        // UpdateSaveVoiceOptionButtonState normally keeps the button disabled in that case.
        float.TryParse(this.rewardMessageWeightTextBox.Text, out var weight);
        var option = new WeightedEntry(weight, this.sayTextBox.Text, this.rewardMessageEnabledCheck.Checked);

        // The entry's model is changed first, then the list view gets a matching row, and the
        // input fields are cleared for the next message.
        voice.Entry.AddMessage(option);

        this.weightedListView.Items.Add(new ListWeights(option));
        this.rewardMessageWeightTextBox.Text = Module.q<string>(-1457101266);
        this.sayTextBox.Text = string.Empty;
        this.weightedListView.SelectedItems.Clear();
        this.settings.Save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnRemoveVoiceOptionClick(object sender, EventArgs e)
    {
        if (this.rewardListView.SelectedItems.Count != 1)
        {
            return;
        }

        var voice = (this.rewardListView.SelectedItems[0] as SpeechListViewItem) ?? throw new InvalidOperationException(Module.p<string>(836143647));

        if (this.weightedListView.SelectedItems.Count != 1)
        {
            return;
        }

        var option = this.weightedListView.SelectedItems[0] as ListWeights;
        
        if (option == null)
        {
            throw new InvalidOperationException(Module.s<string>(-1355112352));
        }

        // The row is removed by its own index, and the model is removed by reference to the same
        // WeightModel the row holds.
        this.weightedListView.Items.RemoveAt(option.Index);
        
        voice.Entry.RemoveMessage(option.WeightModel);
     
        this.settings.Save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnUpdateVoiceOptionClick(object sender, EventArgs e)
    {
        if (this.rewardListView.SelectedItems.Count != 1)
        {
            return;
        }

        var voice = (this.rewardListView.SelectedItems[0] as SpeechListViewItem) ?? throw new InvalidOperationException(Module.s<string>(-1173755483));
        
        if (this.weightedListView.SelectedItems.Count != 1)
        {
            return;
        }

        var option = (this.weightedListView.SelectedItems[0] as ListWeights) ?? throw new InvalidOperationException(Module.q<string>(-625687911));

        // As in the add handler, unparseable weight text becomes 0.
        float.TryParse(this.rewardMessageWeightTextBox.Text, out var weight);
        // Fields are written straight into the selected row's model, so no new object is created
        // or added.
        option.WeightModel.Weight = weight;
        option.WeightModel.Enabled = this.rewardMessageEnabledCheck.Checked;
        option.WeightModel.String = this.sayTextBox.Text;

        voice.Entry.ResetWeightCache();

        this.settings.Save();
    }

    private void UpdateSaveVoiceOptionButtonState(object sender, EventArgs e)
    {
        // Add needs non-blank say text and a weight that parses as a float; "abc" or blank weight
        // disables it.
        this.addButton2.Enabled = !string.IsNullOrWhiteSpace(this.sayTextBox.Text) && (!string.IsNullOrWhiteSpace(this.rewardMessageWeightTextBox.Text) && float.TryParse(this.rewardMessageWeightTextBox.Text, out _));
        // Update additionally needs exactly one weighted option selected.
        this.updateRewardMessageButton.Enabled = this.weightedListView.SelectedItems.Count == 1 && this.addButton2.Enabled;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadVoiceOptionIntoFields(object sender, EventArgs e)
    {
        // Any selection count other than one disables update and remove, and leaves the fields as
        // they were.
        if (this.weightedListView.SelectedItems.Count != 1)
        {
            this.updateRewardMessageButton.Enabled = false;
            this.removeButton.Enabled = false;
            
            return;
        }
        
        var option = (this.weightedListView.SelectedItems[0] as ListWeights) ?? throw new InvalidOperationException(Module.t<string>(224211128));
        
        this.rewardMessageWeightTextBox.Text = option.WeightModel.Weight.ToString(Module.s<string>(400797331));
        this.rewardMessageEnabledCheck.Checked = option.WeightModel.Enabled;
        this.sayTextBox.Text = option.WeightModel.String;

        this.updateRewardMessageButton.Enabled = true;
        this.removeButton.Enabled = true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnDeviceSelectionChanged(object sender, EventArgs e)
    {
        var selection = (this.profileComboBox.SelectedItem as AudioDeviceLocalViewModel) ?? throw new InvalidOperationException(Module.s<string>(1435408015));

        // The first list entry has a null Id, so choosing it stores null as the profile.
        this.settings.IgnoredVoicesProfile = selection.Id;

        this.nameTextBox2.Text = !selection.Id.HasValue ? string.Empty : selection.DisplayName;
        
        // selectedProfile is null when no stored profile has a matching Id.
        this.selectedProfile = this.settings.ignoredVoicesProfiles.FirstOrDefault(profile => profile.Id == selection.Id);

        // The voice boxes and the delete button are usable only when a real profile with an Id is
        // chosen.
        this.availableVoicesBox.Enabled = selection.Id.HasValue;
        this.includedVoicesBox.Enabled = selection.Id.HasValue;
        this.ignoredVoicesBox.Enabled = selection.Id.HasValue;
        this.candidateVoicesBox.Enabled = selection.Id.HasValue;
        
        // The profile is applied to the event source before the voice lists are refreshed.
        this.EventSource.ApplyVoiceProfile(this.selectedProfile);

        this.deleteProfileButton.Enabled = selection.Id.HasValue;
        this.RefreshVoiceLists();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddAllowedEmote(object sender, EventArgs eventArgs)
    {
        var ignoredVoice = this.allowedEmoteTextBox.Text;

        if (string.IsNullOrWhiteSpace(ignoredVoice))
        {
            return;
        }
        
        // Text already in the list is not added a second time, but the input is still cleared.
        if (!this.settings.allowedEmotes.Contains(ignoredVoice))
        {
            this.allowedEmotesListBox.Items.Add(ignoredVoice);
            this.settings.allowedEmotes.Add(ignoredVoice);
            this.settings.Save();
        }
        
        this.allowedEmoteTextBox.Text = string.Empty;
        this.addEmoteButton.Enabled = false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RemoveAllowedEmote(object sender, EventArgs eventArgs)
    {
        var selected = this.allowedEmotesListBox.SelectedIndex;

        // SelectedIndex is -1 when nothing is selected.
        if (selected < 0)
        {
            return;
        }

        var ignoredVoice = this.allowedEmotesListBox.SelectedItem as string;

        if (string.IsNullOrWhiteSpace(ignoredVoice))
        {
            return;
        }

        // Removal is by value, so the list box and the settings list each lose their first
        // matching entry.
        this.allowedEmotesListBox.Items.Remove(ignoredVoice);
        this.settings.allowedEmotes.Remove(ignoredVoice);
        this.settings.Save();
        this.allowedEmotesListBox.SelectedItem = null;
    }

    private void OnAllowedEmoteMouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Double-clicking reuses the remove handler on whatever item is selected.
        this.RemoveAllowedEmote(sender, EventArgs.Empty);
    }

    private void UpdateRemoveEmoteButtonState(object sender, EventArgs e)
    {
        this.removeEmoteButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulateVoiceLists()
    {
        int index;

        // A null-Id entry goes first so the combo box can show "no profile".
        this.profiles.Add(new AudioDeviceLocalViewModel { DisplayName = Module.p<string>(-700288659), Id = null });

        foreach (var data in this.settings.ignoredVoicesProfiles)
        {
            var profile = new AudioDeviceLocalViewModel(data);
            this.profiles.Add(profile);                
        }

        // FindIndex returns -1 when no profile matches, which leaves the combo box with no
        // selection.
        index = this.profiles.ToList().FindIndex(this.IsIgnoredVoice);
        
        // A fresh BindingContext keeps this combo box's current position separate from other
        // controls bound to the same list.
        this.profileComboBox.BindingContext = new BindingContext();
        this.profileComboBox.DataSource = this.profiles;
        this.profileComboBox.SelectedIndex = index;
    }

    private void UpdateClearButtonState(object sender, EventArgs e)
    {
        this.addProfileButton.Enabled = !string.IsNullOrWhiteSpace(this.nameTextBox2.Text);
    }

    private void OnRefreshSpeechEngineClick(object sender, EventArgs e)
    {
        this.EventSource.ConnectEngines();
    }
    
    private void UpdateAddEmoteButtonState(object sender, EventArgs e)
    {
        // Enabled only for non-blank text that is not already an allowed emote.
        this.addEmoteButton.Enabled = 
            !string.IsNullOrWhiteSpace(this.allowedEmoteTextBox.Text) && 
            !this.settings.allowedEmotes.Contains(this.allowedEmoteTextBox.Text);
    }

    private void ReloadVoices(object sender, EventArgs e)
    {
        // Settings, catalog state and device registry are saved in turn.
        this.settings.Save();
        this.Catalog.SaveState();
        this.deviceRegistry.Save();
    }

    private void RefreshAfterVoiceChange(object sender, EventArgs e)
    {
        // Speech is disabled in settings, the pending queue is cleared and current speech is
        // stopped.
        this.settings.Enabled = false;
        this.EventSource.ClearQueue();
        this.EventSource.StopSpeaking();
    }
}

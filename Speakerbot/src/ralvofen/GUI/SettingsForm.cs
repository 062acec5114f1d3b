/*
 * Handlers for a settings form that copy text-box values into settings.Tts and keep the voice-name
 * list box in step with settings.VoiceNames, saving after each list change. Paired toggle buttons
 * show or mask two credential boxes at once and swap their own label. Text edits for the selected
 * viewer are held back by one shared timer, which applies only the latest text once typing pauses.
 * Weighted entries of the selected voice item are added, edited and removed in both the model and
 * the entry list view, with a save after each change.
 */
using System.Windows.Forms;

public partial class MainForm2 : Form
{
  #region Client Connection 
  private void OnMideMexClientChanged(object sender, System.EventArgs e)
  {
    settings.Tts.MideMexClient = ((TextBox)sender).Text;
  }
  private void OnMideMexSecretChanged(object sender, System.EventArgs e)
  {
    settings.Tts.MideMexSecret = ((TextBox)sender).Text;
  }
  private void OnTalteNoUserIdChanged(object sender, System.EventArgs e)
  {
    settings.Tts.TalteNoUserId = ((TextBox)sender).Text;
  }
  private void OnTalteNoApiKeyChanged(object sender, System.EventArgs e)
  {
    settings.Tts.TalteNoApiKey = ((TextBox)sender).Text;
  }
  private void OnNumericKeyPress(object sender, KeyPressEventArgs e)
  {
    // Marking the key as handled drops the character, so only digits and control keys such as
    // Backspace reach the box: typing '7' goes through, while '.' or '-' is dropped.
    if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) e.Handled = true;
  }

  private void OnMinimumQualityChanged(object sender, System.EventArgs e)
  {
    // On a failed parse, for example an empty box, the previous minimum quality is kept.
    if (float.TryParse(((TextBox)sender).Text, out var quality))
      settings.Tts.MideMexMinimumQuality = quality;
  }

  private void OnAddVoiceClick(object sender, System.EventArgs e)
  {
    var FieldText = voiceComboBox.Text;
    if (string.IsNullOrEmpty(FieldText))
      return;
    // A name already in the list is not added again, but the box is still cleared and the add
    // button disabled below.
    if (!settings.VoiceNames.Contains(FieldText))
    {
      voiceListBox.Items.Add(FieldText);
      settings.VoiceNames.Add(FieldText);
      settings.Save();
    }
    voiceComboBox.Text = string.Empty;
    addVoiceButton.Enabled = false;
  }

  private void RemoveSelectedVoice(object sender, System.EventArgs e)
  {
    // Returns early when nothing is selected or the selected item is not a non-empty string.
    if (voiceListBox.SelectedIndex < 0) return;
    var FieldText = voiceListBox.SelectedItem as string;
    if (string.IsNullOrEmpty(FieldText)) return;
    // Removes the name from both the list box and settings.VoiceNames, then saves, so the two stay
    // in step.
    voiceListBox.Items.Remove(FieldText);
    settings.VoiceNames.Remove(FieldText);
    settings.Save();
    voiceListBox.SelectedItem = null;
  }

  private void OnRemoveVoiceMouseClick(object sender, MouseEventArgs e)
  {
    // Adapts the mouse-click signature to the shared removal handler.
    RemoveSelectedVoice(sender, System.EventArgs.Empty);
  }

  private void OnVoiceListSelectedIndexChanged(object sender, System.EventArgs e)
  {
    removeVoiceButton.Enabled = ((ListBox)sender).SelectedItem != null;
  }

  private void UpdateAddButtonState(object sender, System.EventArgs e)
  {
    // Uses the same two checks as OnAddVoiceClick, so the button is enabled only for a non-empty
    // name that is not yet in the list.
    addVoiceButton.Enabled = !string.IsNullOrEmpty(voiceComboBox.Text) && !settings.VoiceNames.Contains(voiceComboBox.Text);
  }

  #endregion
  private void OnApplyClick(object sender, System.EventArgs e)
  {
    // Saves first, then reloads the catalog and the device registry.
    settings.Save();
    catalog.Reload();
    deviceRegistry.Reload();
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void MaskAndNormalizeCredentials(object sender, System.EventArgs e)
  {
    // A PasswordChar of '\0' shows plain text, so each box flips between visible and masked. Each
    // box flips on its own, so the two stay matched only if they start the same.
    credentialsIdBox.PasswordChar = credentialsIdBox.PasswordChar == '\0' ? '●' : '\0';
    credentialsSecretBox.PasswordChar = credentialsSecretBox.PasswordChar == '\0' ? '●' : '\0';
    // The label is compared ignoring case: if it equals the first string it becomes the second,
    // and any other text becomes the first.
    credentialsToggleButton.Text = string.Equals(credentialsToggleButton.Text, Module.q<string>(1026679528), System.StringComparison.OrdinalIgnoreCase) ? Module.q<string>(-681778690) : Module.q<string>(1026679528);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void MaskAndNormalizeApiKey(object sender, System.EventArgs e)
  {
    apiKeyIdBox.PasswordChar = apiKeyIdBox.PasswordChar == '\0' ? '●' : '\0';
    apiKeySecretBox.PasswordChar = apiKeySecretBox.PasswordChar == '\0' ? '●' : '\0';
    apiKeyToggleButton.Text = string.Equals(apiKeyToggleButton.Text, Module.r<string>(1414929587), System.StringComparison.OrdinalIgnoreCase) ? Module.t<string>(1816693731) : Module.r<string>(1414929587);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void MaskAndNormalizeUserId(object sender, System.EventArgs e)
  {
    userIdBox.PasswordChar = userIdBox.PasswordChar == '\0' ? '●' : '\0';
    userKeyBox.PasswordChar = userKeyBox.PasswordChar == '\0' ? '●' : '\0';
    userIdToggleButton.Text = string.Equals(userIdToggleButton.Text, Module.r<string>(1414929587), System.StringComparison.OrdinalIgnoreCase) ? Module.t<string>(1816693731) : Module.r<string>(1414929587);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void MaskAndNormalizeEndpoint(object sender, System.EventArgs e)
  {
    MideMexClientBox.PasswordChar = MideMexClientBox.PasswordChar == '\0' ? '●' : '\0';
    MideMexSecretBox.PasswordChar = MideMexSecretBox.PasswordChar == '\0' ? '●' : '\0';
    mideMexToggleButton.Text = string.Equals(mideMexToggleButton.Text, Module.s<string>(10628064), System.StringComparison.OrdinalIgnoreCase) ? Module.s<string>(1097786906) : Module.s<string>(10628064);
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void MaskAndNormalizeSecret(object sender, System.EventArgs e)
  {
    MonsterUserIdBox.PasswordChar = MonsterUserIdBox.PasswordChar == '\0' ? '●' : '\0';
    MonsterApiKeyBox.PasswordChar = MonsterApiKeyBox.PasswordChar == '\0' ? '●' : '\0';
    monsterToggleButton.Text = string.Equals(monsterToggleButton.Text, Module.q<string>(1026679528), System.StringComparison.OrdinalIgnoreCase) ? Module.q<string>(-681778690) : Module.s<string>(10628064);
  }

  private void ImportVoiceList(object sender, System.EventArgs e)
  {
    // Input is split on Environment.NewLine and blank lines are dropped. Each remaining line is
    // imported with false for mode 0 and true for mode 1, and any other index, such as -1 when
    // nothing is selected, imports nothing.
    string[] Properties = importTextBox.Text.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
    for (int PropertyIndex = 0; PropertyIndex < Properties.Length; PropertyIndex++)
    {
      var Property = Properties[PropertyIndex];
      var Condition = importModeComboBox.SelectedIndex;
      if (Condition == 0)
        connectionClient.Import(Property, false);
      else if (Condition == 1)
        connectionClient.Import(Property, true);
    }
  }
  private void OnFormClosingCleanup(object sender, System.EventArgs e)
  {
    // Disables settings, then stops catalog2 before disposing it.
    settings.Enabled = false;
    catalog2.Stop();
    catalog2.Dispose();
  }
  private void EnsureStatusTimer(object sender, System.EventArgs e)
  {
    // The timer is created and its Tick handler attached only once, so later edits do not stack
    // handlers.
    if (refreshTimer == null)
    {
      refreshTimer = new Timer();
      refreshTimer.Interval = 500;
      refreshTimer.Tick += new System.EventHandler(OnStatusTimerTick);
    }
    // Restarting on every edit means a tick comes only 500 ms after the last change, with Tag
    // holding the newest text.
    refreshTimer.Stop();
    refreshTimer.Tag = (sender as TextBox).Text;
    refreshTimer.Start();
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnStatusTimerTick(object sender, System.EventArgs e)
  {
    // Applies the stored text to the selected viewer, if any, then stops the timer so each burst
    // of typing causes one update.
    LogWriter.Log(Module.s<string>(388604135));

    var T = sender as Timer;
    if (T == null)
      return;
    var viewer = GetSelectedViewer();
    if (viewer != null)
      catalog.UpdateViewerText(viewer, T.Tag as string);
    T.Stop();
  }
  private void OnDeviceGuidChanged(object sender, System.EventArgs e)
  {
    var device = deviceComboBox.SelectedItem as AudioDeviceSource;
    // A null or non-device selection leaves the saved device guid unchanged.
    if (device == null) return;
    settings.Tts.DeviceGuid = device.DeviceGuid;
  }
  private void OnRefreshClick(object sender, System.EventArgs e)
  {
    voiceSource.Refresh();
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnAddEntryClick(object sender, System.EventArgs e)
  {
    // Acts only when exactly one event item is selected.
    if (eventList.SelectedItems.Count != 1)
      return;
    var voice = eventList.SelectedItems[0] as VoiceItem;
    if (voice == null) throw new System.InvalidOperationException(Module.p<string>(1823837864));
    // If parsing fails, TryParse sets Weight to 0, so an entry is still added with weight 0.
    float.TryParse(inputTextBox.Text, out var Weight);
    var entry = new EntryData(Weight, nameBox.Text, enabledCheck.Checked);
    // The entry is added to the voice model and wrapped in a list item that shares the same
    // EntryData.
    voice.Entries.Add(entry);
    eventsListView.Items.Add(new WeightListItem(entry));
    inputTextBox.Text = Module.q<string>(-389152447);
    nameBox.Text = string.Empty;
    // Clears the entry selection after resetting the inputs, then saves.
    eventsListView.SelectedItems.Clear();
    settings.Save();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnRemoveEntryClick(object sender, System.EventArgs e)
  {
    if (eventList.SelectedItems.Count != 1)
      return;
    var voice = eventList.SelectedItems[0] as VoiceItem;
    if (voice == null) throw new System.InvalidOperationException(Module.s<string>(-1584838663));
    // Both an event item and an entry row must be singly selected before anything is removed.
    if (eventsListView.SelectedItems.Count != 1)
      return;
    var entry = eventsListView.SelectedItems[0] as WeightListItem;
    if (entry == null) throw new System.InvalidOperationException(Module.r<string>(1390901859));
    // Removes the row at its own index, then removes the same model object from the voice's
    // entries.
    eventsListView.Items.RemoveAt(entry.Index);
    voice.Entries.Remove(entry.Model);
    settings.Save();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnEntryEdited(object sender, System.EventArgs e)
  {
    if (eventList.SelectedItems.Count != 1)
      return;
    var voice = eventList.SelectedItems[0] as VoiceItem;
    if (voice == null) throw new System.InvalidOperationException(Module.r<string>(-1890843180));
    if (eventsListView.SelectedItems.Count != 1)
      return;
    var entry = eventsListView.SelectedItems[0] as WeightListItem;
    if (entry == null) throw new System.InvalidOperationException(Module.t<string>(754458709));
    // As when adding, a weight that fails to parse becomes 0.
    float.TryParse(inputTextBox.Text, out var Weight);
    entry.Model.Weight = Weight;
    entry.Model.Enabled = enabledCheck.Checked;
    entry.Model.String = nameBox.Text;
    // The entry's fields are changed in place, so the collection is refreshed before saving.
    voice.Entries.Refresh();
    settings.Save();
  }

  private void UpdateValidationState(object sender, System.EventArgs e)
  {
    removeButton2.Enabled = !string.IsNullOrEmpty(nameBox.Text) && (!string.IsNullOrEmpty(inputTextBox.Text) || !float.TryParse(inputTextBox.Text, out var Weight));
    // Delete is enabled only when exactly one entry row is selected and removeButton2 is also
    // enabled.
    deleteButton.Enabled = eventsListView.SelectedItems.Count == 1 && removeButton2.Enabled;
  }
}

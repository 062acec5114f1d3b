/*
 * Handles the main window's channel-point reward and event-alert settings. Selecting a single
 * reward in rewardListView loads its messages, voice and flags into the editor controls, and the
 * handlers below write each later edit back into that reward's Entry. Removing a reward drops it
 * from settings.channelPoints.Rewards and from the list, then saves. BindControls2 fills the event
 * tree, binds the alert check boxes and minimum boxes to settings.events, and wires the handlers
 * that change the default event voice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Speaker.bot;

public partial class MainForm : Form
{
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnRewardItemSelected(object sender, ListViewItemSelectionChangedEventArgs e)
  {
    // The message editor is reset before the selection count is checked, so clearing or widening
    // the selection leaves it empty with its add, update and remove buttons disabled.
    rewardMessageWeightTextBox.Text = Module.q<string>(1433842613);
    rewardMessageEnabledCheck.Checked = false;
    sayTextBox.Text = string.Empty;
    addButton2.Enabled = false;
    updateRewardMessageButton.Enabled = false;
    removeButton.Enabled = false;

    // The event also fires for deselection, so zero or several selected rewards disable the
    // reward-level controls and stop here.
    if (rewardListView.SelectedItems.Count != 1)
    {
      removeRewardButton.Enabled = false;
      sayInputCheck.Enabled = false;
      rewardIgnoredCheck.Enabled = false;
      rewardIgnoredCheck.Checked = false;
      sayInputCheck.Checked = false;
      return;
    }

    var p = e.Item as SpeechListViewItem;
    if (p == null)
    {
      throw new ArgumentException(Module.q<string>(-1303948253));
    }

    // Each old row is detached before the list is cleared and refilled with the new reward's
    // messages.
    foreach (ListWeights item in weightedListView.Items)
    {
      item.Detach();
    }

    // One ListWeights row is built per message in the reward's entry, and the rows are added in a
    // single AddRange call.
    var items = new List<ListViewItem>();
    foreach (var entry in p.Entry.Messages)
    {
      items.Add(new ListWeights(entry));
    }

    weightedListView.Items.Clear();
    weightedListView.Items.AddRange(items.ToArray());

    // FindIndex returns -1 when no speaker's device matches the entry's Voice, and index -1 leaves
    // the combo with no selection; if the second of three speakers matches, index 1 is selected.
    rewardVoiceCombo.SelectedIndex = speakerItems.ToList().FindIndex(a => a.SnapshotAudioDevice == p.Entry.Voice);
    removeRewardButton.Enabled = true;
    rewardIgnoredCheck.Checked = p.Entry.Ignored;
    sayInputCheck.Checked = p.Entry.SayInput;
    sayInputCheck.Enabled = true;
    rewardIgnoredCheck.Enabled = true;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnVoiceChanged(object sender, EventArgs e)
  {
    // Edits apply only when exactly one reward is selected, the same rule that enables these
    // controls.
    if (rewardListView.SelectedItems.Count != 1) return;

    var p = rewardListView.SelectedItems[0] as SpeechListViewItem;
    if (p == null)
    {
      throw new ArgumentException(Module.q<string>(-1303948253));
    }

    var comboBox = (ComboBox)sender;
    // An empty combo selection leaves the entry's voice as it was.
    if (comboBox.SelectedItem == null)
    {
      return;
    }

    var voice = comboBox.SelectedItem as SelectedSpeakerSettings;
    if (voice == null)
    {
      throw new ArgumentException(Module.r<string>(-767355316));
    }

    p.Entry.Voice = voice.SnapshotAudioDevice;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnRemoveReward(object sender, EventArgs e)
  {
    if (rewardListView.SelectedItems.Count != 1) return;
    var p = rewardListView.SelectedItems[0] as SpeechListViewItem;
    if (p == null)
    {
      throw new ArgumentException(Module.p<string>(-1053801529));
    }

    // The reward leaves the settings collection before its list row goes, and Save runs last so
    // the stored rewards match the list.
    settings.channelPoints.Rewards.Remove(p.Entry);
    p.UnsubscribeSpeaker();
    // p.Index is read before the removal, while the row is still in the list.
    rewardListView.Items.RemoveAt(p.Index);
    settings.Save();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnRewardIgnoredChanged(object sender, EventArgs e)
  {
    if (rewardListView.SelectedItems.Count != 1) return;

    var p = rewardListView.SelectedItems[0] as SpeechListViewItem;
    if (p == null)
    {
      throw new ArgumentException(Module.p<string>(-1053801529));
    }

    // Only the in-memory entry changes here.
    p.Entry.Ignored = rewardIgnoredCheck.Checked;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnSayInputChanged(object sender, EventArgs e)
  {
    if (rewardListView.SelectedItems.Count != 1) return;

    var p = rewardListView.SelectedItems[0] as SpeechListViewItem;
    if (p == null)
    {
      throw new ArgumentException(Module.t<string>(29727833));
    }

    // Unlike the ignored flag, this change is saved at once.
    p.Entry.SayInput = sayInputCheck.Checked;
    settings.Save();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void BindControls2()
  {
    enableCheck.Checked = settings.events.Speak;
    // Click, not CheckedChanged, is used, so the assignment above does not run the handler; only a
    // user click does.
    enableCheck.Click += new EventHandler(OnSpeakCheckChanged);

    // The tree gets one node per EventString value, with Host left out.
    var eventsToIgnore = Enum.GetValues(typeof(Speaker.bot.Enums.EventString)).Cast<Speaker.bot.Enums.EventString>().ToList();
    eventsToIgnore.Remove(Speaker.bot.Enums.EventString.Host);
    var eventNodes = eventsToIgnore.Select(a => new EventTreeNode(a)).ToArray();
    eventTree.Nodes.AddRange(eventNodes);
    SelectVoiceById(voiceCombo, settings.events.Voice);
    voiceCombo.KeyDown += new KeyEventHandler(OnComboKeyDown);

    voiceCombo.DropDown += new EventHandler(AdjustDropDownWidth);
    // SelectionChangeCommitted is raised only by user choice, so the selection made by
    // SelectVoiceById above does not overwrite settings.events.Voice.
    voiceCombo.SelectionChangeCommitted += new EventHandler(OnVoiceCommitted);
    // Each binding writes the control's value into the settings object as soon as the control's
    // property changes, with formatting turned off.
    followsCheck.DataBindings.Add(Module.p<string>(665407232), settings.events, Module.r<string>(-141945183), false, DataSourceUpdateMode.OnPropertyChanged);
    subscriptionsCheck.DataBindings.Add(Module.q<string>(1663020656), settings.events, Module.p<string>(1796484450), false, DataSourceUpdateMode.OnPropertyChanged);
    giftBombsCheck.DataBindings.Add(Module.s<string>(-1024325640), settings.events, Module.p<string>(-381407463), false, DataSourceUpdateMode.OnPropertyChanged);
    raidsCheck.DataBindings.Add(Module.t<string>(30267912), settings.events, Module.q<string>(-749136670), false, DataSourceUpdateMode.OnPropertyChanged);
    raidMinRaidersBox.DataBindings.Add(Module.s<string>(-25998907), settings.events, Module.p<string>(-985169668), false, DataSourceUpdateMode.OnPropertyChanged);
    bitsCheck.DataBindings.Add(Module.p<string>(665407232), settings.events, Module.p<string>(520328179), false, DataSourceUpdateMode.OnPropertyChanged);
    cheerMinBitsBox.DataBindings.Add(Module.r<string>(-794989861), settings.events, Module.q<string>(1561163748), false, DataSourceUpdateMode.OnPropertyChanged);
    donationsCheck.DataBindings.Add(Module.t<string>(30267912), settings.events, Module.r<string>(444776587), false, DataSourceUpdateMode.OnPropertyChanged);
    donationMinAmountBox.DataBindings.Add(Module.t<string>(-549914123), settings.events, Module.r<string>(-1392765449), false, DataSourceUpdateMode.OnPropertyChanged);
    hypeTrainCheck.DataBindings.Add(Module.p<string>(665407232), settings.events, nameof(AlertSettings.HypeTrain), false, DataSourceUpdateMode.OnPropertyChanged);
    merchandiseCheck.DataBindings.Add(Module.s<string>(-1024325640), settings.events, Module.p<string>(-961723675), false, DataSourceUpdateMode.OnPropertyChanged);
    channelPointsCheck.DataBindings.Add(Module.s<string>(-1024325640), settings.events, Module.q<string>(74978588), false, DataSourceUpdateMode.OnPropertyChanged);
    // This binding targets settings.channelPoints rather than settings.events.
    speakGenericRewardsCheck.DataBindings.Add(Module.t<string>(30267912), settings.channelPoints, Module.r<string>(-1414873085), false, DataSourceUpdateMode.OnPropertyChanged);
    communityGoalsCheck.DataBindings.Add(Module.t<string>(30267912), settings.events, Module.q<string>(-1935152517), false, DataSourceUpdateMode.OnPropertyChanged);

    // The handler runs when a key is released over the event list.
    eventStringsListView.KeyUp += new KeyEventHandler(OnEventListKeyDown);
    eventTree.AfterSelect += new TreeViewEventHandler(OnEventNodeSelected);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void OnVoiceCommitted(object sender, EventArgs e)
  {
    // The cast throws if the handler is wired to anything other than a ComboBox.
    var comboBox = (ComboBox)sender;
    if (comboBox.SelectedItem == null)
    {
      return;
    }

    var voice = comboBox.SelectedItem as SelectedSpeakerSettings;
    if (voice == null)
    {
      throw new ArgumentException(Module.p<string>(-236328410));
    }

    // The chosen speaker's device snapshot becomes the default voice for event alerts.
    settings.events.Voice = voice.SnapshotAudioDevice;
  }
}

/*
 * Windows Forms handlers that manage speech profiles through deviceRegistry, driven by the single
 * selected ProfileListItem in sourceList. Selecting a profile fills targetList with its voices and
 * builds voiceTreeView from the settings, rewards and users that use it. Other handlers assign an
 * audio device, delete, copy, create or rename a profile, using searchBox2 as the name source.
 * Most handlers do nothing unless exactly one item is selected, and throw if that item is not a
 * ProfileListItem. Picking a voice in targetList loads its pitch, rate, volume and name into the
 * editor controls.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void RebuildVoiceTree(object sender, EventArgs e)
	{
		VoiceSelection selection = new VoiceSelection();
		// With no selection or several selected, only the voice list is emptied and apply
		// disabled; the tree and sourceCombo keep their earlier contents.
		if (sourceList.SelectedItems.Count != 1)
		{
			targetList.Items.Clear();
			applyButton.Enabled = false;
			return;
		}
		selection.ProfileItem = sourceList.SelectedItems[0] as ProfileListItem;
		if (selection.ProfileItem == null)
		{
			throw new Exception(Module.p<string>(-627625194));
		}
		targetList.Items.Clear();
		targetList.BeginUpdate();
		foreach (PlaybackSettings voice in selection.ProfileItem.Profile.Voices)
		{
			targetList.Items.Add(new SummaryListItem(voice));
		}
		targetList.EndUpdate();
		searchBox2.Text = selection.ProfileItem.Profile.Name;
		applyButton.Enabled = true;
		voiceTreeView.BeginUpdate();
		voiceTreeView.Nodes.Clear();
		selection.SelectedVoiceId = selection.ProfileItem.Profile.Id;
		Guid? voiceId = settings.DefaultVoice;
		// Each matching global voice setting adds its own top-level node, so a profile used as
		// default, highlight and events voice gets three nodes.
		if (voiceId == selection.SelectedVoiceId)
		{
			voiceTreeView.Nodes.Add(Module.t<string>(-1901128846));
		}
		voiceId = settings.HighlightVoice;
		if (voiceId == selection.SelectedVoiceId)
		{
			voiceTreeView.Nodes.Add(Module.p<string>(-2001575765));
		}
		voiceId = settings.Events.Voice;
		if (voiceId == selection.SelectedVoiceId)
		{
			voiceTreeView.Nodes.Add(Module.r<string>(1860194786));
		}
		// Each group node is added only when it has children, so categories that never use this
		// profile stay hidden.
		TreeNode commandsNode = new TreeNode(Module.q<string>(-2015854123));
		commandsNode.Nodes.AddRange(settings.CommandSettings.Commands.Where(selection.IsVoiceSelected).Select(DelegateCache.Instance.GetCommandNode).ToArray());
		if (commandsNode.Nodes.Count > 0)
		{
			voiceTreeView.Nodes.Add(commandsNode);
		}
		TreeNode rewardsNode = new TreeNode(Module.q<string>(1230898752));
		rewardsNode.Nodes.AddRange(settings.Twitch.Rewards.Where(selection.IsVoiceTargetSelected).Select(DelegateCache.Instance.GetNameNode).ToArray());
		if (rewardsNode.Nodes.Count > 0)
		{
			voiceTreeView.Nodes.Add(rewardsNode);
		}
		TreeNode usersNode = new TreeNode(Module.q<string>(-1478130385));
		usersNode.Nodes.AddRange(catalog.GetUsers().Where(selection.IsParticipantVoiceSelected).Select(DelegateCache.Instance.GetNamedNode).ToArray());
		if (usersNode.Nodes.Count > 0)
		{
			voiceTreeView.Nodes.Add(usersNode);
		}
		// A single placeholder node is shown when nothing references the profile.
		if (voiceTreeView.Nodes.Count == 0)
		{
			voiceTreeView.Nodes.Add(Module.t<string>(1106641135));
		}
		voiceTreeView.ExpandAll();
		voiceTreeView.EndUpdate();
		// FindIndex returns -1 when no pending voice matches, and setting SelectedIndex to -1
		// leaves sourceCombo with no selection.
		int index = pendingVoices.FindIndex(new Predicate<AudioDeviceSource>(selection.HasAudioDeviceChanged));
		sourceCombo.SelectedIndex = index;
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void LoadSelectedVoiceGroup(object sender, EventArgs e)
	{
		ProfileListItem item;
		AudioDeviceSource source;
		if (sourceList.SelectedItems.Count != 1)
		{
			return;
		}
		item = sourceList.SelectedItems[0] as ProfileListItem;
		if (item == null)
		{
			throw new Exception(Module.q<string>(-2111141127));
		}
		source = sourceCombo.SelectedItem as AudioDeviceSource;
		// With nothing chosen in sourceCombo, no device is assigned.
		if (source == null)
		{
			return;
		}
		deviceRegistry.AssignDevice(item.Profile, source.Id);
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void SyncVoiceGroupSelection(object sender, EventArgs e)
	{
		ProfileListItem item;
		if (sourceList.SelectedItems.Count != 1)
		{
			return;
		}
		item = sourceList.SelectedItems[0] as ProfileListItem;
		if (item == null)
		{
			throw new Exception(Module.t<string>(1064234424));
		}
		// The profile is removed from the registry first, then its list item is removed.
		deviceRegistry.DeleteProfile(item.Profile);
		sourceList.SelectedItems.Clear();
		sourceList.Items.Remove(item);
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void CopyVoiceGroup(object sender, EventArgs e)
	{
		ProfileListItem item;
		string name;
		int copyNumber;
		SpeechProfile profile;
		if (sourceList.SelectedItems.Count != 1)
		{
			return;
		}
		item = sourceList.SelectedItems[0] as ProfileListItem;
		if (item == null)
		{
			throw new Exception(Module.r<string>(-699966182));
		}
		// The first candidate is the original name plus a fixed suffix; if that is taken, the
		// counter is incremented before use, so later tries format the name with 2, then 3, and so
		// on until ProfileExists returns false.
		name = string.Concat(item.Profile.Name, Module.r<string>(-1462698283));
		copyNumber = 1;
		while (deviceRegistry.ProfileExists(name))
		{
			name = string.Format(Module.s<string>(-1302700901), item.Profile.Name, copyNumber = copyNumber + 1);
		}
		profile = deviceRegistry.CreateProfile(name);
		// Voices are copied one at a time into the new profile; sourceList is not updated here.
		foreach (PlaybackSettings voice in item.Profile.Voices)
		{
			deviceRegistry.AddVoice(profile, voice);
		}
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void EnableVoiceButtons(object sender, EventArgs e)
	{
		bool exists = deviceRegistry.ProfileExists(searchBox2.Text);
		if (sourceList.SelectedItems.Count == 1)
		{
			bool sameName;
			ProfileListItem item = sourceList.SelectedItems[0] as ProfileListItem;
			if (item == null)
			{
				throw new Exception(Module.t<string>(1064234424));
			}
			sameName = item.Profile.Name == searchBox2.Text;
			// Save is disabled only when the box still holds this profile's own existing name.
			// Text matching a different existing profile leaves sameName false, so save stays
			// enabled.
			saveButton2.Enabled = !(sameName & exists);
		}
		// Create depends only on whether the typed name is taken and is updated even when no
		// single profile is selected.
		createButton.Enabled = !exists;
	}

	private void ShowVoiceDetails(object sender, EventArgs e)
	{
		// No existence check is made here; duplicate names are only guarded by createButton's
		// enabled state.
		deviceRegistry.CreateProfile(searchBox2.Text);
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void ClearVoiceSelection(object sender, EventArgs e)
	{
		ProfileListItem item;
		if (sourceList.SelectedItems.Count != 1)
		{
			return;
		}
		item = sourceList.SelectedItems[0] as ProfileListItem;
		if (item == null)
		{
			throw new Exception(Module.p<string>(-627625194));
		}
		deviceRegistry.RenameProfile(item.Profile, searchBox2.Text);
		// Both buttons stay disabled until EnableVoiceButtons runs again.
		saveButton2.Enabled = false;
		createButton.Enabled = false;
	}

	private void OnVoiceListRightClick(object sender, MouseEventArgs e)
	{
		SummaryListItem item;
		if (e.Button == MouseButtons.Right && sourceList.SelectedItems.Count == 1)
		{
			// The hit test is done on targetList, although the selection check is on sourceList.
			ListViewHitTestInfo hitInfo = targetList.HitTest(e.X, e.Y);
			renameMenuItem.Enabled = false;
			removeMenuItem.Enabled = true;
			item = hitInfo.Item as SummaryListItem;
			// When the click misses a voice item, rename stays disabled and Tag keeps whatever it
			// held before.
			if (item != null)
			{
				voiceContextMenu.Tag = item;
				renameMenuItem.Enabled = true;
			}
			voiceContextMenu.Show(Cursor.Position);
		}
	}

	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void ShowVoiceStatistics(object sender, EventArgs e)
	{
		SummaryListItem item;
		int index;
		if (targetList.SelectedItems.Count != 1)
		{
			return;
		}
		item = targetList.SelectedItems[0] as SummaryListItem;
		if (item == null)
		{
			throw new Exception(Module.s<string>(435373506));
		}
		hostTextBox.Text = item.Data.Pitch.ToString();
		nameTextBox2.Text = item.Data.Rate.ToString();
		// Volume is scaled to a whole percentage, e.g. 0.75 becomes 75; the cast truncates, and a
		// TrackBar throws if the value falls outside its Minimum–Maximum range.
		volumeTrack.Value = (int)(item.Data.Volume * 100f);
		// FindStringExact returns -1 when no entry matches, which clears the combo's selection.
		index = profileComboBox.FindStringExact(item.Data.Name);
		profileComboBox.SelectedIndex = index;
	}
}

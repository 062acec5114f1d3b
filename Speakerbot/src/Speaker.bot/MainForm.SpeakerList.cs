/*
 * Handles the speaker page of the main form. Selecting exactly one entry in deviceListView loads
 * that speaker's voices, name and audio device into the editors, and builds UsageTree from every
 * setting whose voice matches the speaker's Id. The other handlers read the same single selected
 * DeviceListItem and pass edits (audio device, rename, delete, duplicate, add) to deviceRegistry.
 * Each handler does nothing unless exactly one speaker is selected, and throws if that selection
 * is not a DeviceListItem.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void DeviceList_SelectedIndexChanged(object sender, EventArgs e)
	{
		DefaultsContext context = new DefaultsContext();
		// With zero or several speakers selected, only the voice list and add-voice button are
		// reset; the name box, usage tree and device combo keep their previous contents.
		if (deviceListView.SelectedItems.Count != 1)
		{
			speakerVoicesListView.Items.Clear();
			addVoiceToSpeakerButton.Enabled = false;
			return;
		}

		context.Audio = deviceListView.SelectedItems[0] as DeviceListItem;
		if (context.Audio == null)
		{
			throw CreateArgumentException(Module.t<string>(-80367705));
		}

		speakerVoicesListView.Items.Clear();
		// BeginUpdate and EndUpdate stop the list redrawing after every added voice.
		speakerVoicesListView.BeginUpdate();
		foreach (VoicePreset voice in context.Audio.Device.Voices)
		{
			speakerVoicesListView.Items.Add(new MeasureListViewItem(voice));
		}
		speakerVoicesListView.EndUpdate();
		speakerNameTextBox.Text = context.Audio.Device.Name;
		addVoiceToSpeakerButton.Enabled = true;

		UsageTree.BeginUpdate();
		UsageTree.Nodes.Clear();
		// The Id is stored on context before the comparisons below and before context's methods
		// are passed to Where as filters.
		context.DefaultVoice = context.Audio.Device.Id;

		if (settings.DefaultVoice == context.DefaultVoice)
		{
			UsageTree.Nodes.Add(Module.s<string>(398136717));
		}
		if (settings.HighlightVoice == context.DefaultVoice)
		{
			UsageTree.Nodes.Add(Module.q<string>(-1991482382));
		}
		if (settings.events.Voice == context.DefaultVoice)
		{
			UsageTree.Nodes.Add(Module.t<string>(-1821453889));
		}

		// Each group node is built first and added to the tree only if it received children, so
		// empty groups never appear.
		TreeNode commandsNode = new TreeNode(Module.p<string>(643667357));
		commandsNode.Nodes.AddRange(settings.customCommands.Commands
			.Where(context.IsDefaultVoice)
			.Select(DelegateCache.Instance.CreateCommandNode)
			.ToArray());
		if (commandsNode.Nodes.Count > 0)
		{
			UsageTree.Nodes.Add(commandsNode);
		}

		TreeNode rewardsNode = new TreeNode(Module.r<string>(-280987324));
		rewardsNode.Nodes.AddRange(settings.channelPoints.Rewards
			.Where(context.IsDefaultStatus)
			.Select(DelegateCache.Instance.CreateCharacterNode)
			.ToArray());
		if (rewardsNode.Nodes.Count > 0)
		{
			UsageTree.Nodes.Add(rewardsNode);
		}

		TreeNode viewersNode = new TreeNode(Module.p<string>(-2061539569));
		viewersNode.Nodes.AddRange(Catalog.GetAllViewers()
			.Where(context.IsDefaultMember)
			.Select(DelegateCache.Instance.CreateViewerNode)
			.ToArray());
		if (viewersNode.Nodes.Count > 0)
		{
			UsageTree.Nodes.Add(viewersNode);
		}

		// If no setting, command, reward or viewer matched, a single placeholder node is shown so
		// the tree is not blank.
		if (UsageTree.Nodes.Count == 0)
		{
			UsageTree.Nodes.Add(Module.s<string>(-1030282424));
		}
		UsageTree.ExpandAll();
		UsageTree.EndUpdate();

		// FindIndex returns -1 when no filtered device matches, and setting SelectedIndex to -1
		// leaves the combo with no selection.
		int index = filteredVoices.FindIndex(context.MatchesAudioDevice);
		speakerDeviceCombo.SelectedIndex = index;
	}

	/// <summary>
	/// SelectionChangeCommitted fires only on a user choice, so assigning SelectedIndex when a
	/// speaker is selected does not write back to the registry.
	/// </summary>
	private void SpeakerDeviceCombo_SelectionChangeCommitted(object sender, EventArgs e)
	{
		if (deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.t<string>(-80367705));
		}

		NamedItem audioDevice = speakerDeviceCombo.SelectedItem as NamedItem;
		// A selected item that is not a NamedItem is ignored rather than stored.
		if (audioDevice != null)
		{
			deviceRegistry.SetSpeakerAudioDevice(item.Device, GetDeviceId(audioDevice));
		}
	}

	private void DeleteDeviceButton_Click(object sender, EventArgs e)
	{
		if (deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.q<string>(395210717));
		}

		deviceRegistry.RemoveSpeaker(item.Device);
		// The selection is cleared before the row is removed, so no selected item still refers to
		// the deleted speaker.
		deviceListView.SelectedItems.Clear();
		deviceListView.Items.Remove(item);
	}

	private void DuplicateDeviceButton_Click(object sender, EventArgs e)
	{
		if (deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.r<string>(1584189257));
		}

		string name = item.Device.Name + Module.p<string>(-1610671748);
		// The counter is incremented before use, so the first retry formats the name with 2, the
		// next with 3, and so on until the registry has no speaker by that name.
		int counter = 1;
		while (deviceRegistry.ContainsSpeakerName(name))
		{
			name = string.Format(Module.q<string>(720844257), item.Device.Name, ++counter);
		}

		DeviceModel copy = deviceRegistry.AddSpeaker(name);
		// Every voice preset of the source speaker is added to the copy.
		foreach (VoicePreset voice in item.Device.Voices)
		{
			deviceRegistry.AddVoice(copy, voice);
		}
	}

	private void SpeakerNameTextBox_TextChanged(object sender, EventArgs e)
	{
		bool exists = deviceRegistry.ContainsSpeakerName(speakerNameTextBox.Text);
		if (deviceListView.SelectedItems.Count == 1)
		{
			DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
			if (item == null)
			{
				throw CreateArgumentException(Module.p<string>(-1312698311));
			}

			bool sameName = StringsEqual(item.Device.Name, speakerNameTextBox.Text);
			// Rename is disabled only when the text equals the current name and that name is
			// registered.
			renameSpeakerButton.Enabled = !(sameName & exists);
		}
		// Add is allowed only for a name the registry does not already contain.
		addSpeakerButton.Enabled = !exists;
	}

	private void AddSpeakerButton_Click(object sender, EventArgs e)
	{
		deviceRegistry.AddSpeaker(speakerNameTextBox.Text);
	}

	private void RenameSpeakerButton_Click(object sender, EventArgs e)
	{
		if (deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.r<string>(1584189257));
		}

		deviceRegistry.RenameSpeaker(item.Device, speakerNameTextBox.Text);
		// Both buttons are disabled after the rename until the text changes again.
		renameSpeakerButton.Enabled = false;
		addSpeakerButton.Enabled = false;
	}

	private void SpeakerVoicesListView_MouseDown(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right || deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		ListViewHitTestInfo hit = speakerVoicesListView.HitTest(e.X, e.Y);
		// Remove-all is always offered; remove-one appears only when the click hit a voice row,
		// whose item is kept in the menu's Tag.
		removeSpeakerVoiceMenuItem.Visible = false;
		removeAllSpeakerVoicesMenuItem.Visible = true;
		MeasureListViewItem item = hit.Item as MeasureListViewItem;
		if (item != null)
		{
			speakerVoicesMenu.Tag = item;
			removeSpeakerVoiceMenuItem.Visible = true;
		}
		speakerVoicesMenu.Show(Cursor.Position);
	}

	private void SpeakerVoicesListView_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (speakerVoicesListView.SelectedItems.Count != 1)
		{
			return;
		}

		MeasureListViewItem item = speakerVoicesListView.SelectedItems[0] as MeasureListViewItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.t<string>(965040116));
		}

		pitchTextBox.Text = item.Measure.Pitch.ToString(System.Globalization.CultureInfo.InvariantCulture);
		rateTextBox.Text = item.Measure.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture);
		// Volume is scaled to the slider's integer range and truncated: 0.755 gives 75.
		volumeSlider.Value = (int)(item.Measure.Volume * 100f);
		int presetIndex = FindComboBoxString(speakerVoiceCombo, item.Measure.Name);
		speakerVoiceCombo.SelectedIndex = presetIndex;
	}

	private void SpeakerVoicesListView_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Delete)
		{
			// Only the Delete key triggers removal of the selected voice.
			RemoveSelectedSpeakerVoice();
		}
	}
}

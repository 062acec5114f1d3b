using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void DeviceList_SelectedIndexChanged(object sender, EventArgs e)
	{
		DefaultsContext context = new DefaultsContext();
		if (deviceListView.SelectedItems.Count != 1)
		{
			RewardList.Items.Clear();
			ResetButton.Enabled = false;
			return;
		}

		context.Audio = deviceListView.SelectedItems[0] as DeviceListItem;
		if (context.Audio == null)
		{
			throw CreateArgumentException(Module.t<string>(-80367705));
		}

		RewardList.Items.Clear();
		RewardList.BeginUpdate();
		foreach (VoicePreset voice in context.Audio.Device.Voices)
		{
			RewardList.Items.Add(new MeasureListViewItem(voice));
		}
		RewardList.EndUpdate();
		SearchBox.Text = context.Audio.Device.Name;
		ResetButton.Enabled = true;

		UsageTree.BeginUpdate();
		UsageTree.Nodes.Clear();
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

		if (UsageTree.Nodes.Count == 0)
		{
			UsageTree.Nodes.Add(Module.s<string>(-1030282424));
		}
		UsageTree.ExpandAll();
		UsageTree.EndUpdate();

		int index = filteredVoices.FindIndex(context.MatchesAudioDevice);
		VoiceCombo.SelectedIndex = index;
	}

	private void VoiceCombo_SelectionChangeCommitted(object sender, EventArgs e)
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

		NamedItem audioDevice = VoiceCombo.SelectedItem as NamedItem;
		if (audioDevice != null)
		{
			deviceRegistry.SetSpeakerAudioDevice(item.Device, GetProfileId(audioDevice));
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
		int counter = 1;
		while (deviceRegistry.ContainsSpeakerName(name))
		{
			name = string.Format(Module.q<string>(720844257), item.Device.Name, ++counter);
		}

		DeviceModel copy = deviceRegistry.AddSpeaker(name);
		foreach (VoicePreset voice in item.Device.Voices)
		{
			deviceRegistry.AddVoice(copy, voice);
		}
	}

	private void SearchBox_TextChanged(object sender, EventArgs e)
	{
		bool exists = deviceRegistry.ContainsSpeakerName(SearchBox.Text);
		if (deviceListView.SelectedItems.Count == 1)
		{
			DeviceListItem item = deviceListView.SelectedItems[0] as DeviceListItem;
			if (item == null)
			{
				throw CreateArgumentException(Module.p<string>(-1312698311));
			}

			bool sameName = StringsEqual(item.Device.Name, SearchBox.Text);
			SaveButton.Enabled = !(sameName & exists);
		}
		ApplyButton.Enabled = !exists;
	}

	private void ApplyButton_Click(object sender, EventArgs e)
	{
		deviceRegistry.AddSpeaker(SearchBox.Text);
	}

	private void SaveButton_Click(object sender, EventArgs e)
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

		deviceRegistry.RenameSpeaker(item.Device, SearchBox.Text);
		SaveButton.Enabled = false;
		ApplyButton.Enabled = false;
	}

	private void RewardList_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right || deviceListView.SelectedItems.Count != 1)
		{
			return;
		}

		ListViewHitTestInfo hit = RewardList.HitTest(e.X, e.Y);
		SortMenuItem.Visible = false;
		DeleteMenuItem.Visible = true;
		MeasureListViewItem item = hit.Item as MeasureListViewItem;
		if (item != null)
		{
			RewardListMenu.Tag = item;
			SortMenuItem.Visible = true;
		}
		RewardListMenu.Show(Cursor.Position);
	}

	private void RewardList_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (RewardList.SelectedItems.Count != 1)
		{
			return;
		}

		MeasureListViewItem item = RewardList.SelectedItems[0] as MeasureListViewItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.t<string>(965040116));
		}

		nameTextBox3.Text = item.Measure.Pitch.ToString(System.Globalization.CultureInfo.InvariantCulture);
		addressTextBox.Text = item.Measure.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture);
		SpeedSlider.Value = (int)(item.Measure.Volume * 100f);
		int presetIndex = FindComboBoxString(PresetCombo, item.Measure.Name);
		PresetCombo.SelectedIndex = presetIndex;
	}

	private void DeviceList_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Delete)
		{
			RefreshDeviceList();
		}
	}
}

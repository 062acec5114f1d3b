using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void DeviceList_SelectedIndexChanged(object sender, EventArgs e)
	{
		DeviceUsageContext context = new DeviceUsageContext();
		if (DeviceList.SelectedItems.Count != 1)
		{
			RewardList.Items.Clear();
			ResetButton.Enabled = false;
			return;
		}

		context.Audio = DeviceList.SelectedItems[0] as DeviceListItem;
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
		if (settings.Events.Voice == context.DefaultVoice)
		{
			UsageTree.Nodes.Add(Module.t<string>(-1821453889));
		}

		TreeNode commandsNode = new TreeNode(Module.p<string>(643667357));
		commandsNode.Nodes.AddRange(settings.Commands.Items
			.Where(context.IsDefaultVoice)
			.Select(DelegateCache.Instance.CreateCommandNode)
			.ToArray());
		if (commandsNode.Nodes.Count > 0)
		{
			UsageTree.Nodes.Add(commandsNode);
		}

		TreeNode rewardsNode = new TreeNode(Module.r<string>(-280987324));
		rewardsNode.Nodes.AddRange(settings.ChannelPoints.Rewards
			.Where(context.IsDefaultStatus)
			.Select(DelegateCache.Instance.CreateRewardNode)
			.ToArray());
		if (rewardsNode.Nodes.Count > 0)
		{
			UsageTree.Nodes.Add(rewardsNode);
		}

		TreeNode viewersNode = new TreeNode(Module.p<string>(-2061539569));
		viewersNode.Nodes.AddRange(Catalog.GetViewers()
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
		if (DeviceList.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = DeviceList.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.t<string>(-80367705));
		}

		AudioDeviceInfo audioDevice = VoiceCombo.SelectedItem as AudioDeviceInfo;
		if (audioDevice != null)
		{
			deviceRegistry.SetOutputDevice(item.Device, GetRecordItemId(audioDevice));
		}
	}

	private void DeleteDeviceButton_Click(object sender, EventArgs e)
	{
		if (DeviceList.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = DeviceList.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.q<string>(395210717));
		}

		deviceRegistry.Delete(item.Device);
		DeviceList.SelectedItems.Clear();
		DeviceList.Items.Remove(item);
	}

	private void DuplicateDeviceButton_Click(object sender, EventArgs e)
	{
		if (DeviceList.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = DeviceList.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.r<string>(1584189257));
		}

		string name = item.Device.Name + Module.p<string>(-1610671748);
		int counter = 1;
		while (deviceRegistry.Exists(name))
		{
			name = string.Format(Module.q<string>(720844257), item.Device.Name, ++counter);
		}

		DeviceModel copy = deviceRegistry.Create(name);
		foreach (VoicePreset voice in item.Device.Voices)
		{
			deviceRegistry.AddVoice(copy, voice);
		}
	}

	private void SearchBox_TextChanged(object sender, EventArgs e)
	{
		bool exists = deviceRegistry.Exists(SearchBox.Text);
		if (DeviceList.SelectedItems.Count == 1)
		{
			DeviceListItem item = DeviceList.SelectedItems[0] as DeviceListItem;
			if (item == null)
			{
				throw CreateArgumentException(Module.p<string>(-1312698311));
			}

			bool sameName = IsSameText(item.Device.Name, SearchBox.Text);
			SaveButton.Enabled = !(sameName & exists);
		}
		ApplyButton.Enabled = !exists;
	}

	private void ApplyButton_Click(object sender, EventArgs e)
	{
		deviceRegistry.Create(SearchBox.Text);
	}

	private void SaveButton_Click(object sender, EventArgs e)
	{
		if (DeviceList.SelectedItems.Count != 1)
		{
			return;
		}

		DeviceListItem item = DeviceList.SelectedItems[0] as DeviceListItem;
		if (item == null)
		{
			throw CreateArgumentException(Module.r<string>(1584189257));
		}

		deviceRegistry.Rename(item.Device, SearchBox.Text);
		SaveButton.Enabled = false;
		ApplyButton.Enabled = false;
	}

	private void RewardList_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right || DeviceList.SelectedItems.Count != 1)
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

		nameTextBox3.Text = item.Measure.Pitch.ToString();
		addressTextBox.Text = item.Measure.Rate.ToString();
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

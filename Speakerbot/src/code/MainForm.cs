/*
 * Runs the character-list side of the main form. Most handlers act only when exactly one item is
 * selected in characterList, and they throw ArgumentException if that item is not an
 * AudioSourceListItem. RefreshVoiceTree lists the selected source's voices, copies its name into
 * nameTextBox, and rebuilds _nehnsEtz7ev2F7V1ZOWo8s6FqgG with every setting, command, reward and
 * viewer that refers to the source's Id. Other handlers add, duplicate, rename or remove profiles
 * through helpers, and set a profile's audio device from matchModeCombo. ValidateVoiceName and
 * RenameVoice share control of the enabled state of queueExportButton and clearButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void RefreshVoiceTree(object b, EventArgs x)
	{
		DeviceMatchContext context = new DeviceMatchContext();
		// With zero or several items selected, the voice list is emptied and preview is disabled,
		// but the tree keeps its previous nodes.
		if (characterList.SelectedItems.Count != 1)
		{
			profileList.Items.Clear();
			previewButton.Enabled = false;
			return;
		}
		// The as cast yields null for any other item type, which the next check turns into an
		// exception.
		context.SelectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (context.SelectedItem == null)
		{
			throw new ArgumentException(Module.q<string>(-209919150));
		}
		profileList.Items.Clear();
		profileList.BeginUpdate();
		foreach (SpeechPreset voice in context.SelectedItem.Source.Voices)
		{
			profileList.Items.Add(new StatsListItem(voice));
		}
		profileList.EndUpdate();
		nameTextBox.Text = context.SelectedItem.Source.Name;
		previewButton.Enabled = true;
		_nehnsEtz7ev2F7V1ZOWo8s6FqgG.BeginUpdate();
		_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Clear();
		context.DeviceId = context.SelectedItem.Source.Id;
		// Each of these three settings holds a voice Id, and each one that equals this source's Id
		// adds one leaf node.
		if (settings.DefaultVoice == context.DeviceId)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(Module.q<string>(-789720752));
		}
		if (settings.HighlightVoice == context.DeviceId)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(Module.p<string>(1173588592));
		}
		if (settings.events.Voice == context.DeviceId)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(Module.p<string>(49320661));
		}
		// A group node is attached only when its filter matched at least one entry, so empty
		// categories never appear in the tree.
		TreeNode commandsNode = new TreeNode(Module.q<string>(-612889973));
		commandsNode.Nodes.AddRange(settings.customCommands.Commands.Where(context.VoiceMatchesDevice).Select(TreeNodeFactory.Instance.ToTreeNodeFromCommand).ToArray());
		if (commandsNode.Nodes.Count > 0)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(commandsNode);
		}
		TreeNode rewardsNode = new TreeNode(Module.q<string>(-850414634));
		rewardsNode.Nodes.AddRange(settings.channelPoints.Rewards.Where(context.VoiceMatchesDeviceOther).Select(TreeNodeFactory.Instance.ToTreeNodeFromSpeaker).ToArray());
		if (rewardsNode.Nodes.Count > 0)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(rewardsNode);
		}
		TreeNode viewersNode = new TreeNode(Module.s<string>(-571397588));
		viewersNode.Nodes.AddRange(((IEnumerable<Chatter>)catalog.GetAllViewers()).Where(context.ProfileMatchesDevice).Select(TreeNodeFactory.Instance.ToTreeNodeFromVoice).ToArray());
		if (viewersNode.Nodes.Count > 0)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(viewersNode);
		}
		// When nothing refers to the source, a single placeholder node keeps the tree from being
		// empty.
		if (_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Count == 0)
		{
			_nehnsEtz7ev2F7V1ZOWo8s6FqgG.Nodes.Add(Module.t<string>(-223571383));
		}
		_nehnsEtz7ev2F7V1ZOWo8s6FqgG.ExpandAll();
		_nehnsEtz7ev2F7V1ZOWo8s6FqgG.EndUpdate();
		// FindIndex returns -1 when no snapshot entry matches, and a SelectedIndex of -1 leaves
		// the combo with no selection.
		int id = participantSnapshot.FindIndex(context.DeviceAudioMatches);
		matchModeCombo.SelectedIndex = id;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void UpdateProfileSelection(object b, EventArgs x)
	{
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		AudioSourceListItem selectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (selectedItem == null)
		{
			throw new ArgumentException(Module.s<string>(1634502365));
		}
		DeviceInfo device = matchModeCombo.SelectedItem as DeviceInfo;
		// When the combo has no DeviceInfo selected, for example after SelectedIndex was set to
		// -1, nothing is written.
		if (device == null)
		{
			return;
		}
		helpers.SetProfileAudioDevice(selectedItem.Source, GetProfileId(device));
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void ClearCharacterVoice(object b, EventArgs x)
	{
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		AudioSourceListItem selectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (selectedItem == null)
		{
			throw new ArgumentException(Module.q<string>(-209919150));
		}
		helpers.RemoveProfile(selectedItem.Source);
		characterList.SelectedItems.Clear();
		characterList.Items.Remove(selectedItem);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void RebuildVoiceTree(object b, EventArgs x)
	{
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		AudioSourceListItem selectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (selectedItem == null)
		{
			throw new ArgumentException(Module.t<string>(-999477865));
		}
		// The first candidate is the name plus a suffix. Counter is pre-incremented, so the
		// retries use 2, 3 and so on until HasProfileNamed returns false.
		string text = selectedItem.Source.Name + Module.t<string>(-1685727115);
		int counter = 1;
		while (helpers.HasProfileNamed(text))
		{
			text = string.Format(Module.s<string>(1926230778), selectedItem.Source.Name, ++counter);
		}
		// The copy receives the source's voices one at a time, in their original order.
		AudioSource profile = helpers.AddProfile(text);
		foreach (SpeechPreset item in selectedItem.Source.Voices)
		{
			helpers.AddVoice(profile, item);
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void ValidateVoiceName(object b, EventArgs x)
	{
		// The flag is true when the typed name already belongs to a profile, and the export button
		// is disabled in that case.
		bool flag = helpers.HasProfileNamed(nameTextBox.Text);
		queueExportButton.Enabled = !flag;
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		AudioSourceListItem selectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (selectedItem == null)
		{
			throw new ArgumentException(Module.q<string>(-209919150));
		}
		bool flag2 = nameTextBox.Text.Equals(selectedItem.Source.Name);
		// The clear button is disabled only when the text equals the selected name and that name
		// exists. For example, with an unchanged name "X", flag2 and flag are both true, so the
		// result is false.
		clearButton.Enabled = !(flag2 & flag);
	}

	private void ResetNameFilter(object b, EventArgs x)
	{
		// Creates a profile named after the current text, with no check on the selection.
		helpers.AddProfile(nameTextBox.Text);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void RenameVoice(object b, EventArgs x)
	{
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		AudioSourceListItem selectedItem = characterList.SelectedItems[0] as AudioSourceListItem;
		if (selectedItem == null)
		{
			throw new ArgumentException(Module.s<string>(1634502365));
		}
		// Both buttons stay disabled after the rename until ValidateVoiceName runs again.
		queueExportButton.Enabled = false;
		clearButton.Enabled = false;
		helpers.RenameProfile(selectedItem.Source, nameTextBox.Text);
	}

	private void OnVoiceTreeMouseDown(object b, MouseEventArgs x)
	{
		if (x.Button != MouseButtons.Right)
		{
			return;
		}
		if (characterList.SelectedItems.Count != 1)
		{
			return;
		}
		ListViewHitTestInfo listViewHitTestInfo = profileList.HitTest(x.X, x.Y);
		// The highlight entry is shown only when the click lands on a StatsListItem. On a miss,
		// the menu's Tag keeps its previous value.
		highlightMenuItem.Visible = false;
		assignMenuItem.Visible = true;
		StatsListItem item = listViewHitTestInfo.Item as StatsListItem;
		if (item != null)
		{
			queueContextMenu.Tag = item;
			highlightMenuItem.Visible = true;
		}
		queueContextMenu.Show(MousePosition);
	}
}

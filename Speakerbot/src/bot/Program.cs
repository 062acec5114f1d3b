/*
 * Manages a WinForms panel for speakers and their voices. Selecting exactly one row in pageList
 * loads that speaker's messages into cacheList and sets the voice combo and check boxes from its
 * Model. The voice, ignored and say-input handlers write back to the same Model, and removal and
 * the two check boxes also save settings. WireUpEvents binds groupByList and subscribes to
 * botState voice events, whose handlers keep roomEntries and roomEntriesByKey in step before
 * rebinding and redrawing the phrase tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private readonly BotSettings settings;
	private readonly TextToSpeechService botState;

	private Button refreshButton;
	private ListView pageList;
	private ListBox groupByList;
	private CheckBox sayInputCheck;
	private CheckBox ignoredCheck;
	private CheckBox enabledCheckBox;
	private Button cacheClearButton;
	private Button cacheRefreshButton;
	private Button cacheSaveButton;
	private TextBox cacheKeyTextBox;
	private TextBox cacheValueTextBox;
	private ListView cacheList;
	private ComboBox compressionCombo;
	private Button voiceActionButton;
	private Button browseButton;
	private TreeView phraseTree;
	private Label contentLabel;

	private void ShowSelectedMessage(
		object sender,
		ListViewItemSelectionChangedEventArgs e)
	{
		// The context carries the chosen speaker so that context.IsSameVoice can serve as the
		// FindIndex predicate below.
		var context = new SelectionContext();

		// Everything is cleared and disabled before the selection check, so a deselection or a
		// multi-row selection leaves no stale values.
		this.cacheValueTextBox.Text = "";
		this.enabledCheckBox.Checked = false;
		this.cacheKeyTextBox.Text = string.Empty;

		this.refreshButton.Enabled = false;
		this.sayInputCheck.Enabled = false;
		this.ignoredCheck.Enabled = false;
		this.cacheSaveButton.Enabled = false;
		this.cacheRefreshButton.Enabled = false;
		this.cacheClearButton.Enabled = false;

		// ItemSelectionChanged also fires when a row is deselected, so zero or several selected
		// rows stop here with the controls left cleared.
		if (this.pageList.SelectedItems.Count != 1)
		{
			this.ignoredCheck.Checked = false;
			this.sayInputCheck.Checked = false;
			return;
		}

		context.Speaker = e.Item as CharacterListItem;
		if (context.Speaker == null)
			throw new ArgumentException("");

		// Each old row is detached before the rows are cleared. The foreach cast throws
		// InvalidCastException if any row is not a MessageListItem.
		foreach (MessageListItem listItem in this.cacheList.Items)
			listItem.Detach();

		// The rows are collected first and then added with one AddRange call.
		var items = new List<ListViewItem>();
		foreach (WeightedSetting message in context.Speaker.Model.Messages)
			items.Add(new MessageListItem(message));

		this.cacheList.Items.Clear();
		this.cacheList.Items.AddRange(items.ToArray());

		// When no device matches, FindIndex gives -1, and a SelectedIndex of -1 leaves the combo
		// with no selection.
		int deviceIndex = devices.ToList().FindIndex(context.IsSameVoice);
		this.compressionCombo.SelectedIndex = deviceIndex;

		this.ignoredCheck.Checked = context.Speaker.Model.Ignored;
		this.sayInputCheck.Checked = context.Speaker.Model.SayInput;

		// The cache buttons stay disabled here; only these three controls are re-enabled.
		this.refreshButton.Enabled = true;
		this.sayInputCheck.Enabled = true;
		this.ignoredCheck.Enabled = true;
	}

	private void ApplyVoiceSelection(object sender, EventArgs e)
	{
		if (this.pageList.SelectedItems.Count != 1)
			return;

		var speaker = this.pageList.SelectedItems[0] as CharacterListItem;
		if (speaker == null)
			throw new ArgumentException("");

		var comboBox = (ComboBox)sender;
		// An empty combo selection is ignored, but a selected value that is not an AudioSourceView
		// throws.
		if (GetSelectedValue(comboBox) == null)
			return;

		var device = GetSelectedValue(comboBox) as AudioSourceView;
		if (device == null)
			throw new ArgumentException("");

		speaker.Model.Voice = device.Id;
	}

	private void RemoveSelectedReward(object sender, EventArgs e)
	{
		if (this.pageList.SelectedItems.Count != 1)
			return;

		var speaker = this.pageList.SelectedItems[0] as CharacterListItem;
		if (speaker == null)
			throw new ArgumentException("");

		// speaker.Index is the row's current position, so it is read before the row leaves the
		// list.
		speaker.UnsubscribeVoice();

		// Steps run in order: remove the row, drop the model from the rewards, then persist.
		this.pageList.Items.RemoveAt(speaker.Index);
		this.settings.channelPoints.Rewards.Remove(speaker.Model);
		this.settings.SaveSettings();
	}

	private void UpdateIgnoredFlag(object sender, EventArgs e)
	{
		if (this.pageList.SelectedItems.Count != 1)
			return;

		var speaker = this.pageList.SelectedItems[0] as CharacterListItem;
		if (speaker == null)
			throw new ArgumentException("");

		speaker.Model.Ignored = this.ignoredCheck.Checked;
		this.settings.SaveSettings();
	}

	private void UpdateSayInput(object sender, EventArgs e)
	{
		if (this.pageList.SelectedItems.Count != 1)
			return;

		var speaker = this.pageList.SelectedItems[0] as CharacterListItem;
		if (speaker == null)
			throw new ArgumentException("");

		speaker.Model.SayInput = this.sayInputCheck.Checked;
		this.settings.SaveSettings();
	}

	private void WireUpEvents()
	{
		// The handlers below change roomEntries and then call ResetBindings so the bound ListBox
		// reads the list again.
		this.groupByList.DataSource = roomEntryList;

		this.botState.VoiceSelected += HandleVoiceSelected;
		this.botState.VoiceChanged += HandleRewardRemoved;

		this.groupByList.SelectedIndexChanged += RefreshPhraseDetails;
		this.groupByList.MouseDown += ShowItemContextMenu;

		this.browseButton.Click += HandleBrowseClick;
		this.voiceActionButton.Click += HandleVoiceActionClick;
	}

	private void HandleVoiceSelected(object sender, VoiceEventArgs e)
	{
		var matcher = new IdMatcher();
		matcher.Host = this;
		matcher.Key = sender;
		matcher.RowSource = e;

		// The event may arrive on another thread. The matcher already holds the sender and args,
		// so it is posted to the UI thread and this call returns.
		if (InvokeRequired)
		{
			BeginInvoke(new Action(matcher.ApplyFilter));
			return;
		}

		// Two checks block duplicates: an existing dictionary key, or a list entry the matcher
		// accepts.
		if (roomEntriesByKey.TryGetValue(GetVoiceName(GetVoiceDetails(matcher.RowSource)), out _))
			return;

		if (roomEntries.FindIndex(matcher.Matches) > -1)
			return;

		TreeNode node = new TreeNode(GetVoiceId(GetVoiceDetails(matcher.RowSource)));

		// Id keys roomEntriesByKey and Name is the sort key, so both collections must gain the
		// same entry.
		var entry = new IListItem
		{
			Id = GetVoiceName(GetVoiceDetails(matcher.RowSource)),
			Name = GetVoiceId(GetVoiceDetails(matcher.RowSource)),
			Node = node
		};

		roomEntries.Add(entry);
		roomEntriesByKey.Add(entry.Id, entry);
		// The list is re-sorted by Name after every insert, so an entry's list index can shift.
		roomEntries.Sort((left, right) => string.Compare(left.Name, right.Name));

		roomEntryList.ResetBindings();
		// groupByList is passed as the sender because RefreshPhraseDetails returns early unless
		// the sender is a ListBox.
		RefreshPhraseDetails(this.groupByList, EventArgs.Empty);
	}

	private void HandleRewardRemoved(object sender, VoiceEventArgs e)
	{
		var matcher = new KeyMatcher();
		matcher.Host = this;
		matcher.Key = sender;
		matcher.RowSource = e;

		if (InvokeRequired)
		{
			BeginInvoke(new Action(matcher.ApplyKeyFilter));
			return;
		}

		// An unmatched event does nothing; otherwise the entry is removed from both the dictionary
		// and the list to keep them in step.
		int index = roomEntries.FindIndex(matcher.MatchesKey);
		if (index == -1)
			return;

		roomEntriesByKey.Remove(GetVoiceName(GetVoiceDetails(matcher.RowSource)));
		roomEntries.RemoveAt(index);

		roomEntryList.ResetBindings();
		RefreshPhraseDetails(this.groupByList, EventArgs.Empty);
	}

	private void RefreshPhraseDetails(object sender, EventArgs e)
	{
		var listBox = sender as ListBox;
		if (listBox == null)
			return;

		// With no selection, the label, the tree and the action button are all reset.
		if (listBox.SelectedIndex == -1)
		{
			this.voiceActionButton.Enabled = false;
			this.contentLabel.Text = "";
			this.phraseTree.Nodes.Clear();
			return;
		}

		var entry = listBox.Items[listBox.SelectedIndex] as IListItem;
		if (entry == null)
			return;

		this.voiceActionButton.Enabled = true;
		PopulateTreeNode(entry);
	}

	private void PopulateTreeNode(IListItem item)
	{
		List<NamedItem> voices = this.botState.GetCachedVoices(item.Id);

		this.contentLabel.Text = string.Format("", item.Name, voices.Count);

		// BeginUpdate and EndUpdate hold back repainting while the nodes are cleared and re-added.
		this.phraseTree.BeginUpdate();
		this.phraseTree.Nodes.Clear();

		foreach (NamedItem voice in voices)
		{
			TreeNode node = new TreeNode(GetDisplayName(voice));
			this.phraseTree.Nodes.Add(node);
		}

		this.phraseTree.EndUpdate();
	}
}

/*
 * Event handlers for a form that edits per-item voice settings and global event settings.
 * Selecting exactly one VoiceItem in eventList fills the detail controls from that item's
 * _e4oTPxaRKEP4uK8zBcDsh3PWLmB object. The change and remove handlers write back to the same
 * object, and some of them then call settings._egGDc8ck9GckEaraDtPxkr36mxi. BindControls2 wires
 * handlers and data bindings that tie the form's controls to settings.events and
 * settings.channelPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Speaker.bot.Enums;

public partial class MainForm2 : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEventSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
	{
		// Holds the selected item so that its MatchesVoice method can serve as the FindIndex
		// predicate further down.
		EventSelection selection = new EventSelection();
		// The detail controls are reset before the selection is checked, so values from a previous
		// selection never remain.
		inputTextBox.Text = Module.q<string>(-389152447);
		enabledCheckBox2.Checked = false;
		nameBox.Text = string.Empty;
		removeButton2.Enabled = false;
		deleteButton.Enabled = false;
		addButton2.Enabled = false;
		// With zero or several rows selected, the per-item controls are disabled and unchecked,
		// and the method stops here.
		if (eventList.SelectedItems.Count != 1)
		{
			startButton2.Enabled = false;
			sayInputCheckBox.Enabled = false;
			ignoredCheckBox.Enabled = false;
			ignoredCheckBox.Checked = false;
			sayInputCheckBox.Checked = false;
			return;
		}
		selection.Owner = eventList.SelectedItems[0] as VoiceItem;
		if (selection.Owner == null)
		{
			// A selected row that is not a VoiceItem is treated as an error rather than skipped.
			throw new Exception(Module.s<string>(-1584838663));
		}
		// Each existing WeightListItem is detached before Items.Clear removes the rows.
		foreach (WeightListItem item in eventsListView.Items)
		{
			item.Detach();
		}
		// One WeightListItem is built per message in the item's Messages order, and all of them
		// are added with a single AddRange.
		List<ListViewItem> list = new List<ListViewItem>();
		foreach (EntryData message in selection.Owner._e4oTPxaRKEP4uK8zBcDsh3PWLmB.Messages)
		{
			list.Add(new WeightListItem(message));
		}
		eventsListView.Items.Clear();
		eventsListView.Items.AddRange(list.ToArray());
		// FindIndex returns -1 when no voice binding matches, and a SelectedIndex of -1 leaves the
		// combo box with no selection.
		int index = voiceBindings.ToList().FindIndex(new Predicate<ProfileWrapper>(selection.MatchesVoice));
		speedComboBox.SelectedIndex = index;
		startButton2.Enabled = true;
		ignoredCheckBox.Checked = selection.Owner._e4oTPxaRKEP4uK8zBcDsh3PWLmB.Ignored;
		sayInputCheckBox.Checked = selection.Owner._e4oTPxaRKEP4uK8zBcDsh3PWLmB.SayInput;
		sayInputCheckBox.Enabled = true;
		ignoredCheckBox.Enabled = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVoiceChanged(object sender, EventArgs e)
	{
		// Like the other per-item handlers, this one acts only when exactly one row is selected.
		if (eventList.SelectedItems.Count != 1)
		{
			return;
		}
		VoiceItem item = eventList.SelectedItems[0] as VoiceItem;
		if (item == null)
		{
			throw new Exception(Module.t<string>(1390559374));
		}
		// A cleared combo selection leaves the stored voice unchanged.
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}
		ProfileWrapper selectedItem = ((ComboBox)sender).SelectedItem as ProfileWrapper;
		if (selectedItem == null)
		{
			throw new Exception(Module.t<string>(1335223925));
		}
		// Only the DeviceId is stored, and unlike the checkbox handlers no
		// settings._egGDc8ck9GckEaraDtPxkr36mxi call follows.
		item._e4oTPxaRKEP4uK8zBcDsh3PWLmB.Voice = selectedItem.DeviceId;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRemoveClicked(object sender, EventArgs e)
	{
		if (eventList.SelectedItems.Count != 1)
		{
			return;
		}
		VoiceItem item = eventList.SelectedItems[0] as VoiceItem;
		if (item == null)
		{
			throw new Exception(Module.t<string>(1390559374));
		}
		// The steps run in order: unsubscribe, remove the row by its current Index, drop the
		// reward from settings.channelPoints.Rewards, then call
		// settings._egGDc8ck9GckEaraDtPxkr36mxi.
		item.UnsubscribeVoice();
		eventList.Items.RemoveAt(item.Index);
		settings.channelPoints.Rewards.Remove(item._e4oTPxaRKEP4uK8zBcDsh3PWLmB);
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnIgnoredChanged(object sender, EventArgs e)
	{
		if (eventList.SelectedItems.Count != 1)
		{
			return;
		}
		VoiceItem item = eventList.SelectedItems[0] as VoiceItem;
		if (item == null)
		{
			throw new Exception(Module.s<string>(-1584838663));
		}
		// The checkbox state is copied to the item and settings._egGDc8ck9GckEaraDtPxkr36mxi is
		// called on every change.
		item._e4oTPxaRKEP4uK8zBcDsh3PWLmB.Ignored = ignoredCheckBox.Checked;
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSayInputChanged(object sender, EventArgs e)
	{
		if (eventList.SelectedItems.Count != 1)
		{
			return;
		}
		VoiceItem item = eventList.SelectedItems[0] as VoiceItem;
		if (item == null)
		{
			throw new Exception(Module.r<string>(-1890843180));
		}
		item._e4oTPxaRKEP4uK8zBcDsh3PWLmB.SayInput = sayInputCheckBox.Checked;
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void BindControls2()
	{
		// The initial value is assigned before the handler is attached, so loading it does not
		// raise that handler.
		speakCheckBox.Checked = settings.events.Speak;
		speakCheckBox.CheckedChanged += new EventHandler(_Puvtih83gjmMvFMaNNT6trfdEdh);
		// Every EventString value except Host becomes one EventNode, and the nodes are added to
		// categoryTree in enum order.
		List<EventString> eventTypes = Enum.GetValues(typeof(EventString)).Cast<EventString>().ToList();
		eventTypes.Remove(EventString.Host);
		EventNode[] nodes = eventTypes.Select(new Func<EventString, EventNode>(DelegateCache.Instance.CreateEventWrapper)).ToArray();
		categoryTree.Nodes.AddRange(nodes);
		// The combo box is filled with the current voice before its KeyUp, TextChanged and
		// SelectedIndexChanged handlers are attached.
		_9lvRD3SKNw3JngwZl368NKTcxhf(voiceComboBox, settings.events.Voice);
		voiceComboBox.KeyUp += new KeyEventHandler(_HD2BnE59saN1BC3sQnz6UjnE3HH);
		voiceComboBox.TextChanged += new EventHandler(_n8OWMcjczcbdCL79BoAMsgRDrEH);
		voiceComboBox.SelectedIndexChanged += new EventHandler(OnLanguageChanged);
		// Each binding uses OnPropertyChanged, so an edit is pushed to the bound settings object
		// as soon as the control value changes. Formatting is turned off for all of them.
		readNamesCheckBox.DataBindings.Add(Module.q<string>(951745594), settings.events, Module.p<string>(75278974), false, DataSourceUpdateMode.OnPropertyChanged);
		pauseOnSpeakCheckBox.DataBindings.Add(Module.p<string>(1248897013), settings.events, Module.t<string>(383659801), false, DataSourceUpdateMode.OnPropertyChanged);
		muteCheckBox.DataBindings.Add(Module.r<string>(-290742575), settings.events, Module.q<string>(584185417), false, DataSourceUpdateMode.OnPropertyChanged);
		readTitlesCheckBox.DataBindings.Add(Module.p<string>(1248897013), settings.events, Module.r<string>(-1804192913), false, DataSourceUpdateMode.OnPropertyChanged);
		volumeUpDown.DataBindings.Add(Module.q<string>(-831589181), settings.events, Module.r<string>(-733454555), false, DataSourceUpdateMode.OnPropertyChanged);
		logEventsCheckBox.DataBindings.Add(Module.t<string>(-1239170705), settings.events, Module.p<string>(25485892), false, DataSourceUpdateMode.OnPropertyChanged);
		_9jamuK3uhVBrMCareg6H0xtQAKB.DataBindings.Add(Module.p<string>(1923424028), settings.events, Module.q<string>(-1294436362), false, DataSourceUpdateMode.OnPropertyChanged);
		enableCheckBox.DataBindings.Add(Module.r<string>(-290742575), settings.events, Module.p<string>(-773523828), false, DataSourceUpdateMode.OnPropertyChanged);
		pitchUpDown.DataBindings.Add(Module.r<string>(1949398272), settings.events, Module.q<string>(-1709640041), false, DataSourceUpdateMode.OnPropertyChanged);
		_yOLJQnKDGorle7rrih8dO81dch6.DataBindings.Add(Module.p<string>(1248897013), settings.events, Module.p<string>(1574872454), false, DataSourceUpdateMode.OnPropertyChanged);
		autoStartCheckBox2.DataBindings.Add(Module.r<string>(-290742575), settings.events, Module.q<string>(1666455501), false, DataSourceUpdateMode.OnPropertyChanged);
		speakNamesCheckBox.DataBindings.Add(Module.t<string>(-1239170705), settings.events, Module.s<string>(-656384470), false, DataSourceUpdateMode.OnPropertyChanged);
		// This is the only binding whose source is settings.channelPoints rather than
		// settings.events.
		speakEventsCheckBox.DataBindings.Add(Module.r<string>(-290742575), settings.channelPoints, Module.t<string>(1318674690), false, DataSourceUpdateMode.OnPropertyChanged);
		ignoreCaseCheckBox.DataBindings.Add(Module.s<string>(-987591170), settings.events, Module.p<string>(1624665536), false, DataSourceUpdateMode.OnPropertyChanged);
		commandList.KeyDown += new KeyEventHandler(_5fKcwqRdkwpGN0dgybeZvhlTJF3b);
		categoryTree.AfterSelect += new TreeViewEventHandler(_48dEseEcIpgCLqV1lBdOygXWucu);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLanguageChanged(object sender, EventArgs e)
	{
		// A null selection is ignored, while a selected item that is not a ProfileWrapper throws.
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}
		ProfileWrapper selectedItem = ((ComboBox)sender).SelectedItem as ProfileWrapper;
		if (selectedItem == null)
		{
			throw new Exception(Module.q<string>(-171345384));
		}
		// The DeviceId is written to settings.events.Voice, and no
		// settings._egGDc8ck9GckEaraDtPxkr36mxi call is made here.
		settings.events.Voice = selectedItem.DeviceId;
	}
}

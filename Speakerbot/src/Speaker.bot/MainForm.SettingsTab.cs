/*
 * Connects the settings tab of the main form to the settings object. BindSettings copies stored
 * values into the controls, subscribes handlers, and adds two-way data bindings for most simple
 * options. The voice combos, the permission checkboxes and the command, prefix and emote lists are
 * updated by hand instead: their handlers change settings directly and mostly call settings.Save
 * at once. The add and remove buttons are enabled by text and selection events, and the add
 * handlers check the text again before using it. BindSettings is meant to run once, because a
 * second call would subscribe every handler again and bind the same control properties twice.
 */
using System;
using System.Windows.Forms;

partial class MainForm
{
	private void BindSettings()
	{
		// These two checkboxes listen to Click rather than CheckedChanged, so setting Checked here
		// does not run their handlers; only a user click does.
		activeCheckBox.Checked = settings.Enabled;
		activeCheckBox.Click += OnEnabledCheckChanged;
		stickyCheckBox.Checked = settings.StickyRandomVoice;
		stickyCheckBox.Click += OnStickyCheckChanged;

		// The selection is set before SelectedIndexChanged is subscribed, so loading the stored
		// voice does not write it straight back into settings.
		SelectVoiceById(defaultVoiceCombo, settings.DefaultVoice);
		defaultVoiceCombo.KeyDown += OnComboKeyDown;
		defaultVoiceCombo.DropDown += AdjustDropDownWidth;
		defaultVoiceCombo.SelectedIndexChanged += DefaultVoice_SelectedIndexChanged;

		SelectVoiceById(highlightVoiceCombo, settings.HighlightVoice);
		highlightVoiceCombo.KeyDown += OnComboKeyDown;
		highlightVoiceCombo.DropDown += AdjustDropDownWidth;
		highlightVoiceCombo.SelectedIndexChanged += HighlightVoice_SelectedIndexChanged;

		// With DataSourceUpdateMode.OnPropertyChanged, each control edit is pushed into settings
		// immediately rather than on validation; unlike the handlers below, these bindings do not
		// call Save here.
		whisperCommandsCheckBox.DataBindings.Add("Checked", settings, "WhisperCommands", false, DataSourceUpdateMode.OnPropertyChanged);
		sayEverythingCheckBox.DataBindings.Add("Checked", settings, "SayEverything", false, DataSourceUpdateMode.OnPropertyChanged);
		sayUserNameCheckBox.DataBindings.Add("Checked", settings, "SayUserName", false, DataSourceUpdateMode.OnPropertyChanged);
		userSaidPostfixTextBox.DataBindings.Add("Text", settings, "UserSaidPostfix", false, DataSourceUpdateMode.OnPropertyChanged);
		silenceCommandOutputCheckBox.DataBindings.Add("Checked", settings, "SilenceCommandOutput", false, DataSourceUpdateMode.OnPropertyChanged);
		lastSpokeGraceNumeric.DataBindings.Add("Value", settings, "LastSpokeGraceSeconds", false, DataSourceUpdateMode.OnPropertyChanged);
		sayUsernameLastDifferentCheckBox.DataBindings.Add("Checked", settings, "SayUsernameLastDifferent", false, DataSourceUpdateMode.OnPropertyChanged);
		swapNameWithNicknameCheckBox.DataBindings.Add("Checked", settings, "SwapNameWithNickname", false, DataSourceUpdateMode.OnPropertyChanged);
		allowForcedCheckBox.DataBindings.Add("Checked", settings, "AllowForced", false, DataSourceUpdateMode.OnPropertyChanged);
		saveAudioCheckBox.DataBindings.Add("Checked", settings, "SaveAudio", false, DataSourceUpdateMode.OnPropertyChanged);
		audioFolderTextBox.DataBindings.Add("Text", settings, "AudioFolder", false, DataSourceUpdateMode.OnPropertyChanged);
		// The enum value is used directly as the item index, so the combo's items must be in the
		// enum's numeric order; a value outside the item range makes this assignment throw.
		urlFilterCombo.SelectedIndex = (int)settings.UrlFilter;

		// The lists are cleared before filling so that reloading does not duplicate entries. These
		// are copies, not bindings, so the add and remove handlers must keep the list box and the
		// settings list in step.
		speakingCommandsListBox.Items.Clear();
		foreach (string command in settings.speakingCommands)
		{
			speakingCommandsListBox.Items.Add(command);
		}

		prefixListBox.Items.Clear();
		foreach (string prefix in settings.IgnorePrefixes)
		{
			prefixListBox.Items.Add(prefix);
		}

		// Each checkbox carries its role flag in Tag, so one shared handler such as
		// PermissionCheckChanged can serve all five by reading the flag back.
		permModeratorCheckBox.Tag = UserRoles.Moderator;
		permSubscriberCheckBox.Tag = UserRoles.Subscriber;
		permVipCheckBox.Tag = UserRoles.Vip;
		permRegularCheckBox.Tag = UserRoles.Regular;
		permViewerCheckBox.Tag = UserRoles.Viewer;

		// Each box reflects one bit; for example, Permissions = Moderator | Vip checks only those
		// two boxes.
		permModeratorCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Moderator);
		permSubscriberCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Subscriber);
		permViewerCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Viewer);
		permVipCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Vip);
		permRegularCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Regular);

		ignoreExclamationCheckBox.DataBindings.Add("Checked", settings, "IgnoreExclamation", false, DataSourceUpdateMode.OnPropertyChanged);
		ignoreTwitchEmotesCheckBox.DataBindings.Add("Checked", settings, "IgnoreTwitchEmotes", false, DataSourceUpdateMode.OnPropertyChanged);
		ignoreBttvEmotesCheckBox.DataBindings.Add("Checked", settings, "IgnoreBttvEmotes", false, DataSourceUpdateMode.OnPropertyChanged);
		ignoreFfzEmotesCheckBox.DataBindings.Add("Checked", settings, "IgnoreFfzEmotes", false, DataSourceUpdateMode.OnPropertyChanged);
		ignore7TvEmotesCheckBox.DataBindings.Add("Checked", settings, "Ignore7TvEmotes", false, DataSourceUpdateMode.OnPropertyChanged);
		ignoreCheerEmotesCheckBox.DataBindings.Add("Checked", settings, "IgnoreCheerEmotes", false, DataSourceUpdateMode.OnPropertyChanged);

		allowedEmotesListBox.Items.Clear();
		foreach (string emote in settings.allowedEmotes)
		{
			allowedEmotesListBox.Items.Add(emote);
		}

		addEmoteButton.Click += AddAllowedEmote;
		removeEmoteButton.Click += RemoveAllowedEmote;
		allowedEmoteTextBox.TextChanged += UpdateAddEmoteButtonState;
		allowedEmotesListBox.SelectedIndexChanged += UpdateRemoveEmoteButtonState;
		allowedEmotesListBox.MouseDoubleClick += OnAllowedEmoteMouseDoubleClick;

		highlightVoiceOverrideCheckBox.DataBindings.Add("Checked", settings, "HighlightVoiceOverride", false, DataSourceUpdateMode.OnPropertyChanged);
		allowFirstEmoteCheckBox.DataBindings.Add("Checked", settings, "AllowFirstEmote", false, DataSourceUpdateMode.OnPropertyChanged);
		notAllowedTextBox.DataBindings.Add("Text", settings, "NotAllowedText", false, DataSourceUpdateMode.OnPropertyChanged);
		maxWordsNumeric.DataBindings.Add("Value", settings, "MaxWords", false, DataSourceUpdateMode.OnPropertyChanged);
		stopOnMessageDeletedCheckBox.DataBindings.Add("Checked", settings, "StopAndSkipOnMessageDeleted", false, DataSourceUpdateMode.OnPropertyChanged);
		stopOnTimeoutCheckBox.DataBindings.Add("Checked", settings, "StopAndSkipOnTimeout", false, DataSourceUpdateMode.OnPropertyChanged);
		stopOnBanCheckBox.DataBindings.Add("Checked", settings, "StopAndSkipOnBan", false, DataSourceUpdateMode.OnPropertyChanged);
	}

	private void HighlightVoice_SelectedIndexChanged(object sender, EventArgs e)
	{
		// SelectedItem is null when the selection is cleared; returning keeps the stored voice
		// unchanged.
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}

		// Every item in the combo must be a SelectedSpeakerSettings, because any other item type
		// throws here.
		var voice = ((ComboBox)sender).SelectedItem as SelectedSpeakerSettings;
		if (voice == null)
		{
			throw new ArgumentException("sender");
		}

		settings.HighlightVoice = voice.SnapshotAudioDevice;
	}

	private void DefaultVoice_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}

		var voice = ((ComboBox)sender).SelectedItem as SelectedSpeakerSettings;
		if (voice == null)
		{
			throw new ArgumentException("sender");
		}

		settings.DefaultVoice = voice.SnapshotAudioDevice;
	}

	private void PermissionCheckChanged(object sender, EventArgs e)
	{
		var checkBox = (CheckBox)sender;
		// This unboxes the Tag set in BindSettings, so a checkbox without a UserRoles tag would
		// throw.
		var role = (UserRoles)checkBox.Tag;
		if (checkBox.Checked)
		{
			// OR sets the role's bit and AND with the complement clears it; unchecking Vip on
			// Moderator | Vip leaves Moderator.
			settings.Permissions |= role;
		}
		else
		{
			settings.Permissions &= ~role;
		}

		// Every toggle is saved at once rather than batched.
		settings.Save();
	}

	private void AudioFolderButton_Click(object sender, EventArgs e)
	{
		folderBrowserDialog.ShowNewFolderButton = true;
		// The dialog opens on the folder currently stored in settings.
		folderBrowserDialog.SelectedPath = settings.AudioFolder;
		folderBrowserDialog.Description = "Select the folder that contains the downloaded voices";
		if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
		{
			settings.AudioFolder = folderBrowserDialog.SelectedPath;
		}

		// Save runs whether or not the dialog was confirmed.
		settings.Save();
	}

	private void SpeakingCommands_SelectedIndexChanged(object sender, EventArgs e)
	{
		removeSpeakingCommandButton.Enabled = ((ListBox)sender).SelectedItem != null;
	}

	private void SpeakingCommand_TextChanged(object sender, EventArgs e)
	{
		// The button stays disabled for empty or whitespace-only input.
		addSpeakingCommandButton.Enabled = !string.IsNullOrWhiteSpace(speakingCommandTextBox.Text);
	}

	private void AddSpeakingCommand_Click(object sender, EventArgs e)
	{
		string itemToBeAdded = speakingCommandTextBox.Text;
		// Whitespace input is checked again here, so the handler returns early even when it is
		// called while the button is enabled.
		if (string.IsNullOrWhiteSpace(itemToBeAdded))
		{
			return;
		}

		// The command goes into both the list box and settings; duplicates are not checked.
		speakingCommandsListBox.Items.Add(itemToBeAdded);
		settings.speakingCommands.Add(itemToBeAdded);
		settings.Save();
		// Clearing the text also raises TextChanged, and the explicit disable below leaves the
		// button off either way.
		speakingCommandTextBox.Text = string.Empty;
		addSpeakingCommandButton.Enabled = false;
	}

	private void RemoveSpeakingCommand_Click(object sender, EventArgs e)
	{
		if (speakingCommandsListBox.SelectedIndex >= 0)
		{
			string itemToBeRemoved = speakingCommandsListBox.SelectedItem as string;
			// Both removals are by value, so if the same command is stored twice, only one
			// matching entry leaves each list.
			speakingCommandsListBox.Items.Remove(itemToBeRemoved);
			settings.speakingCommands.Remove(itemToBeRemoved);
			settings.Save();
			// Clearing the selection raises SelectedIndexChanged, which disables the remove
			// button.
			speakingCommandsListBox.SelectedItem = null;
		}
	}

	private void PrefixList_SelectedIndexChanged(object sender, EventArgs e)
	{
		removePrefixButton.Enabled = ((ListBox)sender).SelectedItem != null;
	}

	private void PrefixText_TextChanged(object sender, EventArgs e)
	{
		addPrefixButton.Enabled = !string.IsNullOrWhiteSpace(prefixTextBox.Text);
	}

	private void AddPrefix_Click(object sender, EventArgs e)
	{
		string itemToBeAdded = prefixTextBox.Text;
		if (string.IsNullOrWhiteSpace(itemToBeAdded))
		{
			return;
		}

		// Prefixes follow the same pattern as speaking commands: added to the list box and to
		// settings, saved, then the input is reset.
		prefixListBox.Items.Add(itemToBeAdded);
		settings.IgnorePrefixes.Add(itemToBeAdded);
		settings.Save();
		prefixTextBox.Text = string.Empty;
		addPrefixButton.Enabled = false;
	}
}

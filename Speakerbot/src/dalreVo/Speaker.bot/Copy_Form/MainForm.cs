/*
 * Connects a settings form to its settings object and handles the edits made through it.
 * InitializeBindings first copies current values into the controls. Some values use two-way data
 * bindings that write back on every property change; others are set once, with handlers attached
 * that push changes into settings by hand. The voice combo handlers store the chosen item's Id,
 * the permission handler turns check boxes into a flag set through each box's Tag, and the list
 * handlers keep the ignored-user list box and settings.ignoredUsers in step. InitializeBindings
 * has to run before these handlers fire, because it fills the lists and sets the Tags they read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeBindings()
		{
			SetChecked(enabledCheck, settings.Enabled);
			AddClick(enabledCheck, new EventHandler(OnEnabledCheckedChanged));
			SetChecked(queryRegexCheck, settings.StickyRandomVoice);
			AddClick(queryRegexCheck, new EventHandler(OnStickyCheckedChanged));
			// OnPropertyChanged pushes each change into settings as soon as the control's property
			// changes, instead of waiting for validation; false turns formatting off.
			AddDataBinding(GetDataBindings(opacityEnabledCheck), "Checked", settings, "UseGoogleVision", false, DataSourceUpdateMode.OnPropertyChanged);
			// The stored voice Id picks the starting item before the handlers are attached, so
			// this first selection is not written back.
			SelectDeviceById(navigationSortCombo, settings.DefaultVoice);
			AddKeyDown(navigationSortCombo, new KeyEventHandler(OnDeviceKeyDown));
			AddDropDown(navigationSortCombo, new EventHandler(ResizeDeviceComboBox));
			AddSelectionChangeCommitted(navigationSortCombo, new EventHandler(OnDefaultVoiceChanged));
			AddDataBinding(GetDataBindings(backupEnabledCheck), "Checked", settings, "ConditionalVoiceNameDisplayPitch", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(backupPathTextBox), "Checked", settings, "BugReplaceTTS", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(navigationExpandCheck), "Checked", settings, "DontSkipOrCancelFromStreamerbot", false, DataSourceUpdateMode.OnPropertyChanged);
			SelectDeviceById(navigationModeCombo, settings.HighlightVoice);
			AddKeyDown(navigationModeCombo, new KeyEventHandler(OnDeviceKeyDown));
			AddDropDown(navigationModeCombo, new EventHandler(ResizeDeviceComboBox));
			AddSelectionChangeCommitted(navigationModeCombo, new EventHandler(OnHighlightVoiceChanged));
			AddDataBinding(GetDataBindings(mailSslCheck), "Checked", settings, "SelectVoiceFromMessageFirstWord", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(mailEnabledCheck), "Checked", settings, "EditCommandBorderStyle", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(printMarginTextBox), "Checked", settings, "BugApp15VoiceChange", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(winShortcutCheck), "Value", settings, "CooldownForUser", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(queryWrapCheck), "Value", settings, "CooldownSeconds", false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(fontSizeUpDown), "Text", settings, "MessageToTts", false, DataSourceUpdateMode.OnPropertyChanged);
			// The index is set before OnMaxTypeChanged is attached, so this first assignment does
			// not call it.
			SetSelectedIndex(rightCombo, settings.MaxType);
			AddComboBoxSelectedIndexChanged(rightCombo, new EventHandler(OnMaxTypeChanged));
			AddDropDown(rightCombo, new EventHandler(ResizeDeviceComboBox));
			AddDataBinding(GetDataBindings(searchQueryTextBox), "Checked", settings, "BugPrefixConditionalVoiceRenameToName", false, DataSourceUpdateMode.OnPropertyChanged);
			// UrlFilter is cast to int, so its values map to combo positions by index; no change
			// handler is attached here.
			SetSelectedIndex(languageCombo, (int)settings.UrlFilter);
			// Clearing before filling stops repeated calls from adding the same entries twice.
			ClearListBoxItems(GetComboItems(outputFilesList));
			foreach (string user in settings.ignoredUsers)
			{
				AddListBoxItem(GetComboItems(outputFilesList), user);
			}
			ClearListBoxItems(GetComboItems(WordList));
			foreach (string prefix in settings.ignorePrefixes)
			{
				AddListBoxItem(GetComboItems(WordList), prefix);
			}
			// Each permission box holds its flag in Tag, so OnPermissionToggled can serve every
			// box by reading the flag back instead of knowing which box was clicked.
			SetControlTag(flagSystemCheck, UserPermission.Moderator);
			SetControlTag(flagArchiveCheck, UserPermission.Subscriber);
			SetControlTag(flagHiddenCheck, UserPermission.Vip);
			SetControlTag(flagReadOnlyCheck, UserPermission.Regular);
			SetControlTag(queryLiteralCheck, UserPermission.Viewer);
			SetChecked(flagSystemCheck, HasEnumFlag(settings.Permissions, UserPermission.Moderator));
			SetChecked(flagArchiveCheck, HasEnumFlag(settings.Permissions, UserPermission.Subscriber));
			SetChecked(flagHiddenCheck, HasEnumFlag(settings.Permissions, UserPermission.Vip));
			SetChecked(flagReadOnlyCheck, HasEnumFlag(settings.Permissions, UserPermission.Regular));
			SetChecked(queryLiteralCheck, HasEnumFlag(settings.Permissions, UserPermission.Viewer));
			// Property names in this group come from Module calls rather than literals; each must
			// still name a real settings property, or the binding fails.
			AddDataBinding(GetDataBindings(shiftShortcutCheck), "Value", settings, Module.t<string>(-1361792129), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(printLandscapeCheck), Module.s<string>(1378647663), settings, Module.t<string>(191863503), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(altShortcutCheck), "Value", settings, Module.q<string>(224567193), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(ctrlShortcutCheck), "Checked", settings, Module.t<string>(1996222526), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(autoUpdateCheck), Module.s<string>(1378647663), settings, Module.t<string>(-1316042179), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(filterOptionCheck), "Value", settings, Module.p<string>(-129836048), false, DataSourceUpdateMode.OnPropertyChanged);
			ClearListBoxItems(GetComboItems(printQueueList));
			foreach (string emote in settings.allowedEmotes)
			{
				AddListBoxItem(GetComboItems(printQueueList), emote);
			}
			AddClick(printStartButton, new EventHandler(AddSpeakerName));
			AddClick(printCancelButton, new EventHandler(RemoveSpeakerName));
			AddControlMouseDoubleClick(printQueueList, new MouseEventHandler(OnSpeakerNameDoubleClick));
			AddSelectedIndexChanged(printQueueList, new EventHandler(OnSpeakerNameSelectionChanged));
			AddControlTextChanged(printCopiesTextBox, new EventHandler(OnSpeakerNameTextChanged));
			AddDataBinding(GetDataBindings(retryCountUpDown), Module.t<string>(-926246270), settings, Module.r<string>(-533268218), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(retryEnabledCheck), "Value", settings, Module.p<string>(-1484034996), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(cacheWarmupCheck), "Checked", settings, Module.s<string>(-582963145), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(matchSuffixCheck), "Checked", settings, Module.s<string>(93959769), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(matchPrefixCheck), "Checked", settings, Module.p<string>(1747196417), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(matchExactCheck), "Checked", settings, Module.q<string>(-1848653964), false, DataSourceUpdateMode.OnPropertyChanged);
			AddDataBinding(GetDataBindings(printFitCheck), "Checked", settings, Module.r<string>(-1430407635), false, DataSourceUpdateMode.OnPropertyChanged);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnHighlightVoiceChanged(object b, EventArgs x)
		{
			// A null selection leaves the setting as it is, while a selected item that is not an
			// AudioSourceView throws.
			if (GetSelectedValue((ComboBox)b) != null)
			{
				AudioSourceView voice = GetSelectedValue((ComboBox)b) as AudioSourceView;
				if (voice == null)
				{
					throw CreateArgumentException("b");
				}
				// Only the Id is kept, which is the value SelectDeviceById matches on at startup;
				// unlike the list and permission handlers, this one does not call SaveSettings.
				settings.HighlightVoice = voice.Id;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDefaultVoiceChanged(object b, EventArgs x)
		{
			if (GetSelectedValue((ComboBox)b) != null)
			{
				AudioSourceView voice = GetSelectedValue((ComboBox)b) as AudioSourceView;
				if (voice == null)
				{
					throw CreateArgumentException("b");
				}
				// Same handling as the highlight voice, but it writes DefaultVoice.
				settings.DefaultVoice = voice.Id;
			}
		}

		/// <summary>
		/// Each toggle sets or clears only its own flag and leaves the others as they are. For
		/// example, with Permissions = Moderator|Vip, unchecking the Vip box gives (Moderator|Vip)
		/// &amp; ~Vip = Moderator. The result is then saved.
		/// </summary>
		private void OnPermissionToggled(object b, EventArgs x)
		{
			CheckBox checkBox = (CheckBox)b;
			// The cast depends on the Tag set in InitializeBindings; a box without a
			// UserPermission tag fails here.
			UserPermission permission = (UserPermission)GetControlTag(checkBox);
			if (IsChecked(checkBox))
			{
				settings.Permissions |= permission;
			}
			else
			{
				settings.Permissions &= ~permission;
			}
			settings.SaveSettings();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBrowseAudioFolder(object b, EventArgs x)
		{
			// The dialog opens at the current folder. Cancelling keeps the old path, but settings
			// are saved in either case.
			SetFolderBrowserShowNewFolderButton(folderBrowserDialog, true);
			SetFolderBrowserSelectedPath(folderBrowserDialog, settings.AudioFolder);
			SetFolderBrowserDescription(folderBrowserDialog, "Select your VOICEVOX audio folder");
			if (ShowCommonDialog(folderBrowserDialog, this) == System.Windows.Forms.DialogResult.OK)
			{
				settings.AudioFolder = GetFolderBrowserSelectedPath(folderBrowserDialog);
			}
			settings.SaveSettings();
		}

		private void OnListBoxSelectionChanged(object b, EventArgs x)
		{
			// outputBrowseButton is enabled only while the list has a selection.
			SetEnabled(outputBrowseButton, GetListBoxSelectedItem((ListBox)b) != null);
		}

		private void OnEntryTextChanged(object b, EventArgs x)
		{
			// The button is enabled only for non-empty text, the same test OnAddEntryClicked
			// applies before adding.
			SetEnabled(outputClearButton, !IsNullOrEmptyText(GetText(outputPathTextBox)));
		}

		private void OnAddEntryClicked(object b, EventArgs x)
		{
			string entry = GetText(outputPathTextBox);
			// Empty text is ignored. There is no duplicate check, so the same name can be added
			// twice, to both the list box and ignoredUsers.
			if (IsNullOrEmptyText(entry))
			{
				return;
			}
			// The list box and ignoredUsers are updated together so they stay the same; the result
			// is saved at once.
			AddListBoxItem(GetComboItems(outputFilesList), entry);
			settings.ignoredUsers.Add(entry);
			settings.SaveSettings();
			// Clearing the text and disabling the button prepares the box for the next entry.
			SetText(outputPathTextBox, string.Empty);
			SetEnabled(outputClearButton, false);
		}

		private void OnRemoveEntryClicked(object b, EventArgs x)
		{
			// An index of -1 means nothing is selected, so the click does nothing.
			if (GetSelectedIndex(outputFilesList) >= 0)
			{
				// The entry is removed by value, not by index, from both the list box and
				// ignoredUsers.
				string entry = GetListBoxSelectedItem(outputFilesList) as string;
				RemoveListBoxItem(GetComboItems(outputFilesList), entry);
				settings.ignoredUsers.Remove(entry);
				settings.SaveSettings();
				// Clearing the selection means a second click finds index -1 and does nothing.
				SetListBoxSelectedItem(outputFilesList, null);
			}
		}

		private void OnSecondListBoxSelectionChanged(object b, EventArgs x)
		{
			// Same rule for the second list: treeExpandButton is enabled only while an item is
			// selected.
			SetEnabled(treeExpandButton, GetListBoxSelectedItem((ListBox)b) != null);
		}

		private void OnSecondEntryTextChanged(object b, EventArgs x)
		{
			// ResetButton is enabled only while NewPatternBox holds text.
			SetEnabled(ResetButton, !IsNullOrEmptyText(GetText(NewPatternBox)));
		}
	}

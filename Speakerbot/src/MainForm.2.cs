using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyEnabledState(object sender, EventArgs e)
	{
		Chatter obj = GetControlTag(contextMenu) as Chatter;
		if (obj == null)
		{
			throw CreateArgumentNullException(Module.s<string>(596222288));
		}
		catalog.SetEditable(obj, !IsMenuItemChecked(editMenuItem));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyPreviewState(object sender, EventArgs e)
	{
		Chatter obj = GetControlTag(contextMenu) as Chatter;
		if (obj == null)
		{
			throw CreateArgumentNullException(Module.s<string>(596222288));
		}
		catalog.SetExportable(obj, !IsMenuItemChecked(exportMenuItem));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ConfirmSelection(object sender, EventArgs e)
	{
		Chatter obj = GetControlTag(contextMenu) as Chatter;
		if (obj == null)
		{
			throw CreateArgumentNullException(Module.t<string>(-20460610));
		}
		else if (ServiceProviderServiceExtensions.GetRequiredService<Factory<EntryEditorForm>>(HeadlessServiceHost.Services).GetValue().EditChatter(this, obj))
		{
			RefreshChatters();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PromptForName(object sender, EventArgs e)
	{
		Chatter obj = GetControlTag(contextMenu) as Chatter;
		if (obj == null)
		{
			throw CreateArgumentNullException(Module.t<string>(-20460610));
		}
		TextPrompt obj2 = new TextPrompt();
		string text = obj2.Show(this, Module.r<string>(949058568), obj.Nickname);
		if (!(text == null))
		{
			catalog.SetNickname(obj, text);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ClearSelectedItem(object sender, EventArgs e)
	{
		Chatter obj = GetControlTag(contextMenu) as Chatter;
		if (obj == null)
		{
			throw CreateArgumentNullException(Module.s<string>(596222288));
		}
		catalog.SetNickname(obj, null);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void CaptureSelectedVoiceId(object sender, EventArgs e)
	{
		if (GetSelectedCount(GetSelectedItems(columnsList)) == 1)
		{
			ProfileListItem obj = GetSelectedItemAt(GetSelectedItems(columnsList), 0) as ProfileListItem;
			if (obj != null)
			{
				Chatter obj2 = GetSelectedChatter();
				AudioSource obj3 = helpers.CreateAudioSource(ConcatenateStrings(Module.r<string>(-1050057173), obj2.Name));
				helpers.ApplyProfile(obj3, obj.Profile.GetVoiceSettings());
				obj2.VoiceId = obj3.Id;
				return;
			}
			throw CreateArgumentException(Module.r<string>(641346761));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshVoiceId(object sender, EventArgs e)
	{
		if (GetSelectedCount(GetSelectedItems(columnsList)) == 1)
		{
			ProfileListItem obj = GetSelectedItemAt(GetSelectedItems(columnsList), 0) as ProfileListItem;
			if (obj != null)
			{
				Chatter obj2 = GetSelectedChatter();
				Guid? voiceId = obj2.VoiceId;
				if (voiceId.HasValue)
				{
					helpers.UpdateProfile(obj2.VoiceId, obj.Profile.GetVoiceSettings());
					return;
				}
				AudioSource obj3 = helpers.CreateAudioSource(ConcatenateStrings(Module.s<string>(-877516454), obj2.Name));
				helpers.ApplyProfile(obj3, obj.Profile.GetVoiceSettings());
				obj2.VoiceId = obj3.Id;
				return;
			}
			throw CreateArgumentException(Module.p<string>(-1029051832));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ResetVoiceHistory(object sender, EventArgs e)
	{
		if (GetSelectedCount(GetSelectedItems(columnsList)) == 1)
		{
			if (!(GetSelectedItemAt(GetSelectedItems(columnsList), 0) is ProfileListItem))
			{
				throw CreateArgumentException(Module.q<string>(1000748767));
			}
			Chatter obj2 = GetSelectedChatter();
			searchEngine.ClearPastVoicesFor(obj2);
			ClearSelectedItems(GetSelectedItems(columnsList));
			ClearListItems(GetListItems(columnsList));
		}
	}

	private void HandleListRightClick(object sender, MouseEventArgs e)
	{
		if (GetMouseButton(e) == MouseButtons.Right)
		{
			ListViewHitTestInfo obj = HitTestListView(columnsList, GetMouseX(e), GetMouseY(e));
			Chatter obj3 = GetSelectedChatter();
			SetToolStripItemVisible(rowPasteItem, value: false);
			SetToolStripItemVisible(rowDeleteItem, value: false);
			SetToolStripItemVisible(rowMenuSeparator, value: false);
			int pastVoicesCountFor = searchEngine.GetPastVoicesCountFor(obj3);
			SetToolStripItemVisible(rowCopyItem, pastVoicesCountFor > 0);
			ProfileListItem obj2 = GetHitTestItem(obj) as ProfileListItem;
			if (obj2 != null)
			{
				SetControlTag(rowContextMenu, obj2);
				SetToolStripItemEnabled(rowCopyItem, value: true);
				SetToolStripItemVisible(rowPasteItem, value: true);
				SetToolStripItemVisible(rowDeleteItem, value: true);
				SetToolStripItemVisible(rowMenuSeparator, value: true);
			}
			ShowDropDownAt(rowContextMenu, GetCursorPosition());
		}
	}

	private void HandleTargetDoubleClick(object sender, MouseEventArgs e)
	{
		DataEventArgs obj = GetListBoxSelectedItem(targetList) as DataEventArgs;
		if (obj != null)
		{
			botState.Send(obj);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SelectMatchingVoice(object sender, EventArgs e)
	{
		VoiceIdFilter filter = new VoiceIdFilter();
		if (GetSelectedCount(GetSelectedItems(exportList)) != 1)
		{
			SetEnabled(revokeButton, !IsNullOrEmptyText(GetText(userTextBox)));
			SetEnabled(grantButton, value: false);
			return;
		}
		ListViewItem obj = GetSelectedItemAt(GetSelectedItems(exportList), 0);
		filter.item = obj as VoiceListItem;
		if (filter.item == null)
		{
			throw CreateArgumentException(Module.p<string>(527251544));
		}
		SetText(userTextBox, filter.item.Model.Command);
		int value = devices.ToList().FindIndex(filter.IsVoiceMatch);
		SetSelectedIndex(bufferCombo, value);
		SetEnabled(revokeButton, !IsNullOrEmptyText(GetText(userTextBox)));
		SetEnabled(grantButton, value: true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyComboVoice(object sender, EventArgs e)
	{
		if (GetSelectedCount(GetSelectedItems(exportList)) == 1)
		{
			VoiceListItem obj = GetSelectedItemAt(GetSelectedItems(exportList), 0) as VoiceListItem;
			if (obj != null)
			{
				if (GetSelectedValue((ComboBox)sender) == null)
				{
					return;
				}
				if (GetSelectedValue((ComboBox)sender) is AudioSourceView obj2)
				{
					obj.Model.Voice = obj2.Id;
					return;
				}
				throw CreateArgumentException(Module.p<string>(141111537));
			}
			throw CreateArgumentException(Module.s<string>(-2111469368));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RemoveVoiceEntry(object sender, EventArgs e)
	{
		if (GetSelectedCount(GetSelectedItems(exportList)) == 1)
		{
			VoiceListItem obj = GetSelectedItemAt(GetSelectedItems(exportList), 0) as VoiceListItem;
			if (obj != null)
			{
				RemoveListItemAt(GetListItems(exportList), GetItemIndex(obj));
				obj.Unsubscribe();
				settings.Overrides.Commands.Remove(obj.Model);
				settings.Save();
				SetEnabled(revokeButton, !IsNullOrEmptyText(GetText(userTextBox)));
				SetEnabled(grantButton, value: false);
				return;
			}
			throw CreateArgumentException(Module.r<string>(12925145));
		}
	}

	private void AddVoiceEntry(object sender, EventArgs e)
	{
		VoiceCommand voiceCommand = new VoiceCommand();
		voiceCommand.Command = GetText(userTextBox);
		AddListItem(GetListItems(exportList), new VoiceListItem(voiceCommand));
		settings.Overrides.Commands.Add(voiceCommand);
		settings.Save();
		ClearSelectedItems(GetSelectedItems(exportList));
		SetText(userTextBox, string.Empty);
	}

	private void UpdateEnabledFlag(object sender, EventArgs e)
	{
		SetEnabled(revokeButton, !IsNullOrEmptyText(GetText(userTextBox)));
	}

	private void ToggleRequiredPermission(object sender, EventArgs e)
	{
		CheckBox checkBox = (CheckBox)sender;
		Permission flag = (Permission)GetControlTag(checkBox);
		PermissionsOverwrite permissionsOverwrite = settings.Overrides;
		if (IsChecked(checkBox))
		{
			permissionsOverwrite.Permissions |= flag;
		}
		else
		{
			permissionsOverwrite.Permissions = permissionsOverwrite.Permissions & ~flag;
		}
		settings.Save();
	}

	private void AddSpeakerName(object sender, EventArgs e)
	{
		string text = GetText(printCopiesTextBox);
		if (!IsNullOrEmptyText(text) && !settings.SpeakerNames.Contains(text))
		{
			SetText(printCopiesTextBox, string.Empty);
			settings.SpeakerNames.Add(text);
			AddListBoxItem(GetComboItems(printQueueList), text);
			settings.Save();
			SetEnabled(printStartButton, value: false);
		}
	}
}

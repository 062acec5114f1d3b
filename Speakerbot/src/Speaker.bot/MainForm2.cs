/*
 * Event handlers for the main form's settings controls, with every change going into the shared
 * `settings` object. The voice-command handlers keep three things in step: the
 * `voiceCommandListView` rows, the `CommandSettings.Commands` list, and the enabled state of the
 * add and remove buttons. List edits, permission toggles and voice-type removal call
 * `settings.Save()` at once, while the credential and file-path handlers only write the value in
 * memory. Each `On...Click` handler starts its own async state machine, bound to this form, and
 * does no other work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Speaker.Controls;
using global::Speaker.Controls.Credential;
using Speaker.Controls.General;
using Speaker.Enums;
using Speaker.Events;
using Speaker.Holders;
using Speaker.PubSub;
using Speaker.Redemption;
using Speaker.Service;
using Speaker.Voice;
using Speaker.Voice.Polly.Neural;
using Speaker.Voice.Standard;
using Streamer.bot.Common.Data;
using Twitch.ClientApi;
using Twitch.Common.Models.Api;
using Twitch_Speaker.Core.Data;
using Twitch_Speaker.Core.Instances;
using Twitch_Speaker.Forms.Dialogs;
using Twitch_Speaker.Forms.Dialogs.Ignore;
using Twitch_Speaker.Speaker;
public partial class MainForm2 : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleVoiceItemSelected(object b, EventArgs x)
	{
		// The comparer carries the selected row in `Config`, so `FindIndex(comparer.IsSameVoice)`
		// can search `voiceBindings` for the entry that matches that row's voice.
		VoiceIdComparer comparer = new VoiceIdComparer();
		// With zero or several rows selected, nothing can be removed, and adding depends only on
		// whether the text box holds non-whitespace text.
		if (this.voiceCommandListView.SelectedItems.Count != 1)
		{
			this.addVoiceCommandButton.Enabled = !string.IsNullOrWhiteSpace(this.voiceCommandTextBox.Text);
			this.removeVoiceCommandButton.Enabled = false;
			return;
		}
		ListViewItem listViewItem = this.voiceCommandListView.SelectedItems[0];
		comparer.Config = listViewItem as VoiceListItem;
		if (comparer.Config != null)
		{
			this.voiceCommandTextBox.Text = comparer.Config.Model.Command;
			// `FindIndex` returns -1 when no binding matches, and a `SelectedIndex` of -1 clears
			// the combo box selection instead of throwing.
			this.voiceComboBox.SelectedIndex = this.voiceBindings.ToList().FindIndex(comparer.IsSameVoice);
			this.addVoiceCommandButton.Enabled = !string.IsNullOrWhiteSpace(this.voiceCommandTextBox.Text);
			this.removeVoiceCommandButton.Enabled = true;
			return;
		}
		// A selected row that is not a `VoiceListItem` breaks the rule that the list holds only
		// those rows, so this is treated as an error.
		throw new RuleNotImplementedException(Module.p<string>(-1599750497));
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleVoiceComboChanged(object b, EventArgs x)
	{
		VoiceListItem voiceListItem;
		// The combo box only edits a row while exactly one row is selected; in every other case
		// the choice is ignored.
		if (this.voiceCommandListView.SelectedItems.Count != 1)
		{
			return;
		}
		voiceListItem = this.voiceCommandListView.SelectedItems[0] as VoiceListItem;
		if (voiceListItem == null)
		{
			throw new RuleNotImplementedException(Module.s<string>(-1403138344));
		}
		// A cleared combo selection, such as `SelectedIndex` -1 from the selection handler, leaves
		// the row's voice unchanged.
		if (((ComboBox)b).SelectedItem == null)
		{
			return;
		}
		ProfileWrapper profileWrapper = ((ComboBox)b).SelectedItem as ProfileWrapper;
		if (profileWrapper == null)
		{
			throw new RuleNotImplementedException(Module.p<string>(1598608791));
		}
		// Only the in-memory model is updated here; this handler makes no `Save` call.
		voiceListItem.Model.Voice = profileWrapper.DeviceId;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleVoiceRemoveClick(object b, EventArgs x)
	{
		if (this.voiceCommandListView.SelectedItems.Count != 1)
		{
			return;
		}
		VoiceListItem voiceListItem = this.voiceCommandListView.SelectedItems[0] as VoiceListItem;
		if (voiceListItem == null)
		{
			throw new RuleNotImplementedException(Module.p<string>(-1599750497));
		}
		// The row is detached before it leaves the list view. Its `Model` is then removed from the
		// settings list, and only after that are the settings persisted.
		voiceListItem.Detach();
		this.voiceCommandListView.Items.Remove(voiceListItem);
		this.settings.CommandSettings.Commands.Remove(voiceListItem.Model);
		this.settings.Save();
		// After removal nothing is selected, so remove is disabled and add again follows the text
		// box.
		this.addVoiceCommandButton.Enabled = !string.IsNullOrWhiteSpace(this.voiceCommandTextBox.Text);
		this.removeVoiceCommandButton.Enabled = false;
	}
	private void HandleVoiceAddClick(object b, EventArgs x)
	{
		// A new command gets only its text; `Voice` keeps its default until a voice is picked in
		// the combo box.
		VoiceCommand Item = new VoiceCommand
		{
			Command = this.voiceCommandTextBox.Text
		};
		// The same `VoiceCommand` instance goes into both the list row and
		// `CommandSettings.Commands`.
		this.voiceCommandListView.Items.Add(new VoiceListItem(Item));
		this.settings.CommandSettings.Commands.Add(Item);
		this.settings.Save();
		this.voiceCommandListView.SelectedItems.Clear();
		this.voiceCommandTextBox.Text = string.Empty;
	}
	private void HandleKeyTextChanged(object b, EventArgs x)
	{
		this.addVoiceCommandButton.Enabled = !string.IsNullOrWhiteSpace(this.voiceCommandTextBox.Text);
	}
	private void HandlePermissionCheckChanged(object b, EventArgs x)
	{
		// Each permission check box carries its `ChatterRoles` flag in `Tag`, so one handler can
		// serve every box.
		CheckBox checkBox = (CheckBox)b;
		ChatterRoles item = (ChatterRoles)checkBox.Tag;
		// For example, with Permissions = A|B, unchecking B computes (A|B) & ~B = A. Checking a
		// flag that is already set leaves the value unchanged.
		if (checkBox.Checked)
		{
			this.settings.CommandSettings.Permissions |= item;
		}
		else
		{
			this.settings.CommandSettings.Permissions &= ~item;
		}
		this.settings.Save();
	}
	private void HandleAwsAccessKeyChanged(object b, EventArgs x)
	{
		// These credential setters store the raw text on each change without saving; persisting it
		// is left to whatever calls `settings.Save()` later.
		this.settings.Tts.AwsAccessKeyId = ((TextBox)b).Text;
	}
	private void HandleAwsSecretKeyChanged(object b, EventArgs x)
	{
		this.settings.Tts.AwsSecretAccessKey = ((TextBox)b).Text;
	}
	[AsyncStateMachine(typeof(LoadVoicesStateMachine))]
	private void OnLoadVoicesClick(object b, EventArgs x)
	{
		// Every async click handler follows the same pattern: create a default state machine and
		// give it a fresh void builder and this form. `State` -1 marks it as not yet started.
		// `Start` runs it synchronously up to its first incomplete await, so the click returns
		// while the work is still in progress.
		LoadVoicesStateMachine stateMachine = default(LoadVoicesStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(RefreshVoicesStateMachine))]
	private void OnRefreshVoicesClick(object b, EventArgs x)
	{
		RefreshVoicesStateMachine stateMachine = default(RefreshVoicesStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(EnableVoiceStateMachine))]
	private void OnSynthesizeTestClick(object b, EventArgs x)
	{
		EnableVoiceStateMachine stateMachine = default(EnableVoiceStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(SaveSettingsStateMachine))]
	private void OnSaveSettingsClick(object b, EventArgs x)
	{
		SaveSettingsStateMachine stateMachine = default(SaveSettingsStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(AzureSpeakStateMachine))]
	private void OnTestAzureClick(object b, EventArgs x)
	{
		AzureSpeakStateMachine stateMachine = default(AzureSpeakStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(TestWatsonStateMachine))]
	private void OnTestWatsonClick(object b, EventArgs x)
	{
		TestWatsonStateMachine stateMachine = default(TestWatsonStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(AllaVelSpeakStateMachine))]
	private void OnAllaVelSpeakClick(object b, EventArgs x)
	{
		AllaVelSpeakStateMachine stateMachine = default(AllaVelSpeakStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(TestAmazonStateMachine))]
	private void OnTestAmazonClick(object b, EventArgs x)
	{
		TestAmazonStateMachine stateMachine = default(TestAmazonStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	[AsyncStateMachine(typeof(MonsterConfigStateMachine))]
	private void OnTestAllaVelClick(object b, EventArgs x)
	{
		MonsterConfigStateMachine stateMachine = default(MonsterConfigStateMachine);
		stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
		stateMachine.Form = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
	private void HandleAzureKeyChanged(object b, EventArgs x)
	{
		this.settings.Tts.AzureSubscriptionKey = ((TextBox)b).Text;
	}
	private void HandleAzureRegionChanged(object b, EventArgs x)
	{
		this.settings.Tts.AzureServiceRegion = ((TextBox)b).Text;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandlePasswordMaskToggled(object b, EventArgs x)
	{
		// `PasswordChar` '\0' means no masking, so each click switches between masked ('●') and
		// plain text.
		this.maskedKeyTextBox.PasswordChar = ((this.maskedKeyTextBox.PasswordChar == '\0') ? '●' : '\0');
		// The label check ignores case. Text that matches neither label is reset to the first
		// label.
		this.togglePasswordButton.Text = (this.togglePasswordButton.Text.Equals(Module.t<string>(1243169509), StringComparison.OrdinalIgnoreCase) ? Module.t<string>(1816693731) : Module.t<string>(1243169509));
	}
	private void HandleVoiceTypeRemoveClick(object b, EventArgs x)
	{
		// This needs a selected item. A null `SelectedItem` cannot be unboxed to the enum, and the
		// type must also have an entry in `voiceTypeButtons` for the indexer below.
		Speaker.Enums.VoiceType voiceType = (Speaker.Enums.VoiceType)this.enabledVoiceTypeListBox.SelectedItem;
		// The type is removed from the settings, `catalog2` and the local `voiceTypes` list, and
		// its add button is re-enabled so the type can be added again.
		this.settings.Tts.EnabledVoices.Remove(voiceType);
		this.catalog2.RemoveVoiceType(voiceType);
		this.voiceTypes.Remove(voiceType);
		this.voiceTypeButtons[voiceType].Enabled = true;
		// Once the last voice type is gone, `playButton` is disabled.
		if (this.voiceTypes.Count == 0)
		{
			this.playButton.Enabled = false;
		}
		this.settings.Save();
	}
	private void EnableSaveButton(object b, EventArgs x)
	{
		// Despite the method's name, this handler only enables `playButton`.
		this.playButton.Enabled = true;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleGoogleFileBrowseClick(object b, EventArgs x)
	{
		this.openFileDialog.DefaultExt = Module.q<string>(1319363148);
		this.openFileDialog.Filter = Module.s<string>(1912006254);
		// The dialog is seeded with the current path so it opens at the file already chosen.
		this.openFileDialog.FileName = this.googleJsonFileTextBox.Text;
		// The text box and the settings change only when the user confirms with OK; a cancelled
		// dialog leaves both as they were, and nothing is saved here.
		if (this.openFileDialog.ShowDialog() == DialogResult.OK)
		{
			this.googleJsonFileTextBox.Text = this.openFileDialog.FileName;
			this.settings.Tts.GoogleJsonConfig = this.openFileDialog.FileName;
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleWatsonFileBrowseClick(object b, EventArgs x)
	{
		this.openFileDialog.DefaultExt = Module.p<string>(1745667629);
		this.openFileDialog.Filter = Module.r<string>(-1279937104);
		this.openFileDialog.FileName = this.watsonFileTextBox.Text;
		// As in the browse handler above, a dialog result other than OK returns before either
		// field is touched.
		if (this.openFileDialog.ShowDialog() != DialogResult.OK)
		{
			return;
		}
		this.watsonFileTextBox.Text = this.openFileDialog.FileName;
		this.settings.Tts.WatsonServiceFile = this.openFileDialog.FileName;
	}
	private void HandleAcapelaUsernameChanged(object b, EventArgs x)
	{
		// Like the other credential setters, these store the text box value on every change and do
		// not persist it.
		this.settings.Tts.AcapelaUsername = ((TextBox)b).Text;
	}
	private void HandleAcapelaPasswordChanged(object b, EventArgs x)
	{
		this.settings.Tts.AcapelaPassword = ((TextBox)b).Text;
	}
	private void HandleAllaVelUsernameChanged(object b, EventArgs x)
	{
		this.settings.Tts.AllaVelUsername = ((TextBox)b).Text;
	}
	private void HandleAllaVelPasswordChanged(object b, EventArgs x)
	{
		this.settings.Tts.AllaVelPassword = ((TextBox)b).Text;
	}
}

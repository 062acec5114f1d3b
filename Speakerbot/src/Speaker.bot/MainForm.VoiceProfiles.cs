/*
 * Manages named voice profiles. A combo box lists a null-Id entry for no profile plus one entry
 * per stored profile. Choosing an entry stores its Id in settings, enables the four voice list
 * boxes only for a real profile, rebuilds them and applies the profile through EventSource.
 * Double-clicking moves a voice name between paired lists: available and ignored map to the
 * profile's Locales, and candidate and included map to its Voices. Each move saves settings and
 * reapplies the profile. Device check events and the volume slider are also handled here.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PopulateProfiles()
	{
		// The null-Id entry at index 0 means no profile; OnDeleteProfileClick returns the
		// selection to this index.
		profiles.Add(new AudioDeviceLocalViewModel
		{
			DisplayName = Module.q<string>(-1895026885),
			Id = default(Guid?)
		});
		foreach (SpeechProfile item in settings.ignoredVoicesProfiles)
		{
			profiles.Add(new AudioDeviceLocalViewModel(item));
		}
		// FindIndex gives -1 when no entry matches IsIgnoredVoice, and a SelectedIndex of -1
		// leaves the combo box with nothing selected.
		int num = profiles.ToList().FindIndex(IsIgnoredVoice);
		// A separate BindingContext keeps the combo box's position in profiles from being shared
		// with other controls bound to the same list.
		profileComboBox.BindingContext = new BindingContext();
		profileComboBox.DataSource = profiles;
		profileComboBox.SelectedIndex = num;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnProfileSelected(object sender, EventArgs e)
	{
		AudioDeviceLocalViewModel item = profileComboBox.SelectedItem as AudioDeviceLocalViewModel;
		if (item == null)
		{
			throw new ArgumentException(Module.t<string>(1201433562));
		}
		deleteProfileButton.Enabled = item.Id.HasValue;
		settings.IgnoredVoicesProfile = item.Id;
		nameTextBox2.Text = ((!item.Id.HasValue) ? string.Empty : item.DisplayName);
		// Stays null when no stored profile's Id equals the entry's Id, as for the null-Id entry.
		selectedProfile = settings.ignoredVoicesProfiles.FirstOrDefault((SpeechProfile profile) => profile.Id == item.Id);
		availableVoicesBox.Enabled = item.Id.HasValue;
		includedVoicesBox.Enabled = item.Id.HasValue;
		candidateVoicesBox.Enabled = item.Id.HasValue;
		ignoredVoicesBox.Enabled = item.Id.HasValue;
		RefreshVoiceLists();
		EventSource.ApplyVoiceProfile(selectedProfile);
	}

	private void OnNameChanged(object sender, EventArgs e)
	{
		addProfileButton.Enabled = !string.IsNullOrEmpty(nameTextBox2.Text);
	}

	private void OnAddProfileClick(object sender, EventArgs e)
	{
		string text = nameTextBox2.Text.Trim();
		// Names are compared after trimming; a duplicate name leaves everything unchanged and the
		// add button enabled.
		if (!settings.ignoredVoicesProfiles.Any((SpeechProfile profile) => profile.Name == text))
		{
			SpeechProfile speechProfile = new SpeechProfile();
			speechProfile.Id = Guid.NewGuid();
			speechProfile.Name = text;
			settings.ignoredVoicesProfiles.Add(speechProfile);
			AudioDeviceLocalViewModel item = new AudioDeviceLocalViewModel(speechProfile);
			profiles.Add(item);
			addProfileButton.Enabled = false;
			profileComboBox.SelectedItem = item;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnDeleteProfileClick(object sender, EventArgs e)
	{
		AudioDeviceLocalViewModel item = profileComboBox.SelectedItem as AudioDeviceLocalViewModel;
		if (item == null)
		{
			throw new ArgumentException(Module.t<string>(1201433562));
		}
		// Uses selectedProfile, which OnProfileSelected set for the current entry; selection moves
		// to index 0 before the item is removed from profiles.
		settings.ignoredVoicesProfiles.Remove(selectedProfile);
		profileComboBox.SelectedIndex = 0;
		item.Detach();
		profiles.Remove(item);
	}

	private void OnAvailableVoiceMouseDoubleClick(object sender, MouseEventArgs e)
	{
		// -1 means nothing is selected, so the double-click changes nothing.
		if (availableVoicesBox.SelectedIndex == -1)
		{
			return;
		}
		string text = availableVoicesBox.SelectedItem as string;
		// Names added to Locales are the ones RefreshVoiceLists later shows in ignoredVoicesBox.
		selectedProfile.Locales.Add(text);
		settings.Save();
		ignoredVoicesBox.Items.Add(text);
		availableVoicesBox.Items.Remove(text);
		EventSource.ApplyVoiceProfile(selectedProfile);
	}

	private void OnIgnoredVoiceMouseDoubleClick(object sender, MouseEventArgs e)
	{
		if (ignoredVoicesBox.SelectedIndex == -1)
		{
			return;
		}
		string text = ignoredVoicesBox.SelectedItem as string;
		availableVoicesBox.Items.Add(text);
		ignoredVoicesBox.Items.Remove(text);
		selectedProfile.Locales.Remove(text);
		settings.Save();
		EventSource.ApplyVoiceProfile(selectedProfile);
	}

	private void OnCandidateVoiceMouseDoubleClick(object sender, MouseEventArgs e)
	{
		if (candidateVoicesBox.SelectedIndex == -1)
		{
			return;
		}
		string text = candidateVoicesBox.SelectedItem as string;
		includedVoicesBox.Items.Add(text);
		candidateVoicesBox.Items.Remove(text);
		// Names added to Voices are the ones RefreshVoiceLists later shows in includedVoicesBox.
		selectedProfile.Voices.Add(text);
		settings.Save();
		EventSource.ApplyVoiceProfile(selectedProfile);
	}

	private void OnIncludedVoiceMouseDoubleClick(object sender, MouseEventArgs e)
	{
		if (includedVoicesBox.SelectedIndex == -1)
		{
			return;
		}
		string text = includedVoicesBox.SelectedItem as string;
		includedVoicesBox.Items.Remove(text);
		candidateVoicesBox.Items.Add(text);
		settings.Save();
		selectedProfile.Voices.Remove(text);
		EventSource.ApplyVoiceProfile(selectedProfile);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshVoiceLists()
	{
		// May be called off the UI thread; BeginInvoke queues the same call on the UI thread and
		// this call returns at once.
		if (InvokeRequired)
		{
			BeginInvoke(new Action(RefreshVoiceLists));
			return;
		}
		Guid? ignoredVoicesProfile = settings.IgnoredVoicesProfile;
		// A null Id becomes Guid.Empty; with no matching profile an empty SpeechProfile is used,
		// so every voice lands in the available and candidate lists.
		Guid profileId = ignoredVoicesProfile.HasValue ? ignoredVoicesProfile.GetValueOrDefault() : Guid.Empty;
		SpeechProfile speechProfile = settings.ignoredVoicesProfiles.FirstOrDefault((SpeechProfile profile) => profile.Id == profileId);
		if (speechProfile == null)
		{
			speechProfile = new SpeechProfile();
		}
		List<string> list = speechProfile.Voices.ToList();
		List<string> list2 = speechProfile.Locales.ToList();
		// Example: voices A, B and C with Locales {B} give available A, C and ignored B. Only
		// these two lists are sorted by name.
		IEnumerable<string> enumerable = EventSource.Voices.Select((VoiceInfo voice) => voice.Name).Except(list2);
		availableVoicesBox.Items.Clear();
		availableVoicesBox.Items.AddRange(enumerable.OrderBy((string name) => name).Cast<object>().ToArray());
		ignoredVoicesBox.Items.Clear();
		ignoredVoicesBox.Items.AddRange(list2.OrderBy((string name) => name).Cast<object>().ToArray());
		IEnumerable<string> source = EventSource.Voices.Select((VoiceInfo voice) => voice.Name).Except(list);
		candidateVoicesBox.Items.Clear();
		candidateVoicesBox.Items.AddRange(source.Cast<object>().ToArray());
		includedVoicesBox.Items.Clear();
		includedVoicesBox.Items.AddRange(list.Cast<object>().ToArray());
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVolumeScrolled(object sender, EventArgs e)
	{
		// The track bar value is a percentage; for example, 75 becomes a volume of 0.75.
		float num = (float)volumeTrackBar.Value / 100f;
		volumeLabel.Text = string.Format(Module.r<string>(300207537), num);
		settings.Volume = num;
	}

	private void OnDeviceItemChecked(object sender, DeviceModel e)
	{
		// Re-queues itself on the UI thread with the same sender and device, then returns.
		if (InvokeRequired)
		{
			BeginInvoke(new Action(delegate
			{
				OnDeviceItemChecked(sender, e);
			}));
			return;
		}
		speakerItems.Add(new SelectedSpeakerSettings(e));
		DeviceListItem deviceListItem = new DeviceListItem(e);
		// Clearing the selection first leaves the new item as the only selected row, and
		// EnsureVisible scrolls the list to it.
		deviceListView.SelectedItems.Clear();
		deviceListView.Items.Add(deviceListItem);
		deviceListItem.Selected = true;
		deviceListItem.EnsureVisible();
	}
}

/*
 * Manages voice profiles: a combo box lists a placeholder entry with a null Id plus one proxy per
 * stored profile, and choosing an entry stores its Id in settings, toggles the four voice lists
 * and refills them through RebuildLists. Each list click moves one voice to its paired list, edits
 * the matching collection on the profile cached in _vlZAVyvSrEpbuHmiba9Tyms0v1e, calls
 * settings._egGDc8ck9GckEaraDtPxkr36mxi and passes that profile to catalog2. Adding and removing
 * profiles change both settings.ignoredVoicesProfiles and the combo's bound collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm2 : Form {
	/// <summary>
	/// The buttons are enabled only with exactly one selection; a single selected item that is not
	/// a WeightListItem throws.
	/// </summary>
	private void RefreshItemDetails(object sender, EventArgs e) {
		if (eventsListView.SelectedItems.Count != 1) {
			deleteButton.Enabled = false;
			addButton2.Enabled = false;
		} else if (eventsListView.SelectedItems[0] is WeightListItem item) {
			addButton2.Enabled = true;
			deleteButton.Enabled = true;

			inputTextBox.Text = item.Model.Weight.ToString(Module.p<string>(-922903074));
			enabledCheck.Checked = item.Model.Enabled;
			nameBox.Text = item.Model.String;
		}
		else throw new InvalidOperationException(Module.s<string>(-1242134128));
	}

	private void LoadProfiles() {
		// This null-Id entry means no profile; ShowSelectedProfile disables the voice lists when
		// it is chosen.
		_bugSDiny3iZBm7FArD3ShoQiTtx.Add(new SourceProxy {
			Name = Module.s<string>(1690435265),
			Id = null
		});

		foreach (var profile in settings.ignoredVoicesProfiles) _bugSDiny3iZBm7FArD3ShoQiTtx.Add(new SourceProxy(profile));

		// FindIndex returns -1 when no entry matches, which leaves the combo with no selection.
		var index = _bugSDiny3iZBm7FArD3ShoQiTtx.ToList().FindIndex(_Hpsm7bC1posrXiVblkXYZoSaYsT);
		// A separate BindingContext keeps this combo's position from being shared with other
		// controls bound to the same list.
		profileCombo.BindingContext = new BindingContext();
		profileCombo.DataSource = _bugSDiny3iZBm7FArD3ShoQiTtx;
		profileCombo.SelectedIndex = index;
	}

	private void ShowSelectedProfile(object sender, EventArgs e) {
		var holder = new ProfileHolder();
		holder.Profile = profileCombo.SelectedItem as SourceProxy;
		if (holder.Profile == null) throw new InvalidOperationException(Module.t<string>(-434996446));

		// Choosing the placeholder sets the stored Id to null and clears the search box.
		settings.IgnoredVoicesProfile = holder.Profile.Id;
		searchBox.Text = settings.IgnoredVoicesProfile == null ? string.Empty : holder.Profile.Name;

		pendingList.Enabled = holder.Profile.Id != null;
		excludedList.Enabled = holder.Profile.Id != null;
		editButton.Enabled = holder.Profile.Id != null;

		// The cached profile is null for the placeholder; the click handlers and RemoveProfile all
		// act on this field.
		_vlZAVyvSrEpbuHmiba9Tyms0v1e = settings.ignoredVoicesProfiles.FirstOrDefault(holder.MatchesProfileId);
		RebuildLists();
		catalog2._qdFfyRXH8XgxqxlzOQNFFwZO2Pf(_vlZAVyvSrEpbuHmiba9Tyms0v1e);

		selectedList.Enabled = holder.Profile.Id != null;
		candidateList.Enabled = holder.Profile.Id != null;
	}

	private void OnSearchTextChanged(object sender, EventArgs e) {
		addButton4.Enabled = !string.IsNullOrWhiteSpace(searchBox.Text);
	}

	private void AddProfile(object sender, EventArgs e) {
		var holder = new NameHolder { _rEBJ0VbrbJkemPGuEx4aXM1V08k = searchBox.Text.Trim() };
		// A duplicate name adds nothing and disables the add button.
		if (settings.ignoredVoicesProfiles.Any(holder.MatchesName)) {

			addButton4.Enabled = false;
			return;
		}

		var profile = new VoiceProfile {
			Id = Guid.NewGuid(),
			Name = holder._rEBJ0VbrbJkemPGuEx4aXM1V08k
		};
		settings.ignoredVoicesProfiles.Add(profile);

		var proxy = new SourceProxy(profile);
		_bugSDiny3iZBm7FArD3ShoQiTtx.Add(proxy);

		profileCombo.SelectedItem = proxy;
	}

	private void RemoveProfile(object sender, EventArgs e) {

		var proxy = profileCombo.SelectedItem as SourceProxy;
		if (proxy == null) throw new InvalidOperationException(Module.t<string>(-434996446));

		// This removes the cached profile, not one looked up from the proxy. Switching to the
		// placeholder before removing the proxy keeps the combo from pointing at a removed item.
		settings.ignoredVoicesProfiles.Remove(_vlZAVyvSrEpbuHmiba9Tyms0v1e);
		profileCombo.SelectedIndex = 0;
		proxy.Detach();
		_bugSDiny3iZBm7FArD3ShoQiTtx.Remove(proxy);
	}

	private void OnCandidateListClick(object sender, MouseEventArgs e) {

		// SelectedIndex is -1 when the click selected nothing, so there is nothing to move.
		if (candidateList.SelectedIndex == -1) return;

		var voice = candidateList.SelectedItem as String;
		candidateList.Items.Remove(voice);
		selectedList.Items.Add(voice);
		// The list and the profile collection change together, then settings and catalog2 are told
		// about the profile.
		_vlZAVyvSrEpbuHmiba9Tyms0v1e._k6BxkRBJZe0duS1BZUYyyqKXgBv.Add(voice);
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
		catalog2._qdFfyRXH8XgxqxlzOQNFFwZO2Pf(_vlZAVyvSrEpbuHmiba9Tyms0v1e);
	}

	private void OnSelectedListClick(object sender, MouseEventArgs e) {

		if (selectedList.SelectedIndex == -1) return;

		var voice = selectedList.SelectedItem as String;
		selectedList.Items.Remove(voice);
		_vlZAVyvSrEpbuHmiba9Tyms0v1e._k6BxkRBJZe0duS1BZUYyyqKXgBv.Remove(voice);
		candidateList.Items.Add(voice);
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
		catalog2._qdFfyRXH8XgxqxlzOQNFFwZO2Pf(_vlZAVyvSrEpbuHmiba9Tyms0v1e);
	}

	private void OnExcludedListClick(object sender, MouseEventArgs e) {

		if (excludedList.SelectedIndex == -1) return;

		var voice = excludedList.SelectedItem as String;
		excludedList.Items.Remove(voice);
		pendingList.Items.Add(voice);
		// Moving a voice from excludedList to pendingList adds it to this collection;
		// OnPendingListClick removes it again.
		_vlZAVyvSrEpbuHmiba9Tyms0v1e._WpxiVEwohyHRG6i9Mh8s9qZ3nbd.Add(voice);
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
		catalog2._qdFfyRXH8XgxqxlzOQNFFwZO2Pf(_vlZAVyvSrEpbuHmiba9Tyms0v1e);
	}

	private void OnPendingListClick(object sender, MouseEventArgs e) {

		if (pendingList.SelectedIndex == -1) return;

		var voice = pendingList.SelectedItem as String;
		pendingList.Items.Remove(voice);
		excludedList.Items.Add(voice);
		_vlZAVyvSrEpbuHmiba9Tyms0v1e._WpxiVEwohyHRG6i9Mh8s9qZ3nbd.Remove(voice);
		settings._egGDc8ck9GckEaraDtPxkr36mxi();
		catalog2._qdFfyRXH8XgxqxlzOQNFFwZO2Pf(_vlZAVyvSrEpbuHmiba9Tyms0v1e);
	}

	private void RebuildLists() {
		// When called from another thread, the method re-runs itself on the UI thread through
		// Invoke.
		if (!InvokeRequired) {
			List<string> selected;
			List<string> pending;

			if (settings.IgnoredVoicesProfile != null) {
				var matcher = new IdMatcher {
					ExpectedId = settings.IgnoredVoicesProfile ?? Guid.Empty
				};

				// A stored Id that names no existing profile throws here.
				var profile = settings.ignoredVoicesProfiles.FirstOrDefault(matcher.MatchesId) ?? throw new InvalidOperationException(Module.s<string>(-915526562));
				pending = profile._WpxiVEwohyHRG6i9Mh8s9qZ3nbd.ToList();
				selected = profile._k6BxkRBJZe0duS1BZUYyyqKXgBv.ToList();
			} else {
				pending = new List<string>();
				selected = new List<string>();
			}

			pendingList.Items.Clear();
			pendingList.Items.AddRange(pending.Cast<Object>().ToArray());

			excludedList.Items.Clear();
			// The excluded list is every catalog voice's text minus the pending ones: voices A, B
			// and C with B pending give A and C. Except also drops duplicates.
			excludedList.Items.AddRange(catalog2.Voices.Select(DelegateCache.GetNodeCaption ??= DelegateCache.Instance.GetWrapperValue).Except(pending).Cast<Object>().ToArray());

			candidateList.Items.Clear();
			// The candidates are the catalog voices minus the selected ones, in sorted order.
			candidateList.Items.AddRange(catalog2.Voices.Select(DelegateCache.GetCaption ??= DelegateCache.Instance.GetWrapperText).Except(selected).OrderBy(DelegateCache.GetKeyText ??= DelegateCache.Instance.PassThroughText).Cast<Object>().ToArray());
			selectedList.Items.Clear();
			selectedList.Items.AddRange(selected.OrderBy(DelegateCache.GetValueText ??= DelegateCache.Instance.EchoText).Cast<Object>().ToArray());

		} else Invoke(new Action(RebuildLists));
	}

	private void OnVolumeChanged(object sender, EventArgs e) {
		// The slider value is scaled to a fraction, so 75 becomes 0.75.
		var volume = _0WEqtFTALzEnEUnImg3hqqZBlHM.Value / 100f;
		volumeLabel.Text = string.Format(Module.r<string>(137402322), volume);
		settings.Volume = volume;
	}
}

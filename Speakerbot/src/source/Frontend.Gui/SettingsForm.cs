/*
 * Manages voice-profile settings through list boxes. Each click handler moves one string between a
 * pair of boxes, records it in the Locales or Voices list of selectedVoice, saves settings, then
 * passes the profile to appEvents.ApplyVoiceProfile. RefreshLists2 rebuilds all four boxes from
 * appEvents.History and the profile chosen by settings.IgnoredVoicesProfile. Other handlers add or
 * remove profiles, set volume, log popups and open a child window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void LoadProfile(object sender, EventArgs e)
    {
        // prepare data
        var filter = new NameMatchFilter
        {
            Name2 = deviceNameTextBox.Text.Trim()
        };

        // If an existing profile matches the trimmed name, nothing is added and the add button
        // keeps its state, so one name never gets a second profile.
        if (settings.IgnoredVoicesProfiles.Any(filter.Matches))
        {
            return;
        }

        var profile = new VoiceProfile();
        profile.Id = Guid.NewGuid();
        profile.Name = filter.Name2;

        // save it
        settings.IgnoredVoicesProfiles.Add(profile);
        // The new profile is wrapped in ItemViewModel, added to presetItems and then selected in
        // the combo box.
        var item = new ItemViewModel(profile);
        presetItems.Add(item);

        // update gui
        channelComboBox.SelectedItem = item;
        addButton3.Enabled = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveSelectedVoice2(object sender, EventArgs e)
    {
        // read data
        var item = channelComboBox.SelectedItem as ItemViewModel;

        // A missing selection, or one that is not an ItemViewModel, throws rather than returning
        // quietly.
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // update backend data
        settings.IgnoredVoicesProfiles.Remove(selectedVoice);

        // update ui
        channelComboBox.SelectedIndex = 0;
        // Selection moves to index 0 before the item leaves presetItems, so the item being removed
        // is no longer the selected one.
        item._HsSP78SaI3ClHA4VEXCaYEGXM7l();
        presetItems.Remove(item);
    }

    /// <summary>
    /// Moves the clicked string into availableVoicesListBox and adds it to Locales. RefreshLists2
    /// fills that box from Locales, so the string stays on that side after a refresh.
    /// </summary>
    private void IgnoredListClick(object sender, MouseEventArgs e)
    {
        // get selected
        if (_0unsun1pfEUf0KXSc7armY9hYg.SelectedIndex == -1)
        {
            return;
        }

        var voice = _0unsun1pfEUf0KXSc7armY9hYg.SelectedItem as string;

        // update ui
        _0unsun1pfEUf0KXSc7armY9hYg.Items.Remove(voice);
        availableVoicesListBox.Items.Add(voice);

        // update config
        selectedVoice.Locales.Add(voice);
        // Every move handler uses the same order: list boxes, then the profile's list, then Save,
        // then ApplyVoiceProfile with the changed profile.
        settings.Save();

        // post check backend configuration
        appEvents.ApplyVoiceProfile(selectedVoice);
    }

    /// <summary>
    /// Reverses IgnoredListClick: the string leaves Locales and goes back to the speaker box.
    /// </summary>
    private void SelectedListClick(object sender, MouseEventArgs e)
    {
        // get selected
        if (availableVoicesListBox.SelectedIndex == -1)
        {
            return;
        }

        var voice = availableVoicesListBox.SelectedItem as string;

        // update backend data
        availableVoicesListBox.Items.Remove(voice);
        selectedVoice.Locales.Remove(voice);

        // update ui
        _0unsun1pfEUf0KXSc7armY9hYg.Items.Add(voice);
        settings.Save();

        // post check backend configuration
        appEvents.ApplyVoiceProfile(selectedVoice);
    }

    /// <summary>
    /// Moves a string from availableList to ignoredList and adds it to Voices, the list
    /// RefreshLists2 shows in ignoredList.
    /// </summary>
    private void AvailableListClick(object sender, MouseEventArgs e)
    {
        // get selected
        if (availableList.SelectedIndex == -1)
        {
            return;
        }

        var voice = availableList.SelectedItem as string;

        // update ui
        availableList.Items.Remove(voice);
        ignoredList.Items.Add(voice);

        // update config
        selectedVoice.Voices.Add(voice);
        settings.Save();
        appEvents.ApplyVoiceProfile(selectedVoice);
    }

    /// <summary>
    /// Reverses AvailableListClick: the string leaves Voices and returns to availableList.
    /// </summary>
    private void RestoreIgnoredVoiceClick(object sender, MouseEventArgs e)
    {
        // get selected
        if (ignoredList.SelectedIndex == -1)
        {
            return;
        }

        var voice = ignoredList.SelectedItem as string;

        // update ui
        ignoredList.Items.Remove(voice);

        // update data
        selectedVoice.Voices.Remove(voice);
        availableList.Items.Add(voice);
        settings.Save();
        appEvents.ApplyVoiceProfile(selectedVoice);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshLists2()
    {
        // validate
        if (InvokeRequired)
        {
            // Re-runs on the UI thread, and the return keeps the body from also running on the
            // calling thread.
            Invoke(new Action(RefreshLists2));
            return;
        }

        var bannedVoices = new List<string>();
        var allowedVoices = new List<string>();

        // convert
        var profileId = settings.IgnoredVoicesProfile;
        // With no profile id, both lists stay empty, so every history entry appears in the
        // left-hand boxes.
        if (profileId.HasValue)
        {
            var filter = new GuidMatchFilter()
            {
                Id2 = settings.IgnoredVoicesProfile ?? Guid.Empty
            };
            var current = settings.IgnoredVoicesProfiles.FirstOrDefault(filter.Matches);

            // An id with no matching profile throws instead of showing empty lists.
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            allowedVoices = current.Voices.ToList();
            bannedVoices = current.Locales.ToList();
        }

        // data update
        var availableSpeakers = appEvents.History.Select(ComparisonCache.Instance.GetSpeakerText).Except(bannedVoices);
        // Except removes both Locales entries and duplicates. For example, history speakers A, B,
        // A with Locales [B] give A here and B below, both sorted.
        _0unsun1pfEUf0KXSc7armY9hYg.Items.Clear();
        _0unsun1pfEUf0KXSc7armY9hYg.Items.AddRange(availableSpeakers.OrderBy(x => x).Cast<object>().ToArray());

        availableVoicesListBox.Items.Clear();
        availableVoicesListBox.Items.AddRange(bannedVoices.OrderBy(x => x).Cast<object>().ToArray());

        // Object texts are filtered the same way by Voices but, unlike the speaker boxes, are not
        // sorted.
        var availableVoices = appEvents.History.Select(ComparisonCache.Instance.GetObjectText).Except(allowedVoices);
        availableList.Items.Clear();
        availableList.Items.AddRange(availableVoices.Cast<object>().ToArray());

        ignoredList.Items.Clear();
        ignoredList.Items.AddRange(allowedVoices.Cast<object>().ToArray());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VolumeTrackScrolled(object sender, EventArgs e)
    {
        // A track value of 75 becomes 0.75, shown as a whole-number percentage and stored as the
        // volume.
        var value = volumeTrack.Value / 100.0f;

        volumeLabel.Text = $"{value:P0}";
        settings.Volume = value;
    }

    private void ShowVoicePopup(object sender, VoiceProfile2 e)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => ShowVoicePopup(sender, e)));
            return;
        }

        // A snapshot is kept, then the new row becomes the only selection and is scrolled into
        // view.
        _Yi4t1Nkec447soW0A0q9PJUMYXA.Add(new ProfileSnapshot(e));

        var item = new _Gd7TWMA4euYyUPmaiBgpG12wo6F(e);
        entryList.Items.Add(item);
        entryList.SelectedItems.Clear();
        item.Selected = true;
        item.EnsureVisible();
    }

    private void SubscribeProfileChanged(object sender, EventArgs e)
    {
        // The window is resolved only once while it lives. Its Disposed handler clears the field,
        // so the next click resolves a new one.
        if (_joJAh9PgcdzX4YdnL79IZLY0Q8B == null)
        {
            _joJAh9PgcdzX4YdnL79IZLY0Q8B = _dBldYEAv7l9RiZ9DuohRlf3JXXB.Resolve();
            _joJAh9PgcdzX4YdnL79IZLY0Q8B.Disposed += OnProfileChanged;
        }

        _joJAh9PgcdzX4YdnL79IZLY0Q8B.ShowAsChild(this);
    }

    private void OnProfileChanged(object sender, EventArgs e)
    {
        _joJAh9PgcdzX4YdnL79IZLY0Q8B.Disposed -= OnProfileChanged;
        _joJAh9PgcdzX4YdnL79IZLY0Q8B = null;
    }

    #region Form: Core

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _pYWkRFNv5dLR2bfCNkPMH26Nhap?.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion
}

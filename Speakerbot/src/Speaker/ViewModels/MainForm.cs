/*
 * Moves voice names between paired list boxes and keeps configReader's Locales and Voices lists in
 * step, saving settings and passing the list to botState after each move. LoadBotProfile fills the
 * four boxes from the chosen ignored-voices profile. Names in botState.pendingSpeech that the
 * profile lacks go to the opposite box. Audio sources are added as views and selected list items,
 * and a settings dialog is created on demand and released when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Designer components are released only on an explicit Dispose, not from a finalizer; the base
    /// Form then frees its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropVoice(object sender, EventArgs e)
    {
        // No selection or a value that is not a ModelWrapper throws before any profile or session
        // state changes.
        var wrapper = deviceSelector.SelectedValue as ModelWrapper;
        if (wrapper is null)
        {
            throw new ArgumentException(Module.p<string>(-1660752270));
        }

        settings.ignoredVoicesProfiles.Remove(configReader);
        deviceSelector.SelectedIndex = 0;
        wrapper.Detach();
        sessions.Remove(wrapper);
    }

    private void EnableVoice(object sender, MouseEventArgs e)
    {
        // An index of -1 means nothing is selected; returning here avoids moving a null item and
        // saving unchanged settings.
        if (selectedVoicesBox.SelectedIndex == -1)
        {
            return;
        }

        var voice = selectedVoicesBox.SelectedItem as string;
        selectedVoicesBox.Items.Remove(voice);
        profileVoicesBox.Items.Add(voice);
        // The list, the saved settings and botState are updated in this order, so all three hold
        // the same voice list.
        configReader.Locales.Add(voice);
        settings.SaveSettings();
        botState.ApplyVoiceList(configReader);
    }

    private void DisableVoice(object sender, MouseEventArgs e)
    {
        if (profileVoicesBox.SelectedIndex == -1)
        {
            return;
        }

        var voice = profileVoicesBox.SelectedItem as string;
        profileVoicesBox.Items.Remove(voice);
        selectedVoicesBox.Items.Add(voice);
        configReader.Locales.Remove(voice);
        settings.SaveSettings();
        botState.ApplyVoiceList(configReader);
    }

    private void AddVoice(object sender, MouseEventArgs e)
    {
        if (otherVoicesBox.SelectedIndex == -1)
        {
            return;
        }

        var voice = otherVoicesBox.SelectedItem as string;
        otherVoicesBox.Items.Remove(voice);
        availableVoicesBox.Items.Add(voice);
        configReader.Voices.Add(voice);
        settings.SaveSettings();
        botState.ApplyVoiceList(configReader);
    }

    private void RemoveVoice(object sender, MouseEventArgs e)
    {
        if (availableVoicesBox.SelectedIndex == -1)
        {
            return;
        }

        var voice = availableVoicesBox.SelectedItem as string;
        availableVoicesBox.Items.Remove(voice);
        configReader.Voices.Remove(voice);
        otherVoicesBox.Items.Add(voice);
        settings.SaveSettings();
        botState.ApplyVoiceList(configReader);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadBotProfile()
    {
        // Calls from other threads are queued to the UI thread with BeginInvoke and return at
        // once, so the list boxes are only changed on the thread that owns them.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(LoadBotProfile));
            return;
        }

        List<string> disabled, enabled;

        // With no profile chosen, both lists start empty and every pending name lands in the
        // selected and other boxes.
        if (settings.IgnoredVoicesProfile is null)
        {
            disabled = new List<string>();
            enabled = new List<string>();
        }
        else
        {
            var targetId = settings.IgnoredVoicesProfile.Value;
            var profile = settings.ignoredVoicesProfiles.FirstOrDefault(p => p.Id == targetId);
            // A stored id that matches no profile throws instead of showing empty lists.
            if (profile is null)
            {
                throw new ArgumentNullException(Module.s<string>(47462133));
            }

            disabled = profile.Voices.ToList();
            enabled = profile.Locales.ToList();
        }

        // Except also drops duplicates: pending names A, B, A, C with enabled [B] give A, C.
        var oEnabled = botState.pendingSpeech.Select(x => x.Name).Except(enabled);

        selectedVoicesBox.Items.Clear();
        selectedVoicesBox.Items.AddRange(oEnabled.OrderBy(t => t).Cast<object>().ToArray());

        profileVoicesBox.Items.Clear();
        profileVoicesBox.Items.AddRange(enabled.OrderBy(t => t).Cast<object>().ToArray());

        var oDisabled = botState.pendingSpeech.Select(x => x.Name).Except(disabled);

        otherVoicesBox.Items.Clear();
        // Unlike the first pair, these two boxes keep source order and are not sorted.
        otherVoicesBox.Items.AddRange(oDisabled.Cast<object>().ToArray());

        availableVoicesBox.Items.Clear();
        availableVoicesBox.Items.AddRange(disabled.Cast<object>().ToArray());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VolumeSlide(object sender, EventArgs e)
    {
        // The float cast keeps the fraction: a trackbar value of 75 gives 0.75, not 0.
        var position = (float)volumeTrackBar.Value / 100;
        volumeLabel.Text = string.Format(Module.r<string>(276848147), position);
        settings.Volume = position;
    }

    private void OnAudioSourceAdded(object sender, AudioSource source)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnAudioSourceAdded(sender, source)));
            return;
        }

        devices.Add(new AudioSourceView(source));
        var item = new AudioSourceListItem(source);
        characterList.Items.Add(item);
        // Clearing the selection first leaves the new source as the only highlighted item.
        characterList.SelectedItems.Clear();
        item.Selected = true;
        item.EnsureVisible();
    }

    private void ShowDeviceSettings(object sender, EventArgs e)
    {
        if (activeItem == null)
        {
            // The dialog is fetched once and reused until it closes.
            activeItem = objectCache.GetValue();
            activeItem.Closed += OnDeviceSettingsClosed;
        }

        activeItem.ShowCenteredOn(this);
    }

    private void OnDeviceSettingsClosed(object sender, EventArgs e)
    {
        // Unsubscribing and clearing the field makes the next ShowDeviceSettings fetch a new
        // dialog from objectCache.
        activeItem.Closed -= OnDeviceSettingsClosed;
        activeItem = null;
    }
}

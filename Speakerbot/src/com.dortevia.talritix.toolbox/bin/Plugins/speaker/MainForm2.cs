/*
 * Adds reported speech profiles to the list on the UI thread and opens one settings window,
 * resolving a new one after the old is disposed.
 */
using System;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
    private void OnProfileAdded(object sender, SpeechProfile profile)
    {
        if (InvokeRequired)
        {
            // Requeues the call on the UI thread without blocking the caller; the return keeps
            // this thread off the controls.
            BeginInvoke(new Action(() => OnProfileAdded(sender, profile)));
            return;
        }
        voiceBindings.Add(new ProfileWrapper(profile));
        ProfileListItem item = new ProfileListItem(profile);
        sourceList.Items.Add(item);
        // Leaves only the new item selected.
        sourceList.SelectedItems.Clear();
        item.Selected = true;
        item.EnsureVisible();
    }

    private void OpenSettingsClick(object sender, EventArgs e)
    {
        if (settingsWatcher == null)
        {
            settingsWatcher = settingsProvider.ResolveDependency();
            settingsWatcher.Disposed += SettingsWatcherDisposed;
        }
        settingsWatcher.ShowOwned(this);
    }

    private void SettingsWatcherDisposed(object sender, EventArgs e)
    {
        // Nulling the field lets the next click resolve a fresh window.
        settingsWatcher.Disposed -= SettingsWatcherDisposed;
        settingsWatcher = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }
}

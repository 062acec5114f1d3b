/*
 * Toggles two helper-driven components, activation and service, from the main window, and enables
 * commands chosen from a menu. Each toggle disables its button, then either starts the helper and
 * returns, or stops it and resets its labels, images and buttons. The menu handler enables the
 * command first and only then records it and edits its settings.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form {
    private async void ToggleActivation() {
        // Disabling the button before any await stops a second click from starting another toggle
        // while this one runs.
        exitButton.Enabled = false;
        if (!activationHelper.IsRunning) {
            await activationHelper.StartAsync(false);
            return;
        }

        // The refresh and poll timers are stopped and released before the helper stops.
        StopRefreshTimer();
        ReleaseRefreshTimer();
        ReleasePollTimer();

        await activationHelper.StopAsync(true);

        closeButton2.Enabled = false;
        testButton.Enabled = false;
        disconnectButton.Enabled = false;
        exitButton.Text = "...";
        exitButton.Enabled = true;
        configureButton.Enabled = true;
        logoPictureBox.Image = AppResources.Stopped;
        logoPictureBox.Refresh();
        titleLabel2.Text = "...";
        detailLabel.Text = string.Empty;
    }

    private async void ToggleService() {
        serviceToggleButton.Enabled = false;
        if (!serviceHelper.IsRunning) {
            await serviceHelper.StartAsync(false);
            return;
        }

        await serviceHelper.StopAsync(true);

        serviceToggleButton.Text = "...";
        serviceToggleButton.Enabled = true;
        closeButton.Enabled = true;
        logoPictureBox2.Image = AppResources.Stopped;
        logoPictureBox2.Refresh();
        titleLabel.Text = "...";
    }

    private async void commandMenuItem_Click(object sender, EventArgs e) {
        var menuItem = sender as ToolStripMenuItem;
        if (menuItem == null) {
            return;
        }

        var descriptor = menuItem.Tag as CommandDescriptor;
        if (descriptor == null) {
            return;
        }

        var itemKey = descriptor.GetDefinition().GetName();
        // If enabling fails, the method returns before touching any settings.
        if (!await appEvents.SetCommandEnabledAsync(itemKey, true)) {
            return;
        }

        settings.Current.EnabledCommands.Add(itemKey);
        // When the command has no stored entry, existing is left null, so the dialog opens without
        // earlier settings.
        settings.Current.CommandSettings.TryGetValue(itemKey, out var existing);

        var edited = new SettingsDialog().Edit(this, descriptor.GetDefinition().GetName(), existing);
        // A null result ends the method before anything is saved.
        if (edited == null) {
            return;
        }

        settings.Current.CommandSettings[itemKey] = edited;
        settings.Save();
    }
}

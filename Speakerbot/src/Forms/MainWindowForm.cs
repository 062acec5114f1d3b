/*
 * Toggles three controller connections (primary, secondary and tertiary) from three button clicks
 * that follow one pattern. Each handler first checks its own flag. If the flag is set, the click
 * stops that activity, cancels the matching reconnect, clears the button text and returns.
 * Otherwise it disables the button and awaits a disconnect when connected, or a connect when not.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private async void aboutSupportButton_Click(object sender, EventArgs e)
    {
        // While this flag is set, the click cancels the pending reconnect instead of toggling the
        // connection.
        if (countdownRunning)
        {
            StopCountdown();
            controller.CancelPrimaryReconnect();
            aboutSupportButton.Text = "";
            aboutSupportButton.Enabled = controller.CanConnect;
            return;
        }

        // The button is disabled before awaiting so that repeated clicks cannot start overlapping
        // connect or disconnect calls.
        aboutSupportButton.Enabled = false;

        if (controller.IsPrimaryConnected)
        {
            await controller.DisconnectPrimaryAsync(true);
        }
        else
        {
            await controller.ConnectPrimaryAsync();
        }
    }

    private async void aboutOkButton_Click(object sender, EventArgs e)
    {
        if (autoSaveEnabled)
        {
            StopAutoSave();
            controller.CancelSecondaryReconnect();
            aboutOkButton.Text = "";
            aboutOkButton.Enabled = controller.CanConnect;
            return;
        }

        aboutOkButton.Enabled = false;

        if (controller.IsSecondaryConnected)
        {
            await controller.DisconnectSecondaryAsync(true);
        }
        else
        {
            await controller.ConnectSecondaryAsync();
        }
    }

    private async void aboutUpdateButton_Click(object sender, EventArgs e)
    {
        if (pollEnabled)
        {
            StopRetry();
            controller.CancelTertiaryReconnect();
            aboutUpdateButton.Text = "";
            aboutUpdateButton.Enabled = controller.CanConnect;
            return;
        }

        aboutUpdateButton.Enabled = false;

        if (controller.IsTertiaryConnected)
        {
            await controller.DisconnectTertiaryAsync(true);
        }
        else
        {
            await controller.ConnectTertiaryAsync();
        }
    }
}

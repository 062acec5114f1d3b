/*
 * Toggles the connection and updates the status UI, and saves a text box setting once typing
 * pauses, skipping writes that match the last saved text.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private async void ToggleConnection()
    {
        // Kept disabled while the async call runs; only the disconnect branch re-enables it here.
        clearButton.Enabled = false;
        if (connection.IsConnected)
        {
            await connection.Disconnect(true);
            clearButton.Text = Module.q<string>(1371338410);
            clearButton.Enabled = true;
            connectionSettingsControl.Enabled = true;
            statusPictureBox.Image = AppResources.ImageAsset3;
            statusPictureBox.Refresh();
            statusLabel.Text = Module.p<string>(-1319522783);
        }
        else
        {
            await connection.Connect(false);
        }
    }

    private async void SettingTextBox_TextChanged(object sender, EventArgs e)
    {
        TextBox textBox = sender as TextBox;
        if (textBox == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(textBox.Text))
        {
            // Resetting to null makes empty text differ from the saved value, so an empty setting
            // is still stored below.
            savedSettingText = null;
        }

        // Wait until typing has settled; a further change means a newer event handles it.
        if (await WaitForTextChange(textBox))
        {
            return;
        }

        if (textBox.Text == savedSettingText)
        {
            return;
        }

        // Recorded before storing so later events with the same text return early.
        savedSettingText = textBox.Text;
        settingsStore.SetValue(KnownGuids.ThirdId, savedSettingText);
    }
}

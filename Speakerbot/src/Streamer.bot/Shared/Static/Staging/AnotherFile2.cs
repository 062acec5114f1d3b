/*
 * Click handlers on the main form that edit the event entries, regenerate the instance id, and
 * drive two network connections. The remove handler keeps the event service and the saved settings
 * in step. The connect and reconnect handlers disable their buttons before acting.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private async void RemoveEntryButton_Click(object sender, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected, so the click does nothing.
        if (entryListBox.SelectedIndex == -1)
        {
            return;
        }

        // Only ItemArgs items carry an id; any other selected object is ignored.
        if (!(entryListBox.Items[entryListBox.SelectedIndex] is ItemArgs item))
        {
            return;
        }

        var id = item.Id;
        // The entry is removed from the event service first, then from settings.
        await appEvents.RemoveEntryAsync(id);
        settings.Events.Entries.Remove(id);
    }

    private async void ResetInstanceIdButton_Click(object sender, EventArgs e)
    {
        var message = new StringBuilder();
        message.AppendLine(Module.t<string>(-23192381) + Program.AssemblyNameText + Module.t<string>(1235106246));
        message.AppendLine("");
        message.AppendLine(Module.t<string>(257554784));

        var dialog = new MessageDialog();
        if (dialog.ShowSimpleDialog(this, Module.p<string>(102873244) + Program.AssemblyNameText + Module.r<string>(-191473717), message.ToString(), MessageBoxIcon.Question) == DialogResult.OK)
        {
            // Only an OK answer applies the new Guid. The label and window title are refreshed and
            // the settings saved before the new id is sent through botClient.
            settings.InstanceId = Guid.NewGuid();
            instanceIdLabel.Text = settings.InstanceId.ToString();
            Text = string.Format(Module.q<string>(1988782558), Program.AssemblyNameText, settings.InstanceName, Program.CurrentVersion);
            settings.Save();
            botClient.SendMessage(settings.InstanceId.ToString());
        }
    }

    private async void ReconnectButton_Click(object sender, EventArgs e)
    {
        // This handler never re-enables either button.
        reconnectButton.Enabled = false;
        retryButton.Enabled = false;

        if (client.IsConnected)
        {
            reconnectButton.Text = Module.s<string>(1268089);
            Log.Information(Module.r<string>(-475948503));
            await client.DisconnectAsync(false).ConfigureAwait(false);
        }
        else
        {
            Log.Information(Module.q<string>(1897153330));
            client.Connect(true);
        }
    }

    private async void ConnectButton_Click(object sender, EventArgs e)
    {
        // Connecting needs a TertiaryGuid channel with a non-empty token; otherwise it logs and
        // returns with the controls untouched.
        if (!connectionService.TryGetChannel(KnownGuids.TertiaryGuid, out Channel2 channel) || string.IsNullOrEmpty(channel.GetToken()))
        {
            LogMessage(Module.q<string>(2031045871), Module.q<string>(-645543790), null);
            return;
        }

        connectButton.Enabled = false;
        passwordTextBox.ReadOnly = true;

        // An existing connection is closed before ConnectAsync starts a new one.
        if (connection.IsConnected)
        {
            connection.Disconnect(true);
        }

        connectButton.Text = Module.q<string>(-599272497);
        await connection.ConnectAsync();
    }
}

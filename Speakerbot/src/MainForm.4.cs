/*
 * Event handlers for the main form. One removes the selected list entry from both the bot state
 * and the saved option items. Another replaces the instance identifier after a confirmation
 * dialog. Others switch off the connection or start a login when a stored credential is found.
 * They share the settings object and the connection and auth services, and they change control
 * states.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Does nothing if no row is selected or the selected row is not an IListItem. Otherwise the
    /// entry leaves botState first, awaited, and only then the settings items.
    /// </summary>
    private async void RemoveSelectedItem_Click(object sender, EventArgs e)
    {
        if (groupByList.SelectedIndex != -1)
        {
            IListItem item = groupByList.Items[groupByList.SelectedIndex] as IListItem;
            if (item != null)
            {
                string text = item.Id;
                await botState.RemoveAsync(text);
                settings.Options.Items.Remove(text);
            }
        }
    }

    private async void ShowInstanceId()
    {
        StringBuilder text = new StringBuilder();
        text.AppendLine("" + HeadlessServiceHost.AssemblyName + "");
        text.AppendLine("");
        text.AppendLine("");
        MessageDialog dialog = new MessageDialog();
        if (dialog.ShowMessage(this, "" + HeadlessServiceHost.AssemblyName + "", text.ToString(), MessageBoxIcon.Question) == DialogResult.OK)
        {
            // Runs only on OK. The new Guid is shown in the label, then the settings are saved,
            // then the same value is sent through the client.
            settings.InstanceId = Guid.NewGuid();
            idLabel.Text = settings.InstanceId.ToString();
            Text = string.Format("", HeadlessServiceHost.AssemblyName, settings.InstanceName, HeadlessServiceHost.AppVersion);
            settings.Save();
            client.SendMessage(settings.InstanceId.ToString());
        }
    }

    private async void CheckConnection(object sender, CancelEventArgs e)
    {
        // Both buttons are disabled before either branch runs, so they stay disabled whether or
        // not a connection exists.
        printPreviewButton.Enabled = false;
        disconnectButton.Enabled = false;
        if (connectionService.IsConnected)
        {
            Log.Information("");
            // The manual-disconnect flag is set before DisconnectAsync starts.
            connectionService.SetManualDisconnect(true);
            await connectionService.DisconnectAsync(false).ConfigureAwait(false);
        }
        else
        {
            printPreviewButton.Text = "";
            Log.Information("");
        }
    }

    private async void StartConnection(object sender, FormClosingEventArgs e)
    {
        AlternateTextSource record;
        // Login goes ahead only when a record exists for GuidRegistry.ThirdKey and its text is
        // non-empty. Otherwise an entry is added instead.
        if (credentialProvider.TryGetRecord(GuidRegistry.ThirdKey, out record) && !string.IsNullOrEmpty(record.GetText()))
        {
            loginButton.Enabled = false;
            passwordTextBox.ReadOnly = true;
            // A busy auth service is reset before LoginAsync is started.
            if (authService.IsBusy)
            {
                authService.Reset(true);
            }
            loginButton.Text = "";
            await authService.LoginAsync();
        }
        else
        {
            AddEntry("", "", null);
        }
    }
}

using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

public partial class MainForm : Form
{
    private async void HandleAboutCloseClick(object sender, EventArgs e)
    {
        // Disabled before any await so a second click cannot start another stop or start while
        // this one is pending; only the stop path enables it again.
        this.aboutCloseButton.Enabled = false;

        if (this.controller.IsRunning)
        {
            // Countdown, retry and progress are cleared before awaiting the stop, so they are no
            // longer running while the controller shuts down.
            this.StopCountdown();
            this.StopRetry();
            this.ResetProgress();

            await this.controller.StopAsync(true);

            this.aboutSupportButton.Enabled = false;
            this.aboutUpdateButton.Enabled = false;
            this.aboutOkButton.Enabled = false;
            this.aboutCloseButton.Text = Module.q<string>(919337113);
            this.aboutCloseButton.Enabled = true;
            this.aboutLinkButton.Enabled = true;
            this.helpImage.Image = LocalizedResources.BitmapResource3;
            this.helpImage.Refresh();
            this.headerLabel.Text = Module.p<string>(-843569622);
            this.helpTitleLabel.Text = string.Empty;
        }
        else
        {
            await this.controller.StartAsync(false);
        }
    }

    private async void HandleLicenseDeclineClick(object sender, EventArgs e)
    {
        this.licenseDeclineButton.Enabled = false;

        if (this.linkService.IsRunning)
        {
            await this.linkService.StopAsync(true);

            this.licenseDeclineButton.Text = Module.q<string>(919337113);
            this.licenseDeclineButton.Enabled = true;
            this.connectButton.Enabled = true;
            this.licenseImage.Image = LocalizedResources.BitmapResource3;
            this.licenseImage.Refresh();
            this.licenseTextLabel.Text = Module.r<string>(-1429853077);
        }
        else
        {
            await this.linkService.StartAsync(false);
        }
    }

    private async void HandleItemMenuClick(object sender, EventArgs e)
    {
        ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
        if (menuItem == null)
        {
            return;
        }

        CommandItem item = menuItem.Tag as CommandItem;
        if (item == null)
        {
            return;
        }

        string itemKey = item.GetLabel().GetKey();

        JObject existing = null;
        if (!this.settings.Data.Items.TryGetValue(itemKey, out existing))
        {
            // A key with no stored item passes null to the editor.
            existing = null;
        }

        JObject edited = new JsonEditorForm().ShowEditor(this, item.GetLabel().GetKey(), existing);
        // A null result means the editor produced nothing, so settings are left unchanged.
        if (edited == null)
        {
            return;
        }

        this.settings.Data.Items[itemKey] = edited;
        // The edit is saved before it is applied, so it stays stored even when ApplyAsync returns
        // false; the key is added to ChangedKeys only when ApplyAsync returns true.
        this.settings.Save();

        if (await this.botState.ApplyAsync(itemKey, true))
        {
            this.settings.Data.ChangedKeys.Add(itemKey);
        }
    }
}

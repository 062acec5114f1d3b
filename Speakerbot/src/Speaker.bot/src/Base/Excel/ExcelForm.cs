/*
 * Two handlers on the main window. The first runs the command named by a clicked menu item's tag
 * and then removes that name from the running-command list. The second saves a text box's text as
 * a stored value when the validator returns false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public partial class MainForm : Form
{
    async void command_Click(object sender, EventArgs e)
    {
        var menuItem = sender as ToolStripMenuItem;

        if (menuItem == null)
        {
            return;
        }

        var t = menuItem.Tag.ToString();

        if (string.IsNullOrEmpty(t))
        {
            return;
        }

        await botState.HandleRandomCommand(t);

        // The entry is removed only after the awaited command has finished.
        settings.MiniCommands.RunningCommands.Remove(t);
    }

    async void _add_regex_response_TextChanged(object sender, EventArgs e)
    {
        var validator = new AsyncTextValidator();
        validator.Input = sender as TextBox;

        if (validator.Input == null) return;

        if (string.IsNullOrEmpty(validator.Input.Text))
        {
            currentPath = null;
        }

        if (await validator.ValidateAsync()) return;

        // This skips the write when the text equals the last saved value, so repeated events with
        // the same text do not write the setting again.
        if (validator.Input.Text == currentPath) return;

        currentPath = validator.Input.Text;

        credentialProvider.SetValue(GuidRegistry.ThirdKey, currentPath);
    }
}

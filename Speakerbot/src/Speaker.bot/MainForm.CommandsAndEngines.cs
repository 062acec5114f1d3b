/*
 * Event handlers for a settings window that keep the custom voice command list, its voice
 * assignments, command permissions and text-to-speech engine credentials in sync with the shared
 * settings object. The command list is held both as VoiceItemView rows in entryList and as
 * VoiceCommand objects in settings.customCommands.Commands, so adding and removing must touch
 * both. Selecting a row loads its command text and voice into the editors, and changing the voice
 * combo box writes back to that selected command. Most changes to commands, permissions and
 * engines are persisted immediately through settings.Save, while the credential text handlers only
 * update settings in memory.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows.Forms;
using Speaker.Enums;

#endregion

public partial class MainForm : Form
{
    private void EntryList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // With zero or several rows selected there is no single command to edit, so removal is
        // disabled and adding depends only on whether text is present.
        if (entryList.SelectedItems.Count != 1)
        {
            addButton4.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
            removeCommandButton.Enabled = false;

            return;
        }

        var command = entryList.SelectedItems[0] as VoiceItemView;

        if (command == null)
            throw new ArgumentException("Selected entry is not a voice command.");

        commandTextBox.Text = command.Voice.Command;
        // FindIndex returns -1 when no speaker entry matches the command's device, and a
        // SelectedIndex of -1 leaves the combo box with no selection. Setting it also raises
        // VoiceComboBox_SelectedIndexChanged, which writes the same device back or returns early
        // on no selection.
        voiceComboBox.SelectedIndex = speakerItems.ToList().FindIndex(x => Equals(x.SnapshotAudioDevice, command.Voice.Voice));

        addButton4.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
        removeCommandButton.Enabled = true;
    }

    private void VoiceComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (entryList.SelectedItems.Count != 1)
            return;

        var command = entryList.SelectedItems[0] as VoiceItemView;

        if (command == null)
            throw new ArgumentException("Selected item is not a voice command.");

        var comboBox = (ComboBox)sender;

        // A null selection occurs when the index was set to -1, so the command's voice is left
        // unchanged.
        if (comboBox.SelectedItem == null)
            return;

        var voice = comboBox.SelectedItem as SelectedSpeakerSettings;

        if (voice == null)
            throw new ArgumentException("Selected voice is not valid.");

        command.Voice.Voice = voice.SnapshotAudioDevice;
    }

    private void RemoveCommandButton_Click(object sender, EventArgs e)
    {
        if (entryList.SelectedItems.Count != 1)
            return;

        var command = entryList.SelectedItems[0] as VoiceItemView;

        if (command == null)
            throw new ArgumentException("Selected item is not a voice command.");

        command.DetachVoice();
        // ListViewItem.Index is only meaningful while the row is still in the list, so it is read
        // in this call before the row is gone.
        entryList.Items.RemoveAt(command.Index);
        settings.customCommands.Commands.Remove(command.Voice);

        settings.Save();

        addButton4.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
        removeCommandButton.Enabled = false;
    }

    private void AddCommandButton_Click(object sender, EventArgs e)
    {
        var command = new VoiceCommand
        {
            Command = commandTextBox.Text
        };

        // The new command starts with only its text; a voice is assigned later by selecting its
        // row and choosing from the combo box.
        entryList.Items.Add(new VoiceItemView(command));
        settings.customCommands.Commands.Add(command);

        settings.Save();

        entryList.SelectedItems.Clear();
        // Clearing the text raises CommandTextBox_TextChanged, which disables the add button
        // again.
        commandTextBox.Text = string.Empty;
    }

    private void CommandTextBox_TextChanged(object sender, EventArgs e) => addButton4.Enabled = !string.IsNullOrEmpty(commandTextBox.Text);
    private void PermissionCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        var checkbox = (CheckBox)sender;
        // Each permission checkbox must carry a UserRoles value in its Tag, otherwise this
        // unboxing cast throws.
        var right = (UserRoles)checkbox.Tag;

        if (checkbox.Checked)
        {
            settings.customCommands.Permissions |= right;
            settings.Save();

            return;
        }

        // Clears only this flag: for example Permissions 0b011 with right 0b010 becomes 0b001,
        // leaving other roles intact.
        settings.customCommands.Permissions &= ~right;
        settings.Save();
    }

    private void AwsAccessKeyTextBox_TextChanged(object sender, EventArgs e) => settings.textToSpeech.AwsAccessKeyId = ((TextBox)sender).Text;
    private void AwsSecretKeyTextBox_TextChanged(object sender, EventArgs e) => settings.textToSpeech.AwsSecretAccessKey = ((TextBox)sender).Text;

    private void AzureSubscriptionKeyTextBox_TextChanged(object sender, EventArgs e)
        => settings.textToSpeech.AzureSubscriptionKey = ((TextBox)sender).Text;

    private void AzureRegionTextBox_TextChanged(object sender, EventArgs e)
        => settings.textToSpeech.AzureServiceRegion = ((TextBox)sender).Text;

    private void RevealButton_Click(object sender, EventArgs e)
    {
        // A PasswordChar of character zero shows the text unmasked, so this switches between
        // masked and plain display.
        secretTextBox.PasswordChar = secretTextBox.PasswordChar == (char)0x0 ?
            '●' : (char)0x0;

        revealButton.Text = string.Equals(revealButton.Text, "●", StringComparison.OrdinalIgnoreCase) ?
            "●●●●●●●●" : "Hide Twitch API Key";
    }

    private void DeleteVoiceButton_Click(object sender, EventArgs e)
    {
        var voice = (VoiceType)voiceListBox.SelectedItem;

        settings.textToSpeech.Engines.Remove(voice);

        EventSource.DisconnectEngineAsync(voice);

        voiceTypes.Remove(voice);
        // The button mapped to this engine type is enabled again so the engine can be re-added
        // after removal.
        voiceButtons[voice].Enabled = true;

        // The delete button stays disabled until VoiceListBox_SelectedIndexChanged enables it on a
        // new selection.
        if (voiceTypes.Count == 0)
            deleteButton2.Enabled = false;

        settings.Save();
    }

    private void VoiceListBox_SelectedIndexChanged(object sender, EventArgs e) => deleteButton2.Enabled = true;

    private void BrowseGoogleJsonButton_Click(object sender, EventArgs e)
    {
        jsonFileDialog.Title = "Select Google Credentials File";
        jsonFileDialog.Filter = "Google Credentials File (*.json)|*.json";
        // The current path preselects the file in the dialog; cancelling leaves both the text box
        // and settings unchanged.
        jsonFileDialog.FileName = googleJsonTextBox.Text;

        if (jsonFileDialog.ShowDialog() != DialogResult.OK)
            return;

        googleJsonTextBox.Text = jsonFileDialog.FileName;
        settings.textToSpeech.GoogleJsonConfig = jsonFileDialog.FileName;
    }

    private void BrowseWatsonFileButton_Click(object sender, EventArgs e)
    {
        jsonFileDialog.Title = "Select Watson Credentials File";
        jsonFileDialog.Filter = "Watson Credentials File (*.json)|*.json";
        // Shares jsonFileDialog with the Google browse button, so title, filter and file name are
        // reset on every use.
        jsonFileDialog.FileName = watsonServiceFileTextBox.Text;

        if (jsonFileDialog.ShowDialog() != DialogResult.OK)
            return;

        watsonServiceFileTextBox.Text = jsonFileDialog.FileName;
        settings.textToSpeech.WatsonServiceFile = jsonFileDialog.FileName;
    }

    private void AcapelaUsernameTextBox_TextChanged(object sender, EventArgs e)
        => settings.textToSpeech.AcapelaUsername = ((TextBox)sender).Text;
}

/*
 * Three click handlers each add one text-to-speech engine (Google, Azure or Windows) once an
 * EventSource connect call reports success. On success the engine goes into the saved engine list
 * and the form's voiceTypes, its add button is disabled and deleteButton2 is enabled. A
 * VoiceFailureException is shown in a message box, written to the form log and to Serilog.
 * Settings are saved after each attempt, successful or not.
 */
using System;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm : Form
{
	private async void AddGoogleButton_Click(object sender, EventArgs e)
	{
		// An empty JSON box stops the handler before any connection attempt or save.
		if (string.IsNullOrEmpty(googleJsonTextBox.Text))
		{
			MessageBox.Show("Please Input Google JSON.", "?", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		try
		{
			if (await EventSource.ConnectGoogleAsync(true))
			{
				settings.textToSpeech.Engines.Add(VoiceType.Google);
				addGoogleButton.Enabled = false;
				voiceTypes.Add(VoiceType.Google);
				deleteButton2.Enabled = true;
			}
		}
		catch (VoiceFailureException ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Log("Voice", ex.Message, null);
			Serilog.Log.Error<VoiceFailureException>("Voice service failed: {Exception}", ex);
		}
		// Runs after both a successful connect and a caught VoiceFailureException.
		settings.Save();
	}

	private async void AddAzureButton_Click(object sender, EventArgs e)
	{
		// Returning early keeps Azure from being added to Engines and voiceTypes a second time.
		if (voiceTypes.Contains(VoiceType.Azure))
		{
			return;
		}
		string forAzureKeyInput = secretTextBox.Text;
		string forAzureRegionInput = azureRegionTextBox.Text;
		if (string.IsNullOrEmpty(forAzureKeyInput) || string.IsNullOrEmpty(forAzureRegionInput))
		{
			MessageBox.Show("Please Input Azure key and region.", "?", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		// The key and region are stored before connecting and stay stored if the connect fails,
		// because the save below still runs.
		settings.textToSpeech.AzureSubscriptionKey = forAzureKeyInput;
		settings.textToSpeech.AzureServiceRegion = forAzureRegionInput;
		try
		{
			if (await EventSource.ConnectAzureAsync(true))
			{
				settings.textToSpeech.Engines.Add(VoiceType.Azure);
				addAzureButton.Enabled = false;
				voiceTypes.Add(VoiceType.Azure);
				deleteButton2.Enabled = true;
			}
		}
		catch (VoiceFailureException ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Log("Azure", ex.Message, null);
			Serilog.Log.Error<VoiceFailureException>("Voice service failed: {Exception}", ex);
		}
		settings.Save();
	}

	private async void AddSapiButton_Click(object sender, EventArgs e)
	{
		// As with Azure, an already registered Windows engine ends the handler without saving.
		if (voiceTypes.Contains(VoiceType.Windows))
		{
			return;
		}
		try
		{
			if (await EventSource.ConnectWindowsAsync())
			{
				settings.textToSpeech.Engines.Add(VoiceType.Windows);
				addSapiButton.Enabled = false;
				voiceTypes.Add(VoiceType.Windows);
				deleteButton2.Enabled = true;
			}
		}
		catch (VoiceFailureException ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Log("Voice", ex.Message, null);
			Serilog.Log.Error<VoiceFailureException>("Voice setup failed: {Exception}", ex);
		}
		settings.Save();
	}
}

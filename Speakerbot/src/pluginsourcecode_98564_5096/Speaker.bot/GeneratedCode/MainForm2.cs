/*
 * Connects cloud text-to-speech voice providers from the main form. The two save handlers follow
 * the same steps: copy the credentials from the text boxes into settings.Tts, ask catalog2 to load
 * that provider's voices, and on success record the provider in both settings.Tts.EnabledVoices
 * and voiceTypes. voiceTypes is the in-memory record of connected providers and blocks a second
 * connection.
 */
using System;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm2 : Form
{
    private async void StartConnect()
    {
        // Passes true to ConnectAsync and awaits it. Because this method is async void, any
        // exception it raises is not caught here.
        await ConnectAsync(true);
    }

    private async void SaveAcapelaCredentials()
    {
        // If Acapela is already connected, the method stops, so a repeat click cannot add it to
        // EnabledVoices a second time.
        if (voiceTypes.Contains(VoiceType.Acapela))
        {
            return;
        }

        if (string.IsNullOrEmpty(txtAcapelaUsername.Text) || string.IsNullOrEmpty(txtAcapelaPassword.Text))
        {
            MessageBox.Show(Module.p<string>(-624676839), Module.t<string>(1714291821), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // The credentials are stored before the load is tried. They are saved at the end even if
        // the load returns false or throws.
        settings.Tts.AcapelaUsername = txtAcapelaUsername.Text;
        settings.Tts.AcapelaPassword = txtAcapelaPassword.Text;

        try
        {
            // Only a true result enables the provider. A false result leaves the connect button
            // enabled so the user can retry.
            if (await catalog2.LoadAcapelaVoicesAsync())
            {
                settings.Tts.EnabledVoices.Add(VoiceType.Acapela);
                voiceTypes.Add(VoiceType.Acapela);
                btnAcapelaConnect.Enabled = false;
                playButton.Enabled = true;
            }
        }
        catch (OperationException ex)
        {
            // Only OperationException is caught; other exceptions propagate.
            MessageBox.Show(ex.Message, Module.t<string>(1221446527), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            AddLogEntry(Module.p<string>(-2000415561), ex.Message, null);
            Log.Error(Module.t<string>(-482062907), ex);
        }

        settings.Save();
    }

    private async void SaveAmazonCredentials()
    {
        // Uses the same guard, store, load and save sequence as the Acapela handler.
        if (voiceTypes.Contains(VoiceType.Amazon))
        {
            return;
        }

        if (string.IsNullOrEmpty(txtAwsAccessKeyId.Text) || string.IsNullOrEmpty(txtAwsSecretAccessKey.Text))
        {
            MessageBox.Show(Module.q<string>(1714500642), Module.p<string>(-1773398337), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        settings.Tts.AwsAccessKeyId = txtAwsAccessKeyId.Text;
        settings.Tts.AwsSecretAccessKey = txtAwsSecretAccessKey.Text;

        try
        {
            if (await catalog2.LoadAmazonVoicesAsync())
            {
                settings.Tts.EnabledVoices.Add(VoiceType.Amazon);
                voiceTypes.Add(VoiceType.Amazon);
                btnAmazonConnect.Enabled = false;
                playButton.Enabled = true;
            }
        }
        catch (OperationException ex)
        {
            MessageBox.Show(ex.Message, Module.s<string>(1094743834), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            AddLogEntry(Module.p<string>(-2000415561), ex.Message, null);
            Log.Error(Module.t<string>(-482062907), ex);
        }

        // Runs whether the load succeeded, returned false or threw an OperationException.
        settings.Save();
    }
}

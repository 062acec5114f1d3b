/*
 * Logs the form into three text-to-speech services (Acapela, Amazon Polly, AllaVel) through the
 * same flow. Each method returns early if its engine is already in voiceTypes or if a credential
 * box is empty. Otherwise it copies the credentials into settings.textToSpeech and awaits the
 * matching EventSource connect call. A true result registers the engine in both settings.Engines
 * and voiceTypes, disables its login button and enables deleteButton2. A VoiceFailureException is
 * shown and logged, and settings are saved after the attempt whatever its outcome.
 */
using System.Windows.Forms;
using Speaker.Enums;

public partial class MainForm : Form
{
    private async void AcapelaLogin()
    {
        // This guard keeps a second click from adding Acapela twice to settings.Engines and
        // voiceTypes.
        if (voiceTypes.Contains(VoiceType.Acapela))
            return;
        if (string.IsNullOrEmpty(acapelaUsernameTextBox.Text) ||
            string.IsNullOrEmpty(acapelaPasswordTextBox.Text))
        {
            MessageBox.Show("Please ensure the username and password boxes have valid credentials for Acapela and try again.",
                @"Acapela Login", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // The credentials are stored before connecting, and the later Save keeps them even when
        // the connect returns false or throws.
        settings.textToSpeech.AcapelaUsername = acapelaUsernameTextBox.Text;
        settings.textToSpeech.AcapelaPassword = acapelaPasswordTextBox.Text;
        try
        {
            var result = await EventSource.ConnectAcapelaAsync(true);
            // A false result changes no controls and shows no message, so the login button stays
            // enabled for another try.
            if (result)
            {
                settings.textToSpeech.Engines.Add(VoiceType.Acapela);
                acapelaLoginButton.Enabled = false;
                voiceTypes.Add(VoiceType.Acapela);
                deleteButton2.Enabled = true;
            }
        }
        catch (VoiceFailureException ae)
        {
            // Only VoiceFailureException is caught here; the message goes to a dialog, the form
            // log and Serilog.
            MessageBox.Show(ae.Message, @"Acapela Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            Log(@"acapela", ae.Message, null);
            Serilog.Log.Error("{Error}", ae);
        }
        // Save runs after success, a false result or a caught failure, but not after either early
        // return.
        settings.Save();
    }

    private async void AwsLogin()
    {
        // Works like AcapelaLogin, with the Amazon engine and the AWS key boxes.
        if (voiceTypes.Contains(VoiceType.Amazon))
            return;
        if (string.IsNullOrEmpty(awsAccessKeyTextBox.Text) ||
            string.IsNullOrEmpty(awsSecretKeyTextBox.Text))
        {
            MessageBox.Show(
                "Please ensure the Access key id, and Secret Access Key text boxes have valid Amazon Polly Credentials, and then try again.",
                @"Amazon Polly Login",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        settings.textToSpeech.AwsAccessKeyId = awsAccessKeyTextBox.Text;
        settings.textToSpeech.AwsSecretAccessKey = awsSecretKeyTextBox.Text;
        try
        {
            var result = await EventSource.ConnectAwsAsync(true);
            if (result)
            {
                settings.textToSpeech.Engines.Add(VoiceType.Amazon);
                awsLoginButton.Enabled = false;
                voiceTypes.Add(VoiceType.Amazon);
                deleteButton2.Enabled = true;
            }
        }
        catch (VoiceFailureException ape)
        {
            MessageBox.Show(ape.Message, @"Amazon Polly Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            Log(@"amazonpolly", ape.Message, null);
            Serilog.Log.Error("{Error}", ape);
        }
        // As with Acapela, the keys are saved whether or not the connect succeeded.
        settings.Save();
    }

    private async void AllaVelLogin()
    {
        // Works like AcapelaLogin, with the AllaVel engine and boxes.
        if (voiceTypes.Contains(VoiceType.AllaVel))
            return;
        if (string.IsNullOrEmpty(allaVelUsernameTextBox.Text) || string.IsNullOrEmpty(allaVelPasswordTextBox.Text))
        {
            MessageBox.Show("Please ensure the username and password boxes have valid credentials for AllaVel and try again.",
                @"AllaVel Login", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        settings.textToSpeech.AllaVelUsername = allaVelUsernameTextBox.Text;
        settings.textToSpeech.AllaVelPassword = allaVelPasswordTextBox.Text;
        try
        {
            var result = await EventSource.ConnectAllaVelAsync(true);
            if (result)
            {
                settings.textToSpeech.Engines.Add(VoiceType.AllaVel);
                allaVelLoginButton.Enabled = false;
                voiceTypes.Add(VoiceType.AllaVel);
                deleteButton2.Enabled = true;
            }
        }
        catch (VoiceFailureException ce)
        {
            MessageBox.Show(ce.Message, @"AllaVel Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            Log(@"allavel", ce.Message, null);
            Serilog.Log.Error("{Error}", ce);
        }
        settings.Save();
    }
}

/*
 * Button handlers on the main form that bring a voice source online. The two credential-based
 * handlers return early if their source is already in voiceTypes, require both credential boxes to
 * be filled, and copy the credentials into settings before awaiting a catalog2 sync. On success,
 * the source is added to settings' enabled voices and to voiceTypes, some controls are disabled
 * and PlayButton is enabled. An OperationException is shown in a message box, added to the form
 * log and sent to Serilog, and settings are saved afterwards.
 */
using Serilog;
using Speaker.Enums;
using System;
using System.Windows.Forms;

public partial class MainForm2 : Form
    {
        /// <summary>
        /// Being async void, any exception other than OperationException escapes this handler, and
        /// settings.Save is then skipped.
        /// </summary>
        private async void LoadVoicesBtn_ClickAsync(object sender, EventArgs e)
        {
            try {
                bool success = await catalog2.LoadVoicesAsync();
                if (success) {
                    settings.Tts.EnabledVoices.Add(VoiceType.WINDOWS);
                    StopButton.Enabled = false;
                    _ = voiceTypes.Add(VoiceType.WINDOWS);
                    PlayButton.Enabled = true;
                }
            }
            catch (OperationException ex) {
                _ = MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                AddLogEntry("Voices", ex.Message, null);
                Serilog.Log.Error("Voices", ex);
            }
            // Runs after success, a false result, or a caught OperationException, so settings are
            // saved in each of those cases.
            settings.Save();
        }

        private async void TestTalteNoBtn_ClickAsync(object sender, EventArgs e)
        {
            // Returning here skips the sync and also settings.Save, so clicking again once TalteNo
            // is registered changes nothing.
            if (voiceTypes.Contains(VoiceType.TALTENO)) {
                return;
            }
            if (string.IsNullOrEmpty(MonsterUserIdBox.Text) || string.IsNullOrEmpty(MonsterApiKeyBox.Text)) {
                _ = MessageBox.Show("Connection Failed", "TalteNo", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The credentials stay in settings, and are saved below, even when the sync returns
            // false or throws.
            settings.Tts.TalteNoUserId = MonsterUserIdBox.Text;
            settings.Tts.TalteNoApiKey = MonsterApiKeyBox.Text;
            try {
                bool success = await catalog2.SyncMonsterVoicesAsync();
                if (success) {
                    settings.Tts.EnabledVoices.Add(VoiceType.TALTENO);
                    MonsterPanel.Enabled = false;
                    _ = voiceTypes.Add(VoiceType.TALTENO);
                    PlayButton.Enabled = true;
                }
            }
            catch (OperationException ex) {
                _ = MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                AddLogEntry("TalteNo", ex.Message, null);
                Serilog.Log.Error("TalteNo", ex);
            }
            settings.Save();
        }

        private async void MideMexConnectBtn_ClickAsync(object sender, EventArgs e)
        {
            if (voiceTypes.Contains(VoiceType.MIDEMEX)) {
                return;
            }
            if (string.IsNullOrEmpty(MideMexClientBox.Text) || string.IsNullOrEmpty(MideMexSecretBox.Text)) {
                _ = MessageBox.Show("Connection Failed", "MideMex", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            settings.Tts.MideMexClient = MideMexClientBox.Text;
            settings.Tts.MideMexSecret = MideMexSecretBox.Text;
            // Text that does not parse, such as an empty box or "abc", leaves the stored minimum
            // quality unchanged.
            if (int.TryParse(MideMexQualityBox.Text, out int minimumQuality)) {
                settings.Tts.MideMexMinimumQuality = minimumQuality;
            }
            try {
                bool success = await catalog2.SyncMideMexVoicesAsync();
                if (success) {
                    settings.Tts.EnabledVoices.Add(VoiceType.MIDEMEX);
                    MideMexPanel.Enabled = false;
                    _ = voiceTypes.Add(VoiceType.MIDEMEX);
                    PlayButton.Enabled = true;
                }
            }
            catch (OperationException ex) {
                _ = MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                AddLogEntry("MideMex", ex.Message, null);
                Serilog.Log.Error("MideMex", ex);
            }
            settings.Save();
        }
    }

/*
 * Connects three speech engines (TalteNo, MideMex, ElevenLabs) from credentials typed into the
 * form, through small static helpers that wrap control and message-box access. Each Add method
 * checks that its text boxes are filled, copies their values into settings.textToSpeech and awaits
 * the matching EventSource connect call. On success it registers the engine in both
 * settings.Engines and voiceTypes, disables that engine's login button and enables deleteButton2.
 * A VoiceFailureException is shown, logged and sent to Serilog, and settings are saved afterwards
 * whether or not the connection succeeded.
 */
using System;
using System.Windows.Forms;
using Speaker.Enums;

public partial class MainForm : Form
{
	/// <summary>
	/// Does nothing if TalteNo is already in voiceTypes, which happens once a previous call
	/// connected successfully. Either empty field shows the same message and returns before
	/// anything is stored or saved.
	/// </summary>
	private async void AddTalteNoVoice()
	{
		if (this.voiceTypes.Contains(VoiceType.TalteNo))
		{
			return;
		}
		bool isEmpty = global::MainForm.IsTextEmpty(global::MainForm.GetControlText(talteNoUserIdTextBox));
		if (isEmpty)
		{
			global::MainForm.ShowMessage(global::Module.q<string>(433023620), global::Module.t<string>(-830513469), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		bool isEmpty2 = global::MainForm.IsTextEmpty(global::MainForm.GetControlText(talteNoApiKeyTextBox));
		if (isEmpty2)
		{
			global::MainForm.ShowMessage(global::Module.q<string>(433023620), global::Module.t<string>(-830513469), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		// Credentials are written to settings before connecting, so the Save at the end keeps them
		// even when the connection returns false or fails.
		this.settings.textToSpeech.TalteNoUserId = global::MainForm.GetControlText(talteNoUserIdTextBox);
		this.settings.textToSpeech.TalteNoApiKey = global::MainForm.GetControlText(talteNoApiKeyTextBox);
		try
		{
			bool connected = await this.EventSource.ConnectTalteNoAsync(supressMessage: true);
			// A false result changes no controls and registers nothing, but still reaches the Save
			// below.
			if (connected)
			{
				this.settings.textToSpeech.Engines.Add(VoiceType.TalteNo);
				global::MainForm.SetControlEnabled(this.talteNoLoginButton, enabled: false);
				this.voiceTypes.Add(VoiceType.TalteNo);
				global::MainForm.SetControlEnabled(this.deleteButton2, enabled: true);
			}
		}
		catch (VoiceFailureException ex)
		{
			global::MainForm.ShowMessage(global::MainForm.GetExceptionMessage(ex), global::Module.p<string>(-1591353250), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			this.Log(global::Module.q<string>(-1498402075), global::MainForm.GetExceptionMessage(ex), null);
			Serilog.Log.Error(global::Module.t<string>(-1758804725), ex);
		}
		this.settings.Save();
	}

	/// <summary>
	/// Same flow as AddTalteNoVoice, with client and secret fields plus an optional minimum
	/// quality.
	/// </summary>
	private async void AddMideMexVoice()
	{
		if (this.voiceTypes.Contains(VoiceType.MideMex))
		{
			return;
		}
		bool isEmpty = global::MainForm.IsTextEmpty(global::MainForm.GetControlText(mideMexClientTextBox));
		if (isEmpty)
		{
			global::MainForm.ShowMessage(global::Module.s<string>(-1041300899), global::Module.s<string>(-803856557), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		bool isEmpty2 = global::MainForm.IsTextEmpty(global::MainForm.GetControlText(mideMexSecretTextBox));
		if (isEmpty2)
		{
			global::MainForm.ShowMessage(global::Module.s<string>(-1041300899), global::Module.s<string>(-803856557), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		this.settings.textToSpeech.MideMexClient = global::MainForm.GetControlText(mideMexClientTextBox);
		this.settings.textToSpeech.MideMexSecret = global::MainForm.GetControlText(mideMexSecretTextBox);
		int minimumQuality;
		// TryParse keeps the stored MideMexMinimumQuality when the box is empty or not a whole
		// number, e.g. "abc" leaves it unchanged while "5" sets it to 5.
		if (int.TryParse(global::MainForm.GetControlText(mideMexQualityTextBox), out minimumQuality))
		{
			this.settings.textToSpeech.MideMexMinimumQuality = minimumQuality;
		}
		try
		{
			bool connected = await this.EventSource.ConnectMideMexAsync(supressMessage: true);
			if (connected)
			{
				this.settings.textToSpeech.Engines.Add(VoiceType.MideMex);
				global::MainForm.SetControlEnabled(this.mideMexLoginButton, enabled: false);
				this.voiceTypes.Add(VoiceType.MideMex);
				global::MainForm.SetControlEnabled(this.deleteButton2, enabled: true);
			}
		}
		catch (VoiceFailureException ex)
		{
			global::MainForm.ShowMessage(global::MainForm.GetExceptionMessage(ex), global::Module.t<string>(1346634235), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			this.Log(global::Module.q<string>(-1498402075), global::MainForm.GetExceptionMessage(ex), null);
			Serilog.Log.Error(global::Module.t<string>(-1758804725), ex);
		}
		this.settings.Save();
	}

	/// <summary>
	/// Needs only the API key, and unlike the other two methods it does not first look in
	/// voiceTypes.
	/// </summary>
	private async void AddElevenLabsVoice()
	{
		bool isEmpty = global::MainForm.IsTextEmpty(global::MainForm.GetControlText(elevenLabsApiKeyTextBox));
		if (isEmpty)
		{
			global::MainForm.ShowMessage(global::Module.q<string>(-371028822), global::Module.p<string>(-926774515), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		this.settings.textToSpeech.ElevenLabsApiKey = global::MainForm.GetControlText(elevenLabsApiKeyTextBox);
		try
		{
			bool connected = await this.EventSource.ConnectElevenLabsAsync(supressMessage: true);
			if (connected)
			{
				this.settings.textToSpeech.Engines.Add(VoiceType.ElevenLabs);
				global::MainForm.SetControlEnabled(this.elevenLabsConnectButton, enabled: false);
				this.voiceTypes.Add(VoiceType.ElevenLabs);
				global::MainForm.SetControlEnabled(this.deleteButton2, enabled: true);
			}
		}
		catch (VoiceFailureException ex)
		{
			global::MainForm.ShowMessage(global::MainForm.GetExceptionMessage(ex), global::Module.p<string>(2128416188), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			this.Log(global::Module.t<string>(-1470644273), global::MainForm.GetExceptionMessage(ex), null);
			Serilog.Log.Error(global::Module.q<string>(1058826473), ex);
		}
		this.settings.Save();
	}

	private static string GetControlText(Control control)
	{
		return control.Text;
	}

	/// <summary>
	/// Only null or "" counts as empty; a box holding just spaces passes validation.
	/// </summary>
	private static bool IsTextEmpty(string text)
	{
		return string.IsNullOrEmpty(text);
	}

	private static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		return MessageBox.Show(text, caption, buttons, icon);
	}

	/// <summary>
	/// Convert.ToInt32 returns 0 for null and throws FormatException for non-numeric text.
	/// </summary>
	private static int ParseInteger(string text)
	{
		return Convert.ToInt32(text);
	}

	private static void SetControlEnabled(Control control, bool enabled)
	{
		control.Enabled = enabled;
	}

	/// <summary>
	/// Returns only the message text; callers pass the full exception separately to Serilog.
	/// </summary>
	private static string GetExceptionMessage(Exception exception)
	{
		return exception.Message;
	}
}

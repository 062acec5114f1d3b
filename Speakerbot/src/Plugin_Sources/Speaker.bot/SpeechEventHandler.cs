/*
 * Turns a gift bomb event into speech. It records a non-anonymous gifter as a viewer, then stops
 * unless speech is enabled overall, for events and for gift bombs. Otherwise it fills a template
 * with the gift details, logs the text, picks a voice and audio device, and passes everything to
 * the speaker.
 */
using System;
using Serilog;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	private async void HandleGiftBomb(BufferArgs e)
	{
		Viewer viewer = null;
		if (!e.IsAnonymous)
		{
			// This call comes before the settings checks, so it runs even when speech is off.
			viewer = await this.QueueMessageAsync(e.UserId, e.UserLogin, e.UserName, default(ViewerRole), null, true).ConfigureAwait(false);
		}
		if (!this.settings.Enabled)
		{
			return;
		}
		if (!this.settings.Events.Speak)
		{
			return;
		}
		if (!this.settings.Events.GiftBomb)
		{
			return;
		}
		string tier = ProfileFormatter.Format(e.Tier);
		// Anonymous gifters get a fixed name, so viewer, which stays null for them, never reaches
		// GetDisplayName.
		string gifter = e.IsAnonymous ? Module.r<string>(-1835748267) : this.GetDisplayName(viewer);
		SupporterGifts<string, int, int, string> gifts = new SupporterGifts<string, int, int, string>(gifter, e.Count, e.CumulativeTotal, tier);
		string template;
		// A total of 0 selects the GiftBomb template; a total of 25 selects GiftBombWithTotal.
		if (e.CumulativeTotal <= 0)
		{
			template = this.settings.Events.GetString(Speaker.bot.Enums.EventString.GiftBomb);
		}
		else
		{
			template = this.settings.Events.GetString(Speaker.bot.Enums.EventString.GiftBombWithTotal);
		}
		string text = TemplateFormatter.Format(template, new object[] { gifts });
		this.LogEvent(Module.r<string>(220023883), string.Format(Module.p<string>(-1964109363), new object[] { e.Count, text, gifter, e.CumulativeTotal }));
		this.LogEvent(Module.s<string>(1697122126), Module.r<string>(-1086462691) + text + Module.p<string>(1982620906));
		// The default voice is passed as an extra candidate; a null result ends the handler
		// without speaking.
		VoiceProfile2 voiceSettings = this.connectionState.FindVoice(this.settings.Events.Voice, new Guid?[]
		{
			this.settings.DefaultVoice
		});
		if (voiceSettings == null)
		{
			return;
		}
		VoiceProfile3 voice = voiceSettings.PickRandomVoice();
		if (VoiceProfile3.AreRoutesEqual(voice, null))
		{
			return;
		}
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voiceSettings.AudioDevice, this.settings.Audio.DeviceGuid);
		SpeechRequest2 request = new SpeechRequest2
		{
			Name = Module.s<string>(1361838454),
			Source = e,
			voice = voice,
			text = text
		};
		// A SpeechException is only logged, so a failed speak does not escape this async void
		// method.
		try
		{
			this.speaker.Speak(text, voice, deviceGuid, request, false);
		}
		catch (SpeechException)
		{
			Log.Debug(string.Format(Module.r<string>(-1241978432), voice.Name, e.Count, gifter));
			this.LogEvent(Module.p<string>(-80072248), string.Format(Module.t<string>(294187754), voice.Name, e.Count, gifter));
		}
	}
}

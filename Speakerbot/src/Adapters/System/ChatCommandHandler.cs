/*
 * Turns chat subscription notices into queued speech and passes whispered commands on to the
 * command handler. For a subscription, the sender is first resolved through SpeakAsync; then the
 * message text goes through a bad-word filter, emote tagging, a URL filter and a word limit. The
 * cleaned text, the display name and the tier are rendered through an event template and spoken
 * with the event voice on the chosen device. Whispers are ignored unless whisper commands are
 * enabled.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;


public partial class ChatCommandHandler
{
	private async void HandleSubscriptionMessage(ChatEnvelope message) {
		// This runs before the enabled check below, so the sender's settings are registered even
		// when subscription speech is off.
		if (!message.HasDefaultVoice()) {
			userFilter.Register(message.GetDisplayName(), TextFormatter.SerializeState(message.GetMessageSettings()));
		}

		Chatter chatter = await SpeakAsync(message.GetDisplayName(), message.GetUserId(), message.GetUserLogin(), default(ViewerRole), null, true).ConfigureAwait(false);

		if (!settings.Enabled || !settings.Events.Speak || !settings.Events.Subscriptions) {
			return;
		}

		string tier = TextFormatter.SerializeContext(message.GetMessageSettings());
		string name = GetDisplayName(chatter);
		string text = message.GetMessageText().Trim();

		// A bad-word hit clears the whole message rather than the single word, and every later
		// filter skips empty text.
		if (FilterBadWords(ref text)) {
			RaiseLogged(Module.t<string>(1555465413), Module.p<string>(-1727609819) + chatter.Display + Module.t<string>(-1385113313));
			text = string.Empty;
		}

		if (!string.IsNullOrEmpty(text)) {
			BuildEmoteTagList(message.GetCommandList(), new List<CompletedItem>(), ref text);
		}

		// The default UrlFilter value turns this filter off. In Strip mode the text is cut at the
		// first marker, so a marker at index 10 keeps characters 0 to 9. Any other mode drops the
		// whole message.
		if (!string.IsNullOrEmpty(text) && settings.UrlFilter != default(ProfanityFilterMode)) {
			int urlIndex = text.IndexOf(Module.t<string>(-1247863463));
			if (urlIndex > -1) {
				if (settings.UrlFilter != ProfanityFilterMode.Strip) {
					RaiseLogged(Module.s<string>(-1892665417), Module.p<string>(-1727609819) + chatter.Display + Module.q<string>(-66935890));
					text = string.Empty;
				}
				else {
					RaiseLogged(Module.r<string>(917435928), Module.t<string>(1251799775) + chatter.Display + Module.s<string>(23153979));
					text = text.Substring(0, urlIndex);
				}
			}
		}

		int wordCount;
		// The word count is computed only so it can appear in the log line.
		if (!string.IsNullOrEmpty(text) && ExceedsMaxWords(text, out wordCount)) {
			RaiseLogged(Module.r<string>(917435928), string.Format(Module.t<string>(-118856057), new object[]{chatter.Display, GetLimitMessage(), wordCount, text}));
			text = string.Empty;
		}

		TierMessageRecord<string, string, string> record = new TierMessageRecord<string, string, string>(name, tier, text);

		string template;
		// The template is chosen from the raw message length, so a message emptied by the filters
		// still uses the with-message template, with empty text.
		if (message.GetMessageText().Length <= 0) {
			template = settings.Events.GetTemplate(EventString.Sub);
		}
		else {
			template = settings.Events.GetTemplate(EventString.SubWithMessage);
		}

		string spoken = TemplateRenderer.Render(template, new object[]{record});
		RaiseLogged(Module.s<string>(1365434250), string.Concat(new string[]{Module.t<string>(314847134), chatter.Display, Module.r<string>(922508006), tier, Module.t<string>(-347605807)}));
		RaiseLogged(Module.p<string>(612716919), Module.s<string>(-455977426) + spoken + Module.q<string>(1190418438));

		// A missing voice or an empty preset ends the handler without logging anything.
		AudioSource source = voiceSelector.SelectVoice(settings.Events.Voice, new Guid?[]{settings.DefaultVoice});
		if (source == null) {
			return;
		}

		SpeechPreset preset = source.GetPreset();
		if (SpeechPreset.IsEqualTo(preset, null)) {
			return;
		}

		// The voice's own device wins, and the configured output device is the fallback.
		Guid? device = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, settings.Output.DeviceGuid);
		NamedEventInfo info = new NamedEventInfo {Name = Module.r<string>(-308339222), Details = message, State = preset, Label = spoken};
		try {
			audioQueue.Enqueue(spoken, preset, device, info, false);
		}
		catch (SpeechException) {
			Log.Debug(preset.Name + Module.t<string>(1068799975) + chatter.Display);
			RaiseLogged(Module.r<string>(917435928), preset.Name + Module.t<string>(1068799975) + chatter.Display);
		}
	}

	private async void HandleWhisper(ChatNotice notice) {
		if (!settings.WhisperCommands) {
			return;
		}

		Chatter chatter = await SpeakAsync(notice.GetUser().GetDisplayName(), notice.GetUser().GetUserId(), notice.GetUser().GetLogin(), default(ViewerRole), null, true).ConfigureAwait(false);

		string text = notice.GetUser().GetMessageText().Trim();
		// Only whispers that begin with the command prefix are passed to HandleCommand; any other
		// whisper is dropped.
		if (text.StartsWith(Module.q<string>(987328165))) {
			HandleCommand(chatter, text, false);
		}
	}
}

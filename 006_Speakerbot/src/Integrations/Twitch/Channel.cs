using System;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader {
	private async void OnGiftSubscription(ReplyRequest request) {
		_seenMessageIds.Add(request.ViewerLogin);

		var gifter = await SendMessageAsync(request.SenderLogin, request.SenderDisplayName, request.SenderId, default(ViewerRole), null).ConfigureAwait(false);
		var recipient = await SendMessageAsync(request.ViewerLogin, request.ViewerDisplayName, request.ViewerId, default(ViewerRole), null).ConfigureAwait(false);

		if (!settings.Enabled)
			return;

		if (!settings.Events.Speak)
			return;

		if (!settings.Events.Subscriptions)
			return;

		if (request.IsResubscription)
			return;

		var tier = TierFormatter.ToText(request.Tier);
		var gifterName = request.IsAnonymous ? "" : GetDisplayName(gifter);
		var recipientName = GetDisplayName(recipient);
		var award = new TierAward<string, string, string, string>(gifterName, tier, tier, recipientName);

		var template = request.IsAnonymous
			? settings.Events.GetMessage(EventString.GiftSubAnon)
			: settings.Events.GetMessage(EventString.GiftSub);

		var text = TemplateFormatter.Format(template, new object[] { award });

		RaisePairReceived("", string.Format("", new object[] {
			request.IsAnonymous ? "" : gifter.Display,
			tier,
			recipient.Display,
			request.CumulativeMonths
		}));
		RaisePairReceived("", "" + text + "");

		var voice = retryPolicy.SelectVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });

		if (voice == null)
			return;

		var preset = voice.GetPreset();

		if (preset == null)
			return;

		var deviceId = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);

		var report = new SpeechReport {
			Message = "",
			EventData = request,
			Target = preset,
			Label = text
		};

		try {
			diagnosticLog.Speak(text, preset, deviceId, report);
		}
		catch (SpeechException) {
			Serilog.Log.Debug(string.Concat(new string[] { preset.Name, "", gifterName, "", recipientName }));
			RaisePairReceived("", string.Concat(new string[] { preset.Name, "", gifterName, "", recipientName }));
		}
	}
}

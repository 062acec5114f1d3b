/*
 * Handles a gift-subscription reply: marks the recipient as a subscriber and adds or updates both
 * viewers, then, when enabled settings allow it, builds a tier-based announcement and speaks it.
 * The viewer bookkeeping runs before any settings check, so it happens even when speech is
 * disabled.
 */
using System;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader {
	private async void OnGiftSubscription(ReplyRequest request) {
		_subscriberIds.Add(request.ViewerId);

		var gifter = await AddOrUpdateViewerAsync(request.SenderId, request.SenderLogin, request.SenderDisplayName, default(ViewerRole), null).ConfigureAwait(false);
		var recipient = await AddOrUpdateViewerAsync(request.ViewerId, request.ViewerLogin, request.ViewerDisplayName, default(ViewerRole), null).ConfigureAwait(false);

		if (!settings.Enabled)
			return;

		if (!settings.events.Speak)
			return;

		if (!settings.events.Subscriptions)
			return;

		// Resubscriptions stop here, after the viewer records were already updated.
		if (request.IsResubscription)
			return;

		var tier = TierFormatter.ToTierKey(request.Tier);
		// An anonymous gift leaves the gifter name empty so the template cannot reveal it.
		var gifterName = request.IsAnonymous ? "" : GetDisplayName(gifter);
		var recipientName = GetDisplayName(recipient);
		var award = new TierAward<string, string, string, string>(gifterName, tier, tier, recipientName);

		var template = request.IsAnonymous
			? settings.events.GetEventString(EventString.GiftSubAnon)
			: settings.events.GetEventString(EventString.GiftSub);

		var text = TemplateFormatter.Format(template, new object[] { award });

		RaiseMessageLogged("", string.Format("", new object[] {
			request.IsAnonymous ? "" : gifter.Display,
			tier,
			recipient.Display,
			request.CumulativeMonths
		}));
		RaiseMessageLogged("", "" + text + "");

		// Falls back to the default voice when the event voice is not found.
		var voice = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

		if (voice == null)
			return;

		var preset = voice.GetRandomVoice();

		if (preset == null)
			return;

		// The speaker's own audio device wins over the text-to-speech device setting.
		var deviceId = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.textToSpeech.DeviceGuid);

		var report = new EventReport {
			Message = "",
			EventData = request,
			Target = preset,
			Label = text
		};

		// Only SuffixedException is caught and logged; other exceptions propagate.
		try {
			speechService.SpeakText(text, preset, deviceId, report);
		}
		catch (SuffixedException) {
			Serilog.Log.Debug(string.Concat(new string[] { preset.Name, "", gifterName, "", recipientName }));
			RaiseMessageLogged("", string.Concat(new string[] { preset.Name, "", gifterName, "", recipientName }));
		}
	}
}

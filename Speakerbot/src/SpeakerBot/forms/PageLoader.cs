/*
 * Turns raid and gift-bomb events into spoken announcements. Each handler resolves the viewer,
 * checks the global and per-event settings, fills a configured template, logs the result, then
 * picks a voice and output device for the message store. A SpeechException during playback is
 * logged, not rethrown.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Speaker.bot.Enums;

public partial class PageLoader
{
	private async void AnnounceRaid(CacheContext raid)
	{
		// The viewer lookup is awaited before any setting is checked, so it runs even when the
		// announcement is later skipped.
		var raider = await GetOrAddViewerAsync(raid.GetUserLogin(), raid.GetUserDisplayName(), raid.GetUserId()).ConfigureAwait(false);

		if (!settings.Enabled)
		{
			return;
		}

		if (settings.Events.Raids == false)
		{
			return;
		}

		// A RaidMinRaiders of zero or less disables the threshold; with 5, a 3-viewer raid stays
		// silent while a 5-viewer raid is spoken.
		if (settings.Events.RaidMinRaiders > 0 &&
			settings.Events.RaidMinRaiders > raid.GetViewerCount())
		{
			return;
		}

		if (settings.Events.Speak == false)
		{
			return;
		}

		var raidData = new Channel2<string, int>(GetViewerName(raider), raid.GetViewerCount());
		var spokenText = TemplateFormatter.Format(settings.Events.GetEventString(EventString.Raid), new object[] { raidData });

		AddLogEntry("Event", string.Format("{0} is raiding with {1}", raider.Display, raid.GetViewerCount()));
		AddLogEntry("Speech", "Speaking: \"" + spokenText + "\"");

		// A null voice, or one whose GetRandomVoice returns null, ends the announcement silently
		// after it was already logged.
		var voice = voiceResolver.Resolve(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });

		if (voice == null)
		{
			return;
		}

		var id = voice.GetRandomVoice();

		if (id == null)
		{
			return;
		}

		// The voice's audio device and the playback device setting are combined into the output
		// device id.
		Guid? guid = GuidHelper.CoalesceGuid(voice.AudioDevice, settings.Playback.DeviceGuid);

		var model = new EventContext
		{
			Title = "Raid",
			Source = raid,
			Voice = id,
			Text = spokenText
		};

		try
		{
			messageStore.Speak(spokenText, id, guid, model);
		}
		catch (SpeechException)
		{
			Log.Debug(id.Name + "Could not play, the file might be too short." + raider.Display);
			AddLogEntry("Speak", id.Name + "Could not play, the file might be too short." + raider.Display);
		}
	}

	private async void AnnounceGiftBomb(GiftEventData gift)
	{
		ChatUser gifter;

		if (gift.IsAnonymous())
		{
			// Anonymous gifts skip the viewer lookup; gifter stays null and the spoken name
			// becomes "Anonymous".
			gifter = null;
		}
		else
		{
			gifter = await GetOrAddViewerAsync(gift.GetUserLogin(), gift.GetUserDisplayName(), gift.GetUserId()).ConfigureAwait(false);
		}

		if (!settings.Enabled)
		{
			return;
		}

		if (settings.Events.GiftBomb == false)
		{
			return;
		}

		if (settings.Events.Speak == false)
		{
			return;
		}

		string gifterName = gift.IsAnonymous() ? "Anonymous" : GetViewerName(gifter);
		string tier = EventFormatter.FormatTier(gift.GetSubTier());

		var giftData = new Supporter<string, int, int, string>(gifterName, gift.GetGiftCount(), gift.GetTotalGifts(), tier);

		string eventString;

		// A total of 0 uses the GiftBomb template, while a total of 25 uses GiftBombWithTotal.
		if (gift.GetTotalGifts() <= 0)
		{
			eventString = settings.Events.GetEventString(EventString.GiftBomb);
		}
		else
		{
			eventString = settings.Events.GetEventString(EventString.GiftBombWithTotal);
		}

		var spokenText = TemplateFormatter.Format(eventString, new object[] { giftData });

		// The placeholders are reordered: {2} is the gifter, {0} the count, {1} the tier and {3}
		// the total.
		AddLogEntry("Event", string.Format("GiftBomb from {2} gifting {0} ({1}), total {3}", new object[] { gift.GetGiftCount(), tier, gifterName, gift.GetTotalGifts() }));
		AddLogEntry("Speak", "Speaking: \"" + spokenText + "\"");

		var voice = voiceResolver.Resolve(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });

		if (voice == null)
		{
			return;
		}

		var id = voice.GetRandomVoice();

		if (id == null)
		{
			return;
		}

		var outputDeviceGuid = GuidHelper.CoalesceGuid(voice.AudioDevice, settings.Playback.DeviceGuid);

		var model = new EventContext
		{
			Title = "Gift Bomb",
			Source = gift,
			Voice = id,
			Text = spokenText
		};

		try
		{
			messageStore.Speak(spokenText, id, outputDeviceGuid, model);
		}
		catch (SpeechException)
		{
			Log.Debug(string.Format("[{0}]: [\"Could not play, the file might be too short.\"] gifts [{1}] of user [{2}]", id.Name, gift.GetGiftCount(), gifterName));
			AddLogEntry("Error", string.Format("[{0}]: [\"Could not play, the file might be too short.\"] gifts [{1}] of user [{2}]", id.Name, gift.GetGiftCount(), gifterName));
		}
	}
}

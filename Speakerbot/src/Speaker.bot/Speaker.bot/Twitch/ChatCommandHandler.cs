/*
 * Handles two gift events, a gift bomb and a single gifted subscription, and both follow the same
 * path. Each resolves the chatters involved, passes a chain of settings gates, and renders an
 * event template from a record of gift values. It then writes two log entries, picks a voice with
 * the default voice as fallback, and enqueues the text for audio playback. Chatter lookups and the
 * subscription update run before the gates, so they happen even when nothing is spoken.
 */
using System;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
    /// <summary>
    /// Being async void, this handler's exceptions are not returned to a caller, so the
    /// SpeechException catch below is the only failure handling shown.
    /// </summary>
    private async void OnGiftBomb(DisconnectEventArgs args)
    {
        Chatter gifter = null;
        if (!args.IsAnonymous())
        {
            // Runs before the settings gates, so the gifter is resolved even when speech is
            // disabled.
            gifter = await SpeakAsync(args.GetUserId(), args.GetUserLogin(), args.GetUserName(), ViewerRole.Viewer, null, true).ConfigureAwait(false);
        }

        // Global switch, event speech and the gift-bomb toggle are checked in that order, and any
        // false ends the handler before anything is logged or queued.
        if (!settings.Enabled)
            return;

        if (!settings.EventSettings.Speak)
            return;

        if (!settings.EventSettings.GiftBomb)
            return;

        string tier = TextFormatter.FormatTier(args.GetTier());
        string gifterName = args.IsAnonymous() ? @"Anonymous" : GetDisplayName(gifter);

        var gift = new GiftRecord<string, int, int, string>(gifterName, args.GetGiftCount(), args.GetGiftTotal(), tier);
        // A total above zero picks the with-total template: 5 gifted with a total of 40 uses
        // GiftBombWithTotal, while a total of 0 uses plain GiftBomb.
        string template = args.GetGiftTotal() > 0
            ? settings.EventSettings.GetTemplate(EventString.GiftBombWithTotal)
            : settings.EventSettings.GetTemplate(EventString.GiftBomb);
        string text = TemplateRenderer.Render(template, new object[] { gift });

        RaiseLogged(nameof(EventString.GiftBomb), string.Format(@"{2} gifted {0} {1} subs ({3} in total)", args.GetGiftCount(), tier, gifterName, args.GetGiftTotal()));
        RaiseLogged(@"TTS", @"Text GIFT BOMB: " + text + @".");

        // The event voice is tried first with the default voice as the only fallback, and a null
        // result skips queueing entirely.
        AudioSource voice = voiceSelector.SelectVoice(settings.EventSettings.Voice, new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        SpeechPreset preset = voice.GetPreset();
        if (SpeechPreset.IsEqualTo(preset, null))
            return;

        Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);
        var info = new NamedEventInfo
        {
            Name = nameof(EventString.GiftBomb),
            Details = args,
            State = preset,
            Label = text
        };

        try
        {
            // The info object carries the event name, raw args, preset and rendered text along
            // with the audio request.
            audioQueue.Enqueue(text, preset, deviceGuid, info, false);
        }
        catch (SpeechException)
        {
            Log.Debug(string.Format(@"Voice {0} failed to speak the gift bomb of {1} from {2}", preset.Name, args.GetGiftCount(), gifterName));
            RaiseLogged(@"TTS", string.Format(@"Voice {0} failed to speak the gift bomb of {1} from {2}", preset.Name, args.GetGiftCount(), gifterName));
        }
    }

    private async void OnGiftSubscription(ChannelViewer args)
    {
        // Test events skip this so they do not change the recipient's stored subscription tier.
        if (!args.IsTest())
        {
            userFilter.UpdateSubscription(args.GetRecipientId(), TextFormatter.ToTierCode(args.GetTier()));
        }

        Chatter gifter = await SpeakAsync(args.GetUserId(), args.GetUserLogin(), args.GetUserName(), ViewerRole.Viewer, null, true).ConfigureAwait(false);
        Chatter recipient = await SpeakAsync(args.GetRecipientId(), args.GetRecipientLogin(), args.GetRecipientName(), ViewerRole.Viewer, null, true).ConfigureAwait(false);

        if (!settings.Enabled)
            return;

        if (!settings.EventSettings.Speak)
            return;

        if (!settings.EventSettings.Subscriptions)
            return;

        // Community gifts stop here, after the subscription update and both chatter lookups have
        // already run.
        if (args.IsCommunityGift())
            return;

        string tier = TextFormatter.FormatTier(args.GetTier());
        string gifterName = args.IsAnonymous() ? @"Anonymous" : GetDisplayName(gifter);
        string recipientName = GetDisplayName(recipient);

        var gift = new RecipientRecord<string, string, string, string>(gifterName, tier, tier, recipientName);
        // Anonymous gifts use their own template, and the gifter name becomes the literal
        // "Anonymous".
        string template = args.IsAnonymous()
            ? settings.EventSettings.GetTemplate(EventString.GiftSubAnon)
            : settings.EventSettings.GetTemplate(EventString.GiftSub);
        string text = TemplateRenderer.Render(template, new object[] { gift });

        RaiseLogged(nameof(EventString.GiftSub), string.Format(@"{0} gifted a {1} sub to {2} ({3} in total)", args.IsAnonymous() ? @"Anonymous" : gifter.Display, tier, recipient.Display, args.GetCumulativeTotal()));
        RaiseLogged(@"TTS", @"Text GIFT: " + text + @".");

        AudioSource voice = voiceSelector.SelectVoice(settings.EventSettings.Voice, new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        SpeechPreset preset = voice.GetPreset();
        if (SpeechPreset.IsEqualTo(preset, null))
            return;

        Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);
        var info = new NamedEventInfo
        {
            Name = nameof(EventString.GiftSub),
            Details = args,
            State = preset,
            Label = text
        };

        try
        {
            audioQueue.Enqueue(text, preset, deviceGuid, info, false);
        }
        catch (SpeechException)
        {
            Log.Debug(string.Concat(new string[] { preset.Name, @" failed to speak the gift from ", gifterName, @" to ", recipientName }));
            // Failures here are logged under the Error category, while the gift bomb handler logs
            // them under TTS.
            RaiseLogged(@"Error", string.Concat(new string[] { preset.Name, @" failed to speak the gift from ", gifterName, @" to ", recipientName }));
        }
    }
}

/*
 * Turns a gift-subscription event into spoken text. It records both viewers, checks the settings
 * in order, fills a message template, picks a voice and an output device, and hands the text to
 * the speech queue. The small static helpers below each wrap one event or profile accessor or one
 * string operation so the handler reads as a flat sequence.
 */
using System;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler {
    /// <summary>
    /// Both viewers are queued before any setting is checked, so they are recorded even when speech
    /// or subscription alerts are turned off. Because the method is async void, only
    /// SpeechException is handled here, and any other exception escapes to the caller's context.
    /// </summary>
    private async void OnGiftSubscription(DataArgs giftEvent) {
        if (!IsVoiceEnabled(giftEvent)) {
            // When voice is not enabled for the event, the gifter name and the subscriber's
            // display name are passed to the retry tracker, and handling still continues.
            retryPolicy.Track(GetGifterName(giftEvent), GetUserDisplayName(GetSubscriberRecord(giftEvent)));
        }
        Viewer viewer = await QueueMessageAsync(GetViewerName(giftEvent), GetViewerLogin(giftEvent), GetViewerId(giftEvent), default(ViewerRole), default(bool?), true).ConfigureAwait(false);
        Viewer recipient = await QueueMessageAsync(GetGifterName(giftEvent), GetRecipientName(giftEvent), GetRecipientLogin(giftEvent), default(ViewerRole), default(bool?), true).ConfigureAwait(false);
        // These checks run in order: the master switch, the speak capability, the subscription
        // capability, and then a skip for first gifts. Any one of them ends the handler without
        // speaking.
        if (!settings.Enabled) {
            return;
        }
        if (!settings.Capabilities.Speak) {
            return;
        }
        if (!settings.Capabilities.Subscriptions) {
            return;
        }
        if (IsFirstGift(giftEvent)) {
            return;
        }
        string tierText = FormatUserText(GetSubscriberRecord(giftEvent));
        // An anonymous gift replaces the gifter's spoken name with a fixed string and switches to
        // the anonymous template below.
        string gifterName = IsAnonymousGift(giftEvent) ? Module.t<string>(1344457815) : GetSpokenName(viewer);
        string recipientName = GetSpokenName(recipient);
        // The tier text fills two template slots, so a template can use it in either position.
        GiftGrant<string, string, string, string> templateArgs = new GiftGrant<string, string, string, string>(gifterName, tierText, tierText, recipientName);
        string template = IsAnonymousGift(giftEvent)
            ? settings.Capabilities.GetTemplate(EventString.GiftSubAnon)
            : settings.Capabilities.GetTemplate(EventString.GiftSub);
        string text = TemplateFormatter.Format(template, new object[] {
            templateArgs
        });
        WriteLog(Module.r<string>(220023883), FormatMessage(Module.t<string>(-1276153722), new object[] {
            IsAnonymousGift(giftEvent) ? Module.q<string>(1197628526) : viewer.Display,
            tierText,
            recipient.Display,
            GetGiftCount(giftEvent)
        }));
        WriteLog(Module.s<string>(1697122126), JoinParts(Module.s<string>(-571299621), text, Module.p<string>(1982620906)));
        // The configured voice is looked up with the default voice passed as the only candidate. A
        // null result means no voice is available, and nothing is spoken.
        VoiceProfile2 voiceSettings = connectionState.FindVoices(settings.Capabilities.Voice, new Guid?[] {
            settings.DefaultVoice
        });
        if (voiceSettings == null) {
            return;
        }
        VoiceProfile3 voice = voiceSettings.PickRandomVoice();
        // This compares the picked voice with null, so an empty pick also stops the handler
        // silently.
        if (VoiceProfile3.AreRoutesEqual(voice, null)) {
            return;
        }
        // The voice profile's own audio device is passed first and the global output device
        // second.
        Guid? device = RandomTokenGenerator.CoalesceGuid(voiceSettings.AudioDevice, settings.OutputDevice.DeviceGuid);
        SpeechRequest2 request = new SpeechRequest2 {
            Name = Module.r<string>(1998446194),
            Event = giftEvent,
            Voice = voice,
            Text = text
        };
        // A SpeechException is logged twice: once at debug level and once through the handler's
        // log, each time with the voice name, gifter and recipient.
        try {
            speechQueue.Speak(text, voice, device, request, false);
        } catch (SpeechException) {
            LogDebug(ConcatLines(new string[] {
                voice.Name,
                Module.s<string>(-875890669),
                gifterName,
                Module.q<string>(-80095548),
                recipientName
            }));
            WriteLog(Module.p<string>(-80072248), ConcatLines(new string[] {
                voice.Name,
                Module.r<string>(1842930453),
                gifterName,
                Module.s<string>(-447199523),
                recipientName
            }));
        }
    }

    internal static bool IsVoiceEnabled(ViewerProfile2 b) {
        return b.IsVoiceEnabled();
    }

    internal static string GetGifterName(DataArgs b) {
        return b.GetGifterName();
    }

    internal static ViewerProfile GetSubscriberRecord(AlertContext b) {
        return b.GetSubscriberRecord();
    }

    internal static string GetUserDisplayName(ViewerProfile b) {
        return ProfileFormatter.GetDisplayName(b);
    }

    internal static string GetViewerName(ViewerProfile2 b) {
        return b.GetViewerName();
    }

    internal static string GetViewerLogin(ViewerProfile2 b) {
        return b.GetViewerLogin();
    }

    internal static string GetViewerId(ViewerProfile2 b) {
        return b.GetViewerId();
    }

    internal static string GetRecipientName(DataArgs b) {
        return b.GetRecipientName();
    }

    internal static string GetRecipientLogin(DataArgs b) {
        return b.GetRecipientLogin();
    }

    internal static bool IsFirstGift(DataArgs b) {
        return b.IsFirstGift();
    }

    internal static string FormatUserText(ViewerProfile b) {
        return ProfileFormatter.FormatText(b);
    }

    internal static bool IsAnonymousGift(DataArgs b) {
        return b.IsAnonymousGift();
    }

    internal static int GetGiftCount(DataArgs b) {
        return b.GetGiftCount();
    }

    /// <summary>
    /// string.Format throws FormatException when the template refers to more arguments than x
    /// holds.
    /// </summary>
    internal static string FormatMessage(string b, object[] x) {
        return string.Format(b, x);
    }

    /// <summary>
    /// String concatenation treats null parts as empty, so a null text still yields the prefix and
    /// suffix.
    /// </summary>
    internal static string JoinParts(string b, string x, string y) {
        return b + x + y;
    }

    /// <summary>
    /// string.Concat skips null elements, so a missing voice name does not throw here.
    /// </summary>
    internal static string ConcatLines(string[] b) {
        return string.Concat(b);
    }

    /// <summary>
    /// Writes at Debug level through Serilog's static logger.
    /// </summary>
    internal static void LogDebug(string b) {
        Serilog.Log.Debug(b);
    }
}

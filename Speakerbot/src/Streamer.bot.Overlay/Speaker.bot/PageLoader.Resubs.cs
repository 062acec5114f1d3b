/*
 * Handles a resubscription event by recording the subscriber, updating the viewer, and cleaning
 * the attached message. The message goes through a bad-word check, emote filtering, a URL filter
 * and a word limit, and each of these can strip or clear it. The result is put into the resub
 * template, logged, and spoken with a voice chosen at random from the matched speaker. A separate
 * helper refreshes roles for viewers who left.
 */
using Serilog;
using Speaker.bot.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class PageLoader {
    /// <summary>
    /// An empty list returns early, so role refresh runs only when there are viewers.
    /// </summary>
    private async void RefreshLeftViewers(List<ChatterEntry> Viewers) {
        if (Viewers.Count == 0) {
            return;
        }
        await RefreshViewerRolesAsync(Viewers, false);
    }

    /// <summary>
    /// The subscriber id and viewer record are updated before any setting check, so they change
    /// even when speaking is disabled.
    /// </summary>
    private async void OnResubscription(ClientDisconnectedEventArgs args) {
        _subscriberIds.Add(args.UserId);
        Viewer viewer = await AddOrUpdateViewerAsync(args.UserId, args.UserLogin, args.UserName, default(ViewerRole), null).ConfigureAwait(false);
        if (!settings.Enabled) {
            return;
        }
        if (!settings.events.Speak) {
            return;
        }
        if (!settings.events.Subscriptions) {
            return;
        }
        string tier = TierFormatter.ToTierKey(args.Tier);
        string displayName = GetDisplayName(viewer);
        string message = args.Message.Trim();
        // A bad-word hit clears the whole message, and the emote, URL and word-limit steps below
        // all skip an empty message.
        if (TryFilterBadWords(ref message)) {
            RaiseMessageLogged(Module.r<string>(-1027989455), Module.s<string>(1549858515) + viewer.Display + Module.s<string>(1445012815));
            message = string.Empty;
        }
        if (!string.IsNullOrEmpty(message)) {
            ApplyEmoteFilters(args.Emotes, new List<EmoteDefinition>(), ref message);
        }
        // Strip mode keeps only the text before the first match, so a match at index 9 keeps the
        // first 9 characters; any other enabled mode clears the message.
        if (!string.IsNullOrEmpty(message) && settings.UrlFilter != ProfanityFilterMode.Disabled) {
            int index = message.IndexOf(Module.t<string>(-1958472799));
            if (index > -1) {
                if (settings.UrlFilter == ProfanityFilterMode.Strip) {
                    RaiseMessageLogged(Module.t<string>(-1470644273), Module.q<string>(1367476801) + viewer.Display + Module.s<string>(-1540257511));
                    message = message.Substring(0, index);
                } else {
                    RaiseMessageLogged(Module.t<string>(-1470644273), Module.p<string>(1061128077) + viewer.Display + Module.q<string>(1412236969));
                    message = string.Empty;
                }
            }
        }
        int wordCount;
        // Too many words clears the message; the log entry records the count and the dropped text.
        if (!string.IsNullOrEmpty(message) && ExceedsMaxWords(message, out wordCount)) {
            RaiseMessageLogged(Module.r<string>(-1027989455), string.Format(Module.s<string>(-254146885), viewer.Display, (object)wordCount, message));
            message = string.Empty;
        }
        var record = new ResubRecord<string, int, int, string, string>(displayName, args.CumulativeMonths, args.StreakMonths, tier, message);
        // The template is chosen from the unfiltered args.Message, so a message cleared above
        // still selects the with-message template.
        string template = string.IsNullOrEmpty(args.Message) || args.Message.Length <= 0
            ? settings.events.GetEventString(EventString.Resub)
            : settings.events.GetEventString(EventString.ResubWithMessage);
        string text = TemplateFormatter.Format(template, new object[] { record });
        RaiseMessageLogged(Module.s<string>(-1745714238), string.Format(Module.t<string>(-438278926), new object[] { viewer.Display, tier, (object)args.CumulativeMonths, (object)args.StreakMonths }));
        RaiseMessageLogged(Module.t<string>(-1470644273), Module.q<string>(1398342439) + text + Module.t<string>(351453761));
        // If no speaker or voice is found, the method returns after logging and nothing is spoken.
        DeviceModel device = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (device == null) {
            return;
        }
        VoicePreset preset = device.GetRandomVoice();
        if (preset == null) {
            return;
        }
        Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.textToSpeech.DeviceGuid);
        EventReport queued = new EventReport() {
            Message = Module.p<string>(1290469653),
            EventData = args,
            Target = preset,
            Label = text
        };
        // A SuffixedException from speaking is caught and logged to both Serilog and the message
        // log, with the voice and viewer names.
        try {
            speechService.SpeakText(text, preset, deviceGuid, queued);
        }
        catch (SuffixedException) {
            Serilog.Log.Debug(preset.Name + Module.r<string>(-448284836) + viewer.Display);
            RaiseMessageLogged(Module.r<string>(-1027989455), preset.Name + Module.r<string>(-448284836) + viewer.Display);
        }
    }
}

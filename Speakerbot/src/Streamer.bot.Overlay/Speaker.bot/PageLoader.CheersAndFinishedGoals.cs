/*
 * Turns a cheer and a finished community goal into speech. Both handlers stop early unless the
 * global enabled flag, the speak-events flag and that event's own flag are set. Each fills an
 * event template, picks a speaker from the event voice with the default voice as an alternative,
 * and picks a random voice from it. It then hands the text, the voice, an output device and an
 * EventReport to speechService. Only the cheer path filters the chat text first, and any filter
 * may blank it while the template is still spoken.
 */
using System;
using System.Runtime.CompilerServices;
using Speaker.bot.Enums;

public partial class PageLoader {

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpeakCheerMessage(Viewer b, RaidRequest x) {
        if (!settings.Enabled) {
            return;
        }
        if (!settings.events.Speak) {
            return;
        }
        if (!settings.events.Cheers) {
            return;
        }
        if (b.Ignored) {
            return;
        }
        ChannelState cheer = GetChatMessage(x);
        int bits = GetBits(cheer);
        // A minimum of zero or less turns the check off; with a minimum of 100, a 50-bit cheer is
        // logged and dropped, and 100 bits passes.
        if (settings.events.CheerMinAmount > 0 && settings.events.CheerMinAmount > bits) {
            RaiseMessageLogged(Module.p<string>(1668742177), FormatFourValues(Module.q<string>(-323189050), b != null ? ConcatStrings(Module.q<string>(27908717), b.Display) : string.Empty, bits, settings.events.CheerMinAmount));
            return;
        }

        string text = TrimText(GetChatMessageText(cheer));
        // A true result from the bad-word filter discards the whole message rather than only the
        // matched words.
        if (TryFilterBadWords(ref text)) {
            RaiseMessageLogged(Module.s<string>(-1816541345), JoinThreeStrings(Module.r<string>(-1492560224), b != null ? ConcatStrings(Module.r<string>(-269374503), b.Display) : string.Empty, Module.p<string>(2072278353)));
            text = string.Empty;
        }
        // Emote filtering runs only while text remains, since earlier steps may already have
        // emptied it.
        if (!IsTextEmpty(text)) {
            ApplyEmoteFilters(GetEmotes(cheer), GetCheerEmotes(cheer), ref text);
        }
        if (!IsTextEmpty(text) && settings.UrlFilter != ProfanityFilterMode.Disabled) {
            // A negative index means the marker was not found, and the text is left alone.
            int cutIndex = IndexOfText(text, Module.t<string>(-1958472799));
            if (cutIndex > -1) {
                // Strip mode keeps only the text before the marker: with the marker at index 3,
                // "hi example" becomes "hi ". Any other enabled mode drops the whole message.
                if (settings.UrlFilter != ProfanityFilterMode.Strip) {
                    RaiseMessageLogged(Module.s<string>(-1816541345), JoinThreeStrings(Module.r<string>(-1531248587), b != null ? ConcatStrings(Module.s<string>(-1045949081), b.Display) : string.Empty, Module.r<string>(-291482139)));
                    text = string.Empty;
                } else {
                    RaiseMessageLogged(Module.t<string>(-1470644273), JoinThreeStrings(Module.p<string>(-725006427), b != null ? ConcatStrings(Module.p<string>(-2146241751), b.Display) : string.Empty, Module.r<string>(915122855)));
                    text = SubstringText(text, 0, cutIndex);
                }
            }
        }
        // wordCount is filled by the check and shown in the log when the word limit is exceeded.
        if (!IsTextEmpty(text) && ExceedsMaxWords(text, out int wordCount)) {
            RaiseMessageLogged(Module.q<string>(-1498402075), FormatFourValues(Module.q<string>(-170403688), b != null ? ConcatStrings(Module.p<string>(-2146241751), b.Display) : string.Empty, wordCount, text));
            text = string.Empty;
        }

        RaiseMessageLogged(Module.t<string>(-984355406), FormatFourValues(Module.p<string>(-1703189261), b == null ? Module.t<string>(2104961762) : b.Display ?? "", bits, text));
        // Anonymous cheers use the CheerAnon template, which gets only bits and text, so the
        // viewer name is left out.
        if (IsAnonymousCheer(cheer)) {
            var anonymous = new BitMessage<int, string>(bits, text);
            text = TemplateFormatter.Format(settings.events.GetEventString(EventString.CheerAnon), new object[] { anonymous });
        } else {
            var named = new NamedBitMessage<string, int, string>(b.Display, bits, text);
            text = TemplateFormatter.Format(settings.events.GetEventString(EventString.Cheer), new object[] { named });
        }

        // A null result means no speaker matched either id, and nothing is spoken.
        DeviceModel device = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (device == null) {
            return;
        }
        VoicePreset voice = device.GetRandomVoice();
        if (voice == null) {
            return;
        }
        // The speaker's own audio device is passed ahead of the global text-to-speech device.
        Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.textToSpeech.DeviceGuid);
        var report = new EventReport {
            Message = Module.r<string>(-1586517677),
            EventData = x,
            Target = voice,
            Label = text
        };
        // Only SuffixedException is caught and logged with the voice name; any other exception
        // leaves this method.
        try {
            speechService.SpeakText(text, voice, deviceGuid, report);
        } catch (SuffixedException) {
            LogDebug(JoinThreeStrings(voice.Name, Module.t<string>(-1609283420), b.Display));
            RaiseMessageLogged(Module.t<string>(-1470644273), JoinThreeStrings(voice.Name, Module.t<string>(-1609283420), b.Display));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpeakGoalFinished(object b, GoalCompletedEventArgs x) {
        GoalCompletedEventArgs goal = x;
        // A null goal returns before any settings are read.
        if (goal == null) {
            return;
        }
        if (!settings.Enabled) {
            return;
        }
        if (!settings.events.Speak) {
            return;
        }
        if (!settings.events.CommunityGoal) {
            return;
        }
        RaiseMessageLogged(Module.p<string>(1973815686), FormatPair(Module.t<string>(247839171), GetGoalTitle(goal), GetGoalAmount(goal)));
        // The record holds the title, the amount formatted as text, and the contributed value, in
        // the order the GoalFinished template receives them.
        var record = new CampaignRecord<string, string, int>(GetGoalTitle(x), FormatText(Module.r<string>(-961107544), GetGoalAmount(x)), GetGoalContributed(x));
        string text = TemplateFormatter.Format(settings.events.GetEventString(EventString.GoalFinished), new object[] { record });

        DeviceModel device = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (device == null) {
            return;
        }
        VoicePreset voice = device.GetRandomVoice();
        if (voice == null) {
            return;
        }
        Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.textToSpeech.DeviceGuid);
        // The report message carries the goal title, so a logged speech entry shows which goal it
        // came from.
        var report = new EventReport {
            Message = ConcatStrings(Module.r<string>(228916723), GetGoalTitle(x)),
            EventData = x,
            Target = voice,
            Label = text
        };
        try {
            speechService.SpeakText(text, voice, deviceGuid, report);
        } catch (SuffixedException) {
            LogDebug(ConcatStrings(voice.Name, Module.s<string>(1024630280)));
            RaiseMessageLogged(Module.p<string>(1668742177), ConcatStrings(voice.Name, Module.s<string>(1024630280)));
        }
    }
}

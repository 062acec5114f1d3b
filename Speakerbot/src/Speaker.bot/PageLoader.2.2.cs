/*
 * Turns channel events into text-to-speech output. A finished community goal or a bits cheer is
 * checked against the settings, formatted through a configured message template, and passed to the
 * message store with a randomly chosen voice and an audio device. A ban or timeout is only logged.
 * Before its template is applied, the cheer text goes through several filters that either cut it
 * or empty it. Speech failures are caught and logged so they do not leave the event handlers.
 */
using System;
using System.Runtime.CompilerServices;
using Serilog;
using Speaker.bot.Enums;

public partial class PageLoader
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessGoalFinished(object sender, GoalFinishedContext context)
    {
        // Only community goal contexts are handled. Any other goal-finished context returns
        // silently, before the enabled setting is even checked.
        var communityGoal = context as CommunityGoalContext;
        if (communityGoal == null)
        {
            return;
        }

        if (!settings.Enabled)
        {
            return;
        }

        // The event voice setting is passed to the lookup, with the default voice as a further
        // candidate. Without a profile, nothing is spoken.
        var profile = this.voiceResolver
            .FindProfileByIds(settings.events.Voice,
                new Guid?[]
                {
                    settings.DefaultVoice
                });
        if (profile == null)
        {
            return;
        }

        if (!settings.events.Speak)
        {
            return;
        }

        if (!settings.events.CommunityGoal)
        {
            return;
        }

        // A voice is picked from the profile for each event, and a null voice ends the handler.
        var voice = profile.GetRandomVoice();
        if (voice == null)
        {
            return;
        }

        // Picks between the profile's own audio device and the global text-to-speech device.
        var deviceId = GuidHelper.CoalesceGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
        this.LogEvent("onCommunityGoalWrapper",
            string.Format(Module.q<string>(-1927332350), communityGoal.Description, communityGoal.CurrentAmount));
        // The template receives the description, the formatted current amount and the target
        // amount as one value object. These are read from the base context, while the log line
        // above reads the same fields through the community goal cast.
        var values = new Offer<string, string, int>(context.Description,
            string.Format(Module.p<string>(-518757398), context.CurrentAmount), context.TargetAmount);
        var message = TemplateFormatter
            .Format(
                this.settings.events.GetMessage(EventString.GoalFinished),
                new object[]
                {
                    values
                });
        var eventContext = new EventContext
        {
            Source = string.Concat(Module.p<string>(305148863), context.Description),
            Event = context,
            Voice = voice,
            Text = message
        };
        // A SpeechException goes to both Serilog and the event log instead of escaping the event
        // handler.
        try
        {
            this.messageStore.SpeakText(message, voice, deviceId, eventContext);
        }
        catch (SpeechException)
        {
            Log.Error(string.Concat(voice.Name,
                " is probably not the top contributor for now."));
            this.LogEvent("error",
                string.Concat(voice.Name, " is probably not the top contributor for now."));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleBan(object sender, BanContext context)
    {
        // Ban handling runs only when the stop-and-skip setting is on.
        if (!settings.StopAndSkipOnBan)
        {
            return;
        }

        // Looks up the user's state by id. Only a ban or a timeout produces a log entry, and the
        // duration is appended only for a timeout. This method itself neither stops nor skips
        // speech.
        var state = this.messageStore.FindVoice(context.UserId, null);
        if (!state.IsBanned && !state.IsTimedout)
        {
            return;
        }

        this.LogEvent("onMessageWrapper", string.Concat(
            context.UserName,
            Module.s<string>(1408332029),
            state.IsBanned ? Module.t<string>(-647555257) : string.Empty,
            state.IsTimedout ? string.Format(Module.s<string>(-1528836498), state.TimeoutDuration) : string.Empty));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessCheer(ChatUser user, ChatContext2 context)
    {
        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.events.Speak)
        {
            return;
        }

        if (!settings.events.Cheers)
        {
            return;
        }

        // A null user passes this check. Only a user marked as ignored is dropped.
        if (user != null && user.Ignored)
        {
            return;
        }

        // A minimum of zero or less turns the check off. For example, with a minimum of 100, a
        // 50-bit cheer is logged and dropped entirely, while a 100-bit cheer passes.
        if (settings.events.CheerMinAmount > 0 &&
            settings.events.CheerMinAmount > context.Cheer.Bits)
        {
            this.LogEvent("error", string.Format(Module.q<string>(-2042915047),
                user != null ? string.Concat(Module.p<string>(-1036943943), user.Display) : string.Empty,
                context.Cheer.Bits,
                settings.events.CheerMinAmount));
            return;
        }

        var text = context.Cheer.Message.Text;
        // A blocked word empties the message, but the cheer itself is still announced through the
        // template with empty text.
        if (ContainsBlockedWord(ref text))
        {
            this.LogEvent(Module.t<string>(-27478571), string.Concat(Module.p<string>(2084405314),
                user != null ? string.Concat(Module.s<string>(-714617150), user.Display) : string.Empty,
                Module.q<string>(1346768334)));
            text = string.Empty;
        }

        if (!string.IsNullOrEmpty(text))
        {
            // Emotes and cheermotes are removed from the text in place so they are not read aloud.
            StripEmotes(context.Cheer.Emotes, context.Cheer.Cheermotes, ref text);
        }

        if (!string.IsNullOrEmpty(text) && settings.UrlFilter != ProfanityFilterMode.None)
        {
            // Any match triggers the filter. Strip mode keeps only the text before the first
            // match; for example, a match at index 9 keeps the first 9 characters. Every other
            // non-None mode empties the whole text.
            var urlIndex = text.IndexOf(Module.r<string>(-1363281921));
            if (urlIndex > -1)
            {
                if (settings.UrlFilter != ProfanityFilterMode.Strip)
                {
                    this.LogEvent(Module.r<string>(493464035), string.Concat(Module.p<string>(-637439083),
                        user != null ? string.Concat(Module.q<string>(761401094), user.Display) : string.Empty,
                        Module.q<string>(-1729935734)));
                    text = string.Empty;
                }
                else
                {
                    this.LogEvent(Module.q<string>(-933641416), string.Concat(Module.t<string>(1353315151),
                        user != null ? string.Concat(Module.r<string>(-1153939795), user.Display) : string.Empty,
                        Module.r<string>(2070289143)));
                    text = text.Substring(0, urlIndex);
                }
            }
        }

        int wordCount;
        // wordCount is only read after ExceedsWordLimit has set it. Text over the limit is emptied
        // and the count is logged.
        if (!string.IsNullOrEmpty(text) && ExceedsWordLimit(text, out wordCount))
        {
            this.LogEvent(Module.t<string>(-27478571), string.Format(Module.p<string>(1728892516),
                user != null ? string.Concat(Module.r<string>(-1153939795), user.Display) : string.Empty,
                wordCount,
                text));
            text = string.Empty;
        }

        this.LogEvent(Module.t<string>(1772733770), string.Format(Module.p<string>(2003914671),
            user == null ? Module.t<string>(-5766848) : user.Display ?? "",
            context.Cheer.Bits,
            text));

        // Anonymous cheers give the template only the amount and the message. Named cheers also
        // pass the user's display name.
        if (context.Cheer.IsAnonymous)
        {
            text = TemplateFormatter
                .Format(
                    this.settings.events.GetMessage(EventString.CheerAnon),
                    new object[]
                    {
                        new
                        {
                            amount = context.Cheer.Bits,
                            message = text
                        }
                    });
        }
        else
        {
            var namedMessage = new NamedBitsMessage<string, int, string>(user.Display, context.Cheer.Bits, text);
            text = TemplateFormatter
                .Format(
                    this.settings.events.GetMessage(EventString.Cheer),
                    new object[]
                    {
                        namedMessage
                    });
        }

        // The voice is resolved only after the text is built, so a missing profile or voice
        // discards the prepared message.
        var profile = this.voiceResolver
            .FindProfileByIds(this.settings.events.Voice, new Guid?[]
            {
                settings.DefaultVoice
            });
        if (profile == null)
        {
            return;
        }

        var voice = profile.GetRandomVoice();
        if (voice == null)
        {
            return;
        }

        var deviceId = GuidHelper.CoalesceGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
        var eventContext = new EventContext
        {
            Source = Module.q<string>(856573344),
            Event = context,
            Voice = voice,
            Text = text
        };
        // As with goals, a SpeechException is logged to Serilog and the event log rather than
        // propagated.
        try
        {
            this.messageStore.SpeakText(text, voice, deviceId, eventContext);
        }
        catch (SpeechException)
        {
            Log.Error(string.Concat(voice.Name, Module.t<string>(-1433113034), user.Display));
            this.LogEvent("error",
                string.Concat(voice.Name, Module.t<string>(-1433113034), user.Display));
        }
    }
}

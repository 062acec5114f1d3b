/*
 * Turns one chat message into speech. The text is trimmed, checked for blocked words and cleaned
 * of emotes, an optional command prefix and anything from a URL marker onward. It is then checked
 * against the word limit and may get the speaker's name in front. A voice and output device are
 * then chosen and passed to the message store. The fields lastSpokenTimes and lastUserId carry
 * name-prefix state from one call to the next.
 */
using System;
using System.Text;
using Serilog;

public partial class PageLoader
{
    private void AnnounceUser(ChatMessageInfo message, ChatUser user, string command = null, PlaybackSettings voiceOverride = null, bool skipUserName = true)
    {
        string text = message.Message.Trim();
        // A blocked word ends the announcement, so nothing is spoken.
        if (ContainsBlockedWord(ref text))
        {
            return;
        }
        StripEmotes(message.Emotes, message.Cheermotes, ref text);
        if (!string.IsNullOrEmpty(command))
        {
            // Skips the command plus one separator character. For example, a five-character
            // command gives start 6, so a text of six or fewer characters has nothing after the
            // command and is dropped.
            int start = command.Length + 1;
            if (start >= text.Length)
            {
                return;
            }
            text = text.Substring(start);
        }
        if (settings.UrlFilter != ProfanityFilterMode.None)
        {
            // Only the first match of the looked-up marker counts. Strip mode cuts the text at
            // that point, and any other mode except None drops the whole message.
            int index = text.IndexOf(Module.t<string>(877533089));
            if (index > -1)
            {
                if (settings.UrlFilter != ProfanityFilterMode.Strip)
                {
                    return;
                }
                text = text.Substring(0, index);
            }
        }
        // A message over the limit is logged with the user, word count and text instead of being
        // spoken.
        if (ExceedsWordLimit(text, out int wordCount))
        {
            WriteLog(Module.p<string>(-2000415561), string.Format(Module.p<string>(-1670959508), user.Display, wordCount, text));
            return;
        }
        // Emote stripping, command removal or the URL cut can leave nothing to say.
        if (text.Length == 0)
        {
            return;
        }
        if (!skipUserName && settings.SayUserName)
        {
            string name = user.Display;
            if (!string.IsNullOrEmpty(user.Nickname))
            {
                name = user.Nickname;
            }
            // With a grace period, the name is added only when that many seconds have passed since
            // the user's last recorded message. An unseen user yields a default DateTime and gets
            // the name. The time is updated on every message, so with a 30-second grace, messages
            // at 12:00:00 and 12:00:20 leave the second without a name and move the window to
            // 12:00:50.
            if (settings.LastSpokeGraceSeconds > 0.0)
            {
                lastSpokenTimes.TryGetValue(user.Id, out DateTime lastSpoken);
                if (DateTime.Now >= lastSpoken.AddSeconds(settings.LastSpokeGraceSeconds))
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(name);
                    builder.Append(Module.p<string>(138994504));
                    // Action messages never get the postfix.
                    if (!message.IsAction && !string.IsNullOrEmpty(settings.UserSaidPostfix))
                    {
                        builder.Append(settings.UserSaidPostfix + Module.p<string>(-971535952));
                    }
                    builder.Append(text);
                    text = builder.ToString();
                }
                lastSpokenTimes[user.Id] = DateTime.Now;
            }
            else if (!settings.SayUsernameLastDifferent || lastUserId != user.Id)
            {
                // Without a grace period, the name is always added, or, when
                // SayUsernameLastDifferent is set, only when a different user spoke last.
                StringBuilder builder = new StringBuilder();
                builder.Append(name);
                builder.Append(Module.p<string>(138994504));
                if (!message.IsAction && !string.IsNullOrEmpty(settings.UserSaidPostfix))
                {
                    builder.Append(settings.UserSaidPostfix + Module.q<string>(897451615));
                }
                builder.Append(text);
                text = builder.ToString();
                lastUserId = user.Id;
            }
        }

        PlaybackSettings voice = null;
        Guid? device = null;
        SpeechProfile profile = voiceResolver.FindProfileByIds(user.Voice, Array.Empty<Guid?>());
        if (profile != null)
        {
            voice = profile.GetRandomVoice();
            device = GuidHelper.CoalesceGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
        }
        // Voice steps run in order and later ones win: profile, then sticky last voice, then
        // highlight voice.
        if (settings.StickyRandomVoice && user.LastVoice != null)
        {
            voice = user.LastVoice;
            device = GuidHelper.CoalesceGuid(user.LastVoiceDevice, settings.textToSpeech.DeviceGuid);
        }
        if (settings.HighlightVoiceOverride && message.IsHighlighted)
        {
            SpeechProfile highlightProfile = voiceResolver.FindProfileByIds(settings.HighlightVoice, Array.Empty<Guid?>());
            if (highlightProfile != null)
            {
                voice = highlightProfile.GetRandomVoice();
                device = GuidHelper.CoalesceGuid(highlightProfile.AudioDevice, settings.textToSpeech.DeviceGuid);
            }
        }
        // The default profile is used only if no earlier step produced a voice.
        if (voice == null)
        {
            SpeechProfile defaultProfile = voiceResolver.FindProfileByIds(settings.DefaultVoice, Array.Empty<Guid?>());
            if (defaultProfile != null)
            {
                voice = defaultProfile.GetRandomVoice();
                device = GuidHelper.CoalesceGuid(defaultProfile.AudioDevice, settings.textToSpeech.DeviceGuid);
            }
        }
        if (voiceOverride != null)
        {
            voice = voiceOverride;
            // A caller's override also forces the global device.
            device = settings.textToSpeech.DeviceGuid;
        }
        // With no voice from any source, nothing is spoken.
        if (voice == null)
        {
            return;
        }

        SpeechContext context = new SpeechContext
        {
            User = user,
            Message = message,
            Voice = voice,
            Text = text
        };
        // A SpeechException is logged twice and swallowed; other exceptions propagate to the
        // caller.
        try
        {
            messageStore.SpeakText(text, voice, device, context);
        }
        catch (SpeechException)
        {
            Log.Error(string.Concat(voice.Name, Module.s<string>(821060835), user.Display));
            WriteLog(Module.q<string>(-933641416), string.Concat(voice.Name, Module.p<string>(976195266), user.Display));
        }
    }
}

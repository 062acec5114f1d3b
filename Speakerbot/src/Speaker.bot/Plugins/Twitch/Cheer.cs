/*
 * Turns a chat cheer into queued speech, and separately clears expired viewer cooldowns on a timer
 * tick. ProcessCheer runs the settings and minimum-bits checks, then cleans the message through
 * the banned-word, emote, URL and word-limit steps. It wraps the result in the anonymous or named
 * cheer template and sends it with a randomly picked voice to EnqueueSpeech. The cooldown handler
 * and ProcessCheer share no state in this code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using Speaker.bot.Enums;

public partial class SpeechEventHandler
{
    private void OnExpirationTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Each entry whose stored time is now or earlier is unmarked on the endpoint and removed;
        // later entries stay until a later tick.
        if (!cooldowns.IsEmpty)
        {
            using (var removeThese = cooldowns.GetEnumerator())
            {
                while (removeThese.MoveNext())
                {
                    if (DateTime.Now >= removeThese.Current.Value)
                    {
                        endpoint.UnmarkViewer(removeThese.Current.Key);
                        cooldowns.TryRemove(removeThese.Current.Key, out DateTime time);
                    }
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessCheer(Viewer viewer, ChatEventArgs e)
    {
        #region Checks

        if (!settings.Enabled) return;
        if (!settings.Events.Speak) return;
        if (!settings.Events.Cheers) return;
        if (viewer.IsIgnored) return;

        // A minimum of zero or less turns the check off. With a minimum of 100, a 50-bit cheer is
        // logged and dropped, while a 100-bit cheer passes.
        if (settings.Events.CheerMinAmount > 0 && settings.Events.CheerMinAmount > e.Message.Bits)
        {
            Log(Module.r<string>(-515018660), string.Format(Module.s<string>(-2126478205), viewer != null ? Module.q<string>(1519700861) + viewer.Display : string.Empty, e.Message.Bits, settings.Events.CheerMinAmount));
            return;
        }

        #endregion Checks

        #region Message Edits

        var message = e.Message.Text.Trim();

        // A message with a banned word is cleared but not dropped, so the cheer is still announced
        // without the viewer's text.
        if (FilterBannedWords(ref message))
        {
            Log(Module.s<string>(1697122126), Module.t<string>(-1683911605) + (viewer != null ? Module.s<string>(1669692060) + viewer.Display : string.Empty) + Module.p<string>(196512698));
            message = string.Empty;
        }

        if (!string.IsNullOrEmpty(message))
        {
            BuildEmoteList(e.Message.Emotes, e.Message.Cheermotes, ref message);
        }

        if (!string.IsNullOrEmpty(message) && settings.UrlFilter != SpamFilterMode.None)
        {
            // In Strip mode only the text before the first match is kept; a match at index 10
            // keeps characters 0 to 9. Any other mode clears the whole message.
            int urlIndex = message.IndexOf(Module.t<string>(791262734));
            if (urlIndex > -1)
            {
                if (settings.UrlFilter == SpamFilterMode.Strip)
                {
                    Log(Module.q<string>(105169147), Module.r<string>(-1052395174) + (viewer != null ? Module.q<string>(1519700861) + viewer.Display : string.Empty) + Module.r<string>(-540617532));
                    message = message.Substring(0, urlIndex);
                }
                else
                {
                    Log(Module.q<string>(105169147), Module.r<string>(-1052395174) + (viewer != null ? Module.q<string>(1519700861) + viewer.Display : string.Empty) + Module.q<string>(61812953));
                    message = string.Empty;
                }
            }
        }

        // Too many words clears the message rather than trimming it, and the logged count comes
        // from ExceedsWordLimit.
        if (!string.IsNullOrEmpty(message) && ExceedsWordLimit(message, out int wordCount))
        {
            Log(Module.q<string>(105169147), string.Format(Module.q<string>(-2034936992), viewer != null ? Module.p<string>(53840754) + viewer.Display : string.Empty, wordCount, message));
            message = string.Empty;
        }

        #endregion Message Edits

        Log(Module.q<string>(-1579335660), string.Format(Module.p<string>(-1051866812), viewer == null ? Module.q<string>(2079866470) : viewer.Display ?? "", e.Message.Bits, message));

        #region CallChainAndSayTime

        // Anonymous cheers use a template that gets only the bits and text. Named cheers also pass
        // the viewer's display name.
        if (e.Message.IsAnonymous)
        {
            var cheer = new BitMessage<int, string>(e.Message.Bits, message);
            message = TemplateFormatter.Format(settings.Events.GetTemplate(EventString.CheerAnon), new object[] { cheer });
        }
        else
        {
            var cheer = new NamedMessage<string, int, string>(viewer.Display, e.Message.Bits, message);
            message = TemplateFormatter.Format(settings.Events.GetTemplate(EventString.Cheer), new object[] { cheer });
        }

        #endregion CallChainAndSayTime

        #region saythis

        // Passes the configured event voice together with the default voice, and speaks nothing if
        // no profile comes back.
        var voiceProfile = connectionState.FindItemWithVoices(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
        if (voiceProfile == null) return;

        var selectedVoice = voiceProfile.PickRandomVoice();
        // Stops when the picked voice compares equal to null.
        if (VoiceProfile3.AreRoutesEqual(selectedVoice, null)) return;

        // Combines the profile's audio device with the text-to-speech device setting to get the
        // device id for the queue.
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(voiceProfile.AudioDevice, settings.TextToSpeech.DeviceGuid);

        var request = new SpeechRequest2
        {
            Name = Module.t<string>(-331725926),
            Args = e,
            voice = selectedVoice,
            text = message
        };

        // A SpeechException is reported and logged with the voice name and viewer, and the cheer
        // is not retried.
        try
        {
            _2G0HHsBEB4YQIw3JVAnaoUiM6OM.EnqueueSpeech(message, selectedVoice, deviceId, request, false);
        }
        catch (SpeechException)
        {
            ReportError(selectedVoice.Name + Module.r<string>(-2121180877) + viewer.Display);
            Log(Module.p<string>(-80072248), selectedVoice.Name + Module.r<string>(-2121180877) + viewer.Display);
        }

        #endregion saythis
    }
}

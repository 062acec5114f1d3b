/*
 * Turns a subscription alert into a spoken announcement, and routes whispered text to command
 * handling. For a subscription, the message passes through banned-word, emote, URL and word-limit
 * filters before it fills a template. The filled text is logged to history and handed to the
 * speech queue with a chosen voice and output device. Both handlers share the instance's settings
 * and the QueueMessageAsync viewer lookup.
 */
using Serilog;
using Speaker.bot.Enums;
using System;
using System.Collections.Generic;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
    private async void HandleSubscriptionAlert(AlertContext alert)
    {
        if (!alert.CanSpeak())
        {
            // An alert that cannot speak yet is stored in retryPolicy under the user name and plan
            // string, and nothing else runs, not even the viewer lookup.
            retryPolicy.Add(alert.GetUserName(), ProfileFormatter.ToPlanString(alert.GetProfile()));
            return;
        }

        // The viewer is looked up before any settings check, so this call happens even when speech
        // or subscription events are turned off.
        var viewer = await QueueMessageAsync(alert.GetUserName(), alert.GetUserId(), alert.GetDisplayName(), default(ViewerRole), null, true).ConfigureAwait(false);

        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.EventSettings.Speak)
        {
            return;
        }

        if (!settings.EventSettings.Subscriptions)
        {
            return;
        }

        var tierText = ProfileFormatter.ToTierText(alert.GetProfile());
        var spokenName = GetSpokenName(viewer);
        var message = alert.GetMessageText().Trim();

        // Banned words silence the whole message
        if (FilterBannedWords(ref message))
        {
            AddHistory(Module.t<string>(1776199454), Module.t<string>(594275390) + viewer.Display + Module.p<string>(196512698));
            message = string.Empty;
        }

        if (!string.IsNullOrEmpty(message))
        {
            BuildEmoteList(alert.GetFilters(), new List<CensorRule>(), ref message);
        }

        // Apply URL filters
        if (!string.IsNullOrEmpty(message) && settings.UrlFilter != SpamFilterMode.None)
        {
            // IndexOf finds the first match. With a match at index 12 in a 30-character message,
            // Strip keeps characters 0 to 11 and any other mode empties the message.
            var urlIndex = message.IndexOf(Module.r<string>(208668044));
            if (urlIndex > -1)
            {
                if (settings.UrlFilter == SpamFilterMode.Strip)
                {
                    AddHistory(Module.q<string>(105169147), Module.r<string>(-486918468) + viewer.Display + Module.s<string>(1232945078));
                    message = message.Substring(0, urlIndex);
                }
                else
                {
                    AddHistory(Module.p<string>(-80072248), Module.t<string>(594275390) + viewer.Display + Module.p<string>(-445511050));
                    message = string.Empty;
                }
            }
        }

        // Each filter step checks for an empty message first, so once one step clears the text,
        // the later steps are skipped.
        if (!string.IsNullOrEmpty(message) && ExceedsWordLimit(message, out var wordCount))
        {
            AddHistory(Module.s<string>(1697122126), string.Format(Module.r<string>(-1236204044), viewer.Display, wordCount, message));
            message = string.Empty;
        }

        var values = new TieredMessage<string, string, string>(spokenName, tierText, message);

        string template;
        // The template is chosen from the raw alert text, not the filtered message. A message that
        // the filters emptied still uses the SubWithMessage template, with an empty message value.
        if (alert.GetMessageText().Length <= 0)
        {
            template = settings.EventSettings.GetMessage(EventString.Sub);
        }
        else
        {
            template = settings.EventSettings.GetMessage(EventString.SubWithMessage);
        }

        var fullTTsMessage = TemplateFormatter.Format(template, new object[] { values });

        AddHistory(Module.q<string>(-1579335660), string.Concat(new string[] { Module.s<string>(1275620897), viewer.Display, Module.t<string>(-944770402), tierText, Module.t<string>(-1922321864) }));
        AddHistory(Module.s<string>(1697122126), Module.s<string>(-571299621) + fullTTsMessage + Module.t<string>(1080309148));

        // The event's own voice is tried first, with DefaultVoice as the fallback. If no profile
        // is found, the alert is dropped silently after the history entries above.
        var voiceProfile = connectionState.FindVoices(settings.EventSettings.Voice, new Guid?[] { settings.DefaultVoice });
        if (voiceProfile == null)
        {
            return;
        }

        var ttsVoice = voiceProfile.PickRandomVoice();
        if (VoiceProfile3.AreRoutesEqual(ttsVoice, null))
        {
            return;
        }

        // The voice profile's audio device wins when it has one; otherwise the configured output
        // device is used.
        var deviceGuid = RandomTokenGenerator.CoalesceGuid(voiceProfile.AudioDevice, settings.OutputDevice.DeviceGuid);

        var ttsDetails = new SpeechRequest2()
        {
            Name = Module.s<string>(-1803378846),
            Alert = alert,
            voice = ttsVoice,
            text = fullTTsMessage,
        };

        try
        {
            speechQueue.Speak(fullTTsMessage, ttsVoice, deviceGuid, ttsDetails, false);
        }
        catch (SpeechException)
        {
            Log.Debug(ttsVoice.Name + Module.q<string>(-578141965) + viewer.Display);
            AddHistory(Module.p<string>(-80072248), ttsVoice.Name + Module.s<string>(-657517178) + viewer.Display);
        }
    }

    private async void SayMessageAsync(RetryArgs args)
    {
        if (settings.WhisperCommands is false)
        {
            return;
        }

        var whisper = args.GetWhisper();
        var userInfo = await QueueMessageAsync(whisper.GetUserName(), whisper.GetUserId(), whisper.GetDisplayName(), default(ViewerRole), null, true).ConfigureAwait(false);

        var checkMessage = args.GetWhisper().GetText().Trim();
        if (checkMessage.StartsWith(Module.r<string>(-1428481559)))
        {
            // Only text that starts with the prefix reaches ProcessCommand. Any other whisper is
            // ignored, although the viewer lookup above has already run.
            ProcessCommand(userInfo, checkMessage, false);
        }
    }
}

/*
 * Handles follow and hype-train events by recording the viewer, formatting an event template,
 * picking a speaker and a random voice, choosing an audio device and passing the text to the
 * speech service. Each step that finds speaking disabled or a missing speaker, voice or text ends
 * the handler quietly. Follows share the followerIds set, so a repeated follow is neither logged
 * nor spoken. Hype trains overwrite the shared _hypeTrainViewers, hypeTrainProgress and
 * hypeTrainLevel state. A SuffixedException from speaking is logged, not rethrown.
 */
using System;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
    private async void OnFollow(object sender, ClearChatArgs args)
    {
        string userId = args.UserId;

        // The viewer is stored or updated before the duplicate check, so a repeat follow still
        // refreshes the record. ConfigureAwait(false) lets the rest of the method run on a
        // thread-pool thread.
        Viewer viewer = await AddOrUpdateViewerAsync(
            userId,
            args.UserLogin,
            args.UserName,
            default(ViewerRole),
            null
        ).ConfigureAwait(false);

        if (followerIds.Contains(userId))
        {
            return;
        }

        followerIds.Add(userId);

        // Every first-time follow is logged, even when speech is turned off by the checks below.
        RaiseMessageLogged("", viewer.Display + "");

        // Speech needs all three flags: the global switch, event speech and follows.
        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.events.Speak)
        {
            return;
        }

        if (!settings.events.Follows)
        {
            return;
        }

        // Format the string that will be spoken.
        string text = TemplateFormatter.Format(
            settings.events.GetEventString(EventString.Follow),
            new TemplateValue<string>(GetDisplayName(viewer))
        );

        // Get the voice to use for this event.
        DeviceModel device = speakers.FindSpeakerInIds(
            settings.events.Voice,
            settings.DefaultVoice
        );

        // With no matching speaker or default, the follow is only logged.
        if (device == null)
        {
            return;
        }

        VoicePreset voice = device.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        // Get the audio device to use for this event.
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(
            device.AudioDevice,
            settings.textToSpeech.DeviceGuid
        );

        // Speak the message.
        try
        {
            // Follows pass no event report, unlike hype trains.
            speechService.SpeakText(
                text,
                voice,
                deviceId,
                null
            );
        }
        catch (SuffixedException)
        {
            Log.Debug($"{voice.Name}:{viewer.Display}");
            RaiseMessageLogged(
                "Error",
                $"{voice.Name}:{viewer.Display}"
            );
        }
    }

    /// <summary>
    /// Settings are checked before the contributor is recorded, so when hype-train speech is off,
    /// no viewer or progress state changes.
    /// </summary>
    private async void OnHypeTrain(object sender, EventContext context)
    {
        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.events.Speak)
        {
            return;
        }

        if (!settings.events.HypeTrain)
        {
            return;
        }

        Viewer viewer = await AddOrUpdateViewerAsync(
            context.LastContribution.UserId,
            context.LastContribution.UserLogin,
            context.LastContribution.UserName,
            default(ViewerRole),
            null
        );

        // Clearing first leaves only the latest contributor in the collection.
        _hypeTrainViewers.Clear();

        _hypeTrainViewers.TryAdd(viewer.Id, viewer);

        // For example, Total 300 and Goal 1000 give 0.3, which "P0" renders as 30 percent. Double
        // division does not throw, so a Goal of 0 yields Infinity or NaN.
        hypeTrainProgress = ((double)context.Total / (double)context.Goal);

        // The level is swapped atomically, but the progress is a plain write.
        Interlocked.Exchange(ref hypeTrainLevel, context.Level);

        RaiseMessageLogged("HypeTrain", $"{hypeTrainProgress}:{context.Level}");

        // Format the string that will be spoken.
        string text = TemplateFormatter.Format(
            settings.events.GetEventString(EventString.HypeTrainStarted),
            new LevelPercent<int, string>(context.Level, hypeTrainProgress.ToString("P0"))
        );

        // An empty template turns off the announcement while the state above still updates.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // Get the voice to use for this event.
        DeviceModel device = speakers.FindSpeakerInIds(
            settings.events.Voice,
            settings.DefaultVoice
        );

        if (device == null)
        {
            return;
        }

        VoicePreset voice = device.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        // Get the audio device to use for this event.
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(
            device.AudioDevice,
            settings.textToSpeech.DeviceGuid
        );

        // The report carries the event data and the chosen voice to the speech service with the
        // text.
        EventReport report = new EventReport()
        {
            Message = "HypeTrain",
            EventData = context,
            Target = voice,
            Label = text
        };

        // Speak the message.
        try
        {
            speechService.SpeakText(
                text,
                voice,
                deviceId,
                report
            );
        }
        catch (SuffixedException)
        {
            Log.Debug($"{voice.Name}:");
            RaiseMessageLogged(
                "Error",
                $"{voice.Name}:"
            );
        }
    }
}

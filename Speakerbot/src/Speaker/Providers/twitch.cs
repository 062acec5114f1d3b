/*
 * Turns Twitch follow and hype-train-start events into spoken announcements for this partial
 * PageLoader. Both handlers look up the viewer with GetViewerAsync, check the enable flags, and
 * fill a message template. They then resolve a speech profile, pick a random voice and an output
 * device, and hand the text to messageStore.Speak, logging a SpeechException instead of rethrowing
 * it. Follows are de-duplicated by display name through announcedFollows, while hype trains reset
 * and refill the shared hypeTrainViewers, hypeTrainPercent and hypeTrainLevel state.
 */
using System;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
    /// <summary>
    /// Being async void, callers cannot await this handler or observe when it finishes.
    /// </summary>
    private async void SpeakFollow(IncomingFrame viewerInfo)
    {
        string viewerName = viewerInfo.GetDisplayName();

        ChatUser viewer = await GetViewerAsync(viewerName, viewerInfo.GetLogin(), viewerInfo.GetAvatarUrl(), default(ViewerRole), null).ConfigureAwait(false);

        // The duplicate check and the insert run before the settings gates, so a follow is
        // recorded even while speech is off, and the same display name is never announced later.
        if (announcedFollows.Contains(viewerName))
        {
            return;
        }

        announcedFollows.Add(viewerName);
        WriteLog("", viewer.Display + "");

        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.Twitch.Speak)
        {
            return;
        }

        if (!settings.Twitch.Follows)
        {
            return;
        }

        ValueArgument<string> argument = new ValueArgument<string>(FormatViewerName(viewer));
        string message = TemplateFormatter.Format(settings.Twitch.GetMessage(EventString.Follow), new object[] { argument });

        SpeechProfile speechProfile = voiceResolver.Resolve(settings.Twitch.Voice, new Guid?[] { settings.DefaultVoice });

        if (speechProfile == null)
        {
            return;
        }

        PlaybackSettings voice = speechProfile.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        // The profile's own audio device is listed first and the global output device second.
        Guid? outputDevice = GuidUtil.CoalesceGuid(speechProfile.AudioDevice, settings.OutputDevice.DeviceGuid);

        try
        {
            messageStore.Speak(message, voice, outputDevice, null);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + "" + viewer.Display);
            WriteLog("", voice.Name + "" + viewer.Display);
        }
    }

    private async void SpeakHypeTrainStarted(EventData profile)
    {
        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.Twitch.Speak)
        {
            return;
        }

        if (!settings.Twitch.HypeTrain)
        {
            return;
        }

        ChatUser viewer = await GetViewerAsync(profile.GetViewer().GetDisplayName(), profile.GetViewer().GetLogin(), profile.GetViewer().GetAvatarUrl(), default(ViewerRole), null);

        // Clearing first leaves only this train's starting viewer in the collection, keyed by
        // viewer Id.
        hypeTrainViewers.Clear();
        hypeTrainViewers.TryAdd(viewer.Id, viewer);

        // Progress 300 with goal 1000 gives 0.3; a goal of 0 gives Infinity or NaN here rather
        // than throwing, because both sides are doubles.
        hypeTrainPercent = (double)profile.GetProgress() / (double)profile.GetGoal();
        // Only the level is written atomically; the percent field above is a plain assignment.
        Interlocked.Exchange(ref hypeTrainLevel, profile.GetLevel());

        WriteLog("", string.Format("", hypeTrainPercent, profile.GetLevel()));

        LevelPercent<int, string> arguments = new LevelPercent<int, string>(profile.GetLevel(), hypeTrainPercent.ToString(""));
        string message = TemplateFormatter.Format(settings.Twitch.GetMessage(EventString.HypeTrainStarted), new object[] { arguments });

        // Only this path stops on an empty formatted message; the follow path speaks whatever
        // Format returns.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        SpeechProfile speechProfile = voiceResolver.Resolve(settings.Twitch.Voice, new Guid?[] { settings.DefaultVoice });

        if (speechProfile == null)
        {
            return;
        }

        PlaybackSettings voice = speechProfile.GetRandomVoice();

        if (voice == null)
        {
            return;
        }

        Guid? outputDevice = GuidUtil.CoalesceGuid(speechProfile.AudioDevice, settings.OutputDevice.DeviceGuid);

        // The context carries the raw event data and the chosen voice into Speak, whereas follows
        // pass null.
        EventContext context = new EventContext
        {
            EventType = "",
            Data = profile,
            Voice = voice,
            Message = message
        };

        try
        {
            messageStore.Speak(message, voice, outputDevice, context);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + "");
            WriteLog("", voice.Name + "");
        }
    }
}

/*
 * Two async void handlers react to viewer events and share the settings and speech service. One
 * records a subscription between two looked-up viewers and can log a viewer's muted or follower
 * status. The other queues a message for the event's profile and logs each login the first time it
 * is seen. It then speaks a templated follow message in a randomly picked voice.
 */
using System;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
    private async void HandleAnnouncementResult(AnnouncerContext context)
    {
        Viewer source = await GetViewerAsync(context.Login);
        Viewer target = await GetViewerAsync(context.DisplayText);

        // A subscription is recorded only when the context carries no source.
        if (!context.HasSource)
        {
            retryPolicy.RecordSubscription(source, target, context.Timestamp.Value, context.Source);
        }

        // The status lookup and logging run only while StopAndSkipOnBan is set.
        if (!settings.StopAndSkipOnBan)
        {
            return;
        }

        ViewerStatus status = speechService.GetViewerStatus(context.Login, null);
        if (status.IsMuted || status.IsFollower)
        {
            LogEvent("", context.SessionId + ""
                + (status.IsMuted ? "" : string.Empty)
                + (status.IsFollower ? string.Format("", status.Count) : string.Empty));
        }
    }

    private async void GreetFollower(CheerEventArgs e)
    {
        string viewerName = e.ProfileLogin;
        Viewer viewer = await QueueMessageAsync(viewerName, e.ProfileDisplayName, e.ProfileId, ViewerRole.None, null, true).ConfigureAwait(false);

        // The message is queued before this check, so repeat events still queue; only logging and
        // speech are skipped for logins already in seenIds.
        if (seenIds.Contains(viewerName))
        {
            return;
        }

        seenIds.Add(viewerName);
        LogEvent("", viewer.Display + "");

        // Speech needs the master switch plus both the Speak and Follows capabilities.
        if (!settings.Enabled || !settings.Capabilities.Speak || !settings.Capabilities.Follows)
        {
            return;
        }

        NamedValue<string> name = new NamedValue<string>(GetViewerName(viewer));
        string message = TemplateFormatter.Format(settings.Capabilities.GetMessage(EventString.Follow), new object[] { name });

        // A null result means no voice matched, so nothing is spoken.
        VoiceProfile2 voices = connectionState.FindVoices(settings.Capabilities.Voice, new Guid?[] { settings.DefaultVoice });
        if (voices == null)
        {
            return;
        }

        VoiceProfile3 voice = voices.PickRandomVoice();
        if (VoiceProfile3.AreRoutesEqual(voice, null))
        {
            return;
        }

        // The voice set's own audio device wins; the configured output device is the fallback.
        Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, settings.OutputDevice.DeviceGuid);
        try
        {
            speechService.Speak(message, voice, device, null, false);
        }
        catch (SpeechException)
        {
            // A speech failure is logged and not rethrown.
            Log.Debug(voice.Name + "" + viewer.Display);
            LogEvent("", voice.Name + "" + viewer.Display);
        }
    }
}

using System;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
    private async void OnFollow(ClearChatArgs args)
    {
        string userName = args.GetUserName();

        Viewer viewer = await SendMessageAsync(
            userName,
            args.GetDisplayName(),
            args.GetChannelName(),
            default(ViewerRole),
            null
        ).ConfigureAwait(false);

        if (activeTopics.Contains(userName))
        {
            return;
        }

        activeTopics.Add(userName);

        RaisePairReceived("", viewer.Display + "");

        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.Events.Speak)
        {
            return;
        }

        if (!settings.Events.Follows)
        {
            return;
        }

        // Format the string that will be spoken.
        string text = TemplateFormatter.Format(
            settings.Events.GetEventString(EventString.Follow),
            new TemplateValue<string>(GetDisplayName(viewer))
        );

        // Get the voice to use for this event.
        DeviceModel device = retryPolicy.Find(
            settings.Events.Voice,
            settings.DefaultVoice
        );

        if (device == null)
        {
            return;
        }

        VoicePreset voice = device.GetVoice();

        if (voice == null)
        {
            return;
        }

        // Get the audio device to use for this event.
        Guid? deviceId = TokenGenerator.PickNonEmptyGuid(
            device.AudioDevice,
            settings.OutputDevice.DeviceGuid
        );

        // Speak the message.
        try
        {
            diagnosticLog.Speak(
                text,
                voice,
                deviceId,
                null
            );
        }
        catch (SpeechException)
        {
            Log.Debug($"{voice.Name}:{viewer.Display}");
            RaisePairReceived(
                "Error",
                $"{voice.Name}:{viewer.Display}"
            );
        }
    }

    private async void OnHypeTrain(EventContext context)
    {
        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.Events.Speak)
        {
            return;
        }

        if (!settings.Events.HypeTrain)
        {
            return;
        }

        Viewer viewer = await SendMessageAsync(
            context.GetUser().GetUserId(),
            context.GetUser().GetUserName(),
            context.GetUser().GetUserToken(),
            default(ViewerRole),
            null
        );

        viewerCache.TryAdd(viewer.Id, viewer);

        viewerCache.Clear();

        hypeTrainProgress = ((double)context.GetTotal() / (double)context.GetGoal());

        Interlocked.Exchange(ref hypeTrainLevel, context.GetLevel());

        RaisePairReceived("HypeTrain", $"{hypeTrainProgress}:{context.GetLevel()}");

        // Format the string that will be spoken.
        string text = TemplateFormatter.Format(
            settings.Events.GetEventString(EventString.HypeTrainStarted),
            new LevelPercent<int, string>(context.GetLevel(), hypeTrainProgress.ToString(""))
        );

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // Get the voice to use for this event.
        DeviceModel device = retryPolicy.Find(
            settings.Events.Voice,
            settings.DefaultVoice
        );

        if (device == null)
        {
            return;
        }

        VoicePreset voice = device.GetVoice();

        if (voice == null)
        {
            return;
        }

        // Get the audio device to use for this event.
        Guid? deviceId = TokenGenerator.PickNonEmptyGuid(
            device.AudioDevice,
            settings.OutputDevice.DeviceGuid
        );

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
            diagnosticLog.Speak(
                text,
                voice,
                deviceId,
                report
            );
        }
        catch (SpeechException)
        {
            Log.Debug($"{voice.Name}:");
            RaisePairReceived(
                "Error",
                $"{voice.Name}:"
            );
        }
    }
}

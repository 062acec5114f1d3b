/*
 * Handles two channel events: hype train updates, which can be spoken as level-up announcements
 * through the audio queue, and channel point redemptions, which are matched to stored reward
 * settings and then raised through the faulted event. The handlers share the settings object, the
 * chatters collection and the retryCount and hypeTrainProgress fields.
 */
using System;
using System.Linq;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
    /// <summary>
    /// Announces hype train level ups with the configured voice.
    /// </summary>
    /// <param name="channel"></param>
    private async void TwitchPointsHandler(ChannelInfo channel)
    {
        if (!settings.Enabled)
            return;

        if (!settings.Events.HypeTrain)
            return;

        var chatter = await SpeakAsync(channel.LastContributor.UserId, channel.LastContributor.UserLogin,
            channel.LastContributor.UserName, default(ViewerRole), null, true);
        chatters.TryAdd(chatter.Id, chatter);

        // Casting to double avoids integer division, so progress 150 of goal 300 gives 0.5 rather
        // than 0.
        hypeTrainProgress = (double) channel.Progress / channel.Goal;
        RaiseLogged("Hype Train", string.Format("Progress {0}, level {1}", hypeTrainProgress, retryCount));

        string message = string.Empty;
        // retryCount holds the last announced level: if it is 2 and the channel reports level 3,
        // the message is built and retryCount becomes 3, while a repeated level 3 only logs.
        if (channel.Level > retryCount)
        {
            Interlocked.Exchange(ref retryCount, channel.Level);
            var id = new {Level = retryCount, Progress = hypeTrainProgress.ToString("00.00")};
            // The "00.00" format pads the ratio, so 0.5 renders as "00.50".
            message = TemplateRenderer.Render(settings.Events.GetMessage(EventString.HypeTrainLevelUp),
                new object[] {id});
        }
        else
        {
            RaiseLogged("Hype Train",
                string.Format("No level change at {0}, level {1}, {2} contributors", hypeTrainProgress,
                    retryCount, chatters.Count));
        }

        // The message is still empty when no level change occurred, so nothing is spoken.
        if (string.IsNullOrEmpty(message))
            return;

        if (!settings.Events.Speak)
            return;

        var device = voiceSelector.GetVoice(settings.Events.Voice, settings.DefaultVoice);
        if (device == null)
            return;

        // The voice's own audio device is paired with the global device setting through
        // CoalesceGuid.
        var guid = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.AudioDevice.DeviceGuid);
        var preset = device.GetPreset();
        if (SpeechPreset.IsEqualTo(preset, null))
            return;

        var info = new NamedEventInfo
        {
            Name = "Hype Train",
            Details = channel,
            State = preset,
            Label = message
        };
        // A SpeechException is logged to Serilog and to RaiseLogged instead of propagating out of
        // the async void handler.
        try
        {
            audioQueue.Enqueue(message, preset, guid, info, false);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + " could not read the hype train message");
            RaiseLogged("Speech", preset.Name + " could not read the hype train message");
        }
    }

    /// <summary>
    /// Listens for all custom channel point reward
    /// </summary>
    /// <param name="redemption"></param>
    private async void TwitchPointsRewardHandler(CacheSettings redemption)
    {
        // Rewards are matched by Id, and an unknown reward is stored with default options and
        // saved so later redemptions find it.
        var customReward = settings.ChannelPoints.Rewards.FirstOrDefault(x => x.Id == redemption.Id);
        if (customReward == null)
        {
            customReward = new DialogueChoice
            {
                Id = redemption.Id,
                Name = redemption.Name,
                Cost = redemption.Cost,
                UserInput = redemption.RequiresInput,
                Ignored = false,
                SayInput = false,
                Voice = Guid.Empty
            };
            settings.ChannelPoints.Rewards.Add(customReward);
            settings.Save();
        }

        // Raised for both known and newly added rewards, and skipped when nothing is subscribed.
        faulted?.Invoke(this, customReward);
    }
}

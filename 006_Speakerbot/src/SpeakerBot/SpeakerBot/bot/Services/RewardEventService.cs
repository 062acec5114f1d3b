using System;
using System.Linq;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

/// <summary>
/// Handles Twitch hype train and channel point reward events and converts them into speech using text-to-speech.
/// </summary>
public partial class PageLoader
{
    /// <summary>
    /// Handles the OnHypeTrainEnded event.
    /// </summary>
    /// <param name="args">The arguments of the event.</param>
    private async void OnHypeTrainEndedHandler(HandlerArgs args)
    {
        if (!settings.Enabled)
            return;

        if (!settings.Events.Speak || !settings.Events.HypeTrain)
            return;

        RaisePairReceived(Module.s<string>(-1745714238), string.Format(Module.r<string>(740870015), hypeTrainLevel, hypeTrainProgress, hypeTrainContributors.Count));

        var stats = new LevelStats<int, int, string>(hypeTrainLevel, hypeTrainContributors.Count, hypeTrainProgress.ToString(Module.t<string>(1887309925)));
        var message = TemplateFormatter.Format(settings.Events.GetMessage(EventString.HypeTrainEnded), new object[] { stats });

        if (!string.IsNullOrEmpty(message))
        {
            var voice = retryPolicy.GetVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
            if (voice == null)
                return;

            var preset = voice.GetPreset();
            if (preset == null)
                return;

            var deviceGuid = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, settings.AudioDevice.DeviceGuid);
            var request = new SpeechRequest { Message = Module.t<string>(843602919), EventData = args, Target = preset, Label = message };

            try
            {
                diagnosticLog.Speak(message, preset, deviceGuid, request);
            }
            catch (SpeechException)
            {
                Log.Debug(preset.Name + Module.t<string>(-898644001));
                RaisePairReceived(Module.t<string>(-1470644273), preset.Name + Module.s<string>(471649103));
            }
        }

        hypeTrainLevel = 0;
        hypeTrainProgress = 0d;
        hypeTrainContributors.Clear();
    }

    /// <summary>
    /// Handles the OnHypeTrainProgression event by processing the Hype Train progression and speaking relevant information.
    /// </summary>
    /// <param name="args">The arguments containing the information about the progression.</param>
    private async void OnHypeTrainProgressionHandler(AudioEventArgs args)
    {
        if (!settings.Enabled)
            return;

        if (!settings.Events.Speak || !settings.Events.HypeTrain)
            return;

        var viewer = await SendMessageAsync(args.GetRewardInfo().GetTitle(), args.GetRewardInfo().GetPrompt(), args.GetRewardInfo().GetDescription(), default(ViewerRole), null);
        hypeTrainContributors.TryAdd(viewer.Id, viewer);

        hypeTrainProgress = (double)args.GetRewardAmount() / (double)args.GetCountLimit();
        var message = string.Empty;

        if (args.GetRewardLevel() > hypeTrainLevel)
        {
            Interlocked.Exchange(ref hypeTrainLevel, args.GetRewardLevel());
            RaisePairReceived(Module.q<string>(1676909134), string.Format(Module.s<string>(600081147), hypeTrainProgress, hypeTrainLevel));

            var levelPercent = new LevelPercent<int, string>(hypeTrainLevel, hypeTrainProgress.ToString(Module.s<string>(-151091371)));
            message = TemplateFormatter.Format(settings.Events.GetMessage(EventString.HypeTrainLevelUp), new object[] { levelPercent });
        }
        else
        {
            RaisePairReceived(Module.s<string>(-1745714238), string.Format(Module.r<string>(-1738662881), hypeTrainProgress, hypeTrainLevel, hypeTrainContributors.Count));
        }

        if (string.IsNullOrEmpty(message))
            return;

        var voice = retryPolicy.GetVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        var preset = voice.GetPreset();
        if (preset == null)
            return;

        var deviceGuid = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, settings.AudioDevice.DeviceGuid);
        var request = new SpeechRequest { Message = Module.q<string>(1230128797), EventData = args, Target = preset, Label = message };

        try
        {
            diagnosticLog.Speak(message, preset, deviceGuid, request);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + Module.q<string>(-1279259979));
            RaisePairReceived(Module.p<string>(1668742177), preset.Name + Module.q<string>(-1279259979));
        }
    }

    /// <summary>
    /// Adds a newly created channel point reward to the settings if it is not known yet.
    /// </summary>
    /// <param name="reward">The reward that was created.</param>
    private async void OnRewardAddedHandler(HubUnsubscribeEventArgs reward)
    {
        var existing = settings.Rewards.Rewards.FirstOrDefault(x => x.Id == reward.GetId());
        if (existing != null)
            return;

        var character = new Character
        {
            Id = reward.GetId(),
            Name = reward.GetName(),
            Cost = reward.GetCost(),
            UserInput = reward.IsUserInput(),
            Ignored = false,
            SayInput = false,
            Voice = Guid.Empty
        };

        settings.Rewards.Rewards.Add(character);
        settings.Save();
        RewardAdded?.Invoke(this, character);
    }
}

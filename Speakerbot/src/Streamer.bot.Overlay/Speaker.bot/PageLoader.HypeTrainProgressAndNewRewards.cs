/*
 * Announces Twitch hype train level-ups and endings through text-to-speech, and records newly
 * created channel point rewards in the settings. The progression handler builds up shared state:
 * the highest level seen, the latest progress fraction, and the set of contributing viewers. The
 * end handler reads that state into its announcement and then clears it, so the next train starts
 * fresh. Both hype train handlers follow the same path: fill an event template, pick a speaker and
 * one of its voices, resolve an audio device, and pass the text to the speech service.
 */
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
    private async void OnHypeTrainEndedHandler(object sender, HandlerArgs args)
    {
        // Returning early here also skips the reset at the bottom of this handler.
        if (!settings.Enabled)
            return;

        if (!settings.events.Speak || !settings.events.HypeTrain)
            return;

        RaiseMessageLogged(Module.s<string>(-1745714238), string.Format(Module.r<string>(740870015), hypeTrainLevel, hypeTrainProgress, _hypeTrainViewers.Count));

        // The level, the number of distinct contributors and the formatted progress fraction are
        // what the hype-train-ended template can show.
        var stats = new LevelStats<int, int, string>(hypeTrainLevel, _hypeTrainViewers.Count, hypeTrainProgress.ToString(Module.t<string>(1887309925)));
        var message = TemplateFormatter.Format(settings.events.GetEventString(EventString.HypeTrainEnded), new object[] { stats });

        // An empty template result means nothing is spoken, but the hype train state is still
        // reset below.
        if (!string.IsNullOrEmpty(message))
        {
            // If no speaker or voice is found, the handler returns before the state reset at the
            // bottom.
            var voice = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
            if (voice == null)
                return;

            var preset = voice.GetRandomVoice();
            if (preset == null)
                return;

            // The speaker's own audio device and the global text-to-speech device are combined
            // into a single target device.
            var deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.textToSpeech.DeviceGuid);
            var report = new EventReport { Message = Module.t<string>(843602919), EventData = args, Target = preset, Label = message };

            try
            {
                // A SuffixedException from speaking is written to the debug log and the message
                // log. Execution then reaches the reset instead of leaving the handler.
                speechService.SpeakText(message, preset, deviceGuid, report);
            }
            catch (SuffixedException)
            {
                Log.Debug(preset.Name + Module.t<string>(-898644001));
                RaiseMessageLogged(Module.t<string>(-1470644273), preset.Name + Module.s<string>(471649103));
            }
        }

        // Level 0, zero progress and an empty viewer set mean the next train's first progression
        // counts as a level-up.
        hypeTrainLevel = 0;
        hypeTrainProgress = 0d;
        _hypeTrainViewers.Clear();
    }

    /// <summary>
    /// Handles the OnHypeTrainProgression event by processing the Hype Train progression and speaking relevant information.
    /// </summary>
    /// <param name="args">The arguments containing the information about the progression.</param>
    private async void OnHypeTrainProgressionHandler(object sender, AudioEventArgs args)
    {
        if (!settings.Enabled)
            return;

        if (!settings.events.Speak || !settings.events.HypeTrain)
            return;

        var viewer = await AddOrUpdateViewerAsync(args.LastContribution.UserId, args.LastContribution.UserLogin, args.LastContribution.UserName, default(ViewerRole), null);
        // TryAdd is keyed by viewer id, so a viewer who contributes several times is counted once.
        _hypeTrainViewers.TryAdd(viewer.Id, viewer);

        // Progress is stored as a fraction of the current level's goal. For example, a total of
        // 300 against a goal of 500 gives 0.6.
        hypeTrainProgress = (double)args.Total / (double)args.Goal;
        var message = string.Empty;

        // Only a level above the stored one is announced. For example, with 2 stored and an
        // incoming level of 3, the level becomes 3 and a message is built. Progress within the
        // same level is only logged, and the empty message makes the handler return below.
        if (args.Level > hypeTrainLevel)
        {
            Interlocked.Exchange(ref hypeTrainLevel, args.Level);
            RaiseMessageLogged(Module.q<string>(1676909134), string.Format(Module.s<string>(600081147), hypeTrainProgress, hypeTrainLevel));

            var levelPercent = new LevelPercent<int, string>(hypeTrainLevel, hypeTrainProgress.ToString(Module.s<string>(-151091371)));
            message = TemplateFormatter.Format(settings.events.GetEventString(EventString.HypeTrainLevelUp), new object[] { levelPercent });
        }
        else
        {
            RaiseMessageLogged(Module.s<string>(-1745714238), string.Format(Module.r<string>(-1738662881), hypeTrainProgress, hypeTrainLevel, _hypeTrainViewers.Count));
        }

        if (string.IsNullOrEmpty(message))
            return;

        var voice = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        var preset = voice.GetRandomVoice();
        if (preset == null)
            return;

        var deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.textToSpeech.DeviceGuid);
        var report = new EventReport { Message = Module.q<string>(1230128797), EventData = args, Target = preset, Label = message };

        try
        {
            speechService.SpeakText(message, preset, deviceGuid, report);
        }
        catch (SuffixedException)
        {
            Log.Debug(preset.Name + Module.q<string>(-1279259979));
            RaiseMessageLogged(Module.p<string>(1668742177), preset.Name + Module.q<string>(-1279259979));
        }
    }

    /// <summary>
    /// Adds a newly created channel point reward to the settings if it is not known yet.
    /// </summary>
    /// <param name="reward">The reward that was created.</param>
    private async void OnRewardAddedHandler(object sender, HubUnsubscribeEventArgs reward)
    {
        // Rewards whose id is already in the settings are skipped, so repeated events add no
        // duplicates.
        var existing = settings.channelPoints.Rewards.FirstOrDefault(x => x.Id == reward.Id);
        if (existing != null)
            return;

        var character = new Character
        {
            Id = reward.Id,
            Name = reward.Title,
            Cost = reward.Cost,
            UserInput = reward.IsUserInputRequired,
            Ignored = false,
            SayInput = false,
            Voice = Guid.Empty
        };

        // The settings are saved before RewardAdded fires, so listeners see the reward already
        // persisted.
        settings.channelPoints.Rewards.Add(character);
        settings.Save();
        RewardAdded?.Invoke(this, character);
    }
}

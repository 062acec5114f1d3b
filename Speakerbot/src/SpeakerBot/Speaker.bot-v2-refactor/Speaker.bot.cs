/*
 * Speaks a channel-point redemption aloud. It resolves the viewer and logs the event, then stops
 * unless all three speech switches are on. Next it records the redemption and registers a reward
 * not yet in settings. Then it takes one of three paths: a generic template, the viewer's typed
 * input, or one of the reward's own messages. Each path picks a voice profile through fallbacks,
 * chooses a playback voice and output device, and queues the text on messageStore; a
 * SpeechException from queuing is logged and not rethrown.
 */
using Serilog;
using Speaker.bot.Enums;
using System;
using System.Linq;
using Twitch.Common.Enums;

public partial class PageLoader
{
    /// <summary>
    /// Being async void, callers cannot await this or catch exceptions raised after its first
    /// await.
    /// </summary>
    private async void HandleRedemption(GoalContext redemption)
    {
        string userId = redemption.GetUserId();
        // The viewer is fetched or created and the event logged before any switch is checked, so
        // this happens even when speech is turned off.
        ChatUser viewer = await GetOrCreateViewerAsync(userId, redemption.GetUserLogin(), redemption.UserName, ViewerRole.None, null).ConfigureAwait(false);
        string spokenName = GetSpeakableName(viewer);

        LogEvent(Module.p<string>(-787446276), string.Format(Module.s<string>(1649752038), viewer.Display, redemption.Reward.Title, (object)redemption.Reward.Cost));

        // Each of these three settings must be true for anything past the log entry to run.
        if (!settings.Enabled)
            return;
        if (!settings.Twitch.Speak)
            return;
        if (!settings.Twitch.ChannelPoints)
            return;

        Character reward = settings.ChannelPoints.Rewards.FirstOrDefault(c => c.Id == redemption.Reward.Id);
        // Recording comes before the ignore check, so ignored rewards are still recorded.
        redemptionLog.Record(viewer, redemption.Id, redemption.Reward.Id, redemption.Reward.Title, redemption.Reward.Cost);

        // An unknown reward id is fetched and stored with defaults: not ignored, input not spoken,
        // empty voice id. Saving right away means the next redemption with the same id finds it in
        // the list.
        if (reward == null)
        {
            PageInfo info = await RunAsync(() => GetRewardInfoAsync(redemption.Reward.Id)).ConfigureAwait(false);

            reward = new Character
            {
                Id = info.Id,
                Name = info.Title,
                Cost = info.Cost,
                UserInput = info.IsUserInputRequired,
                Ignored = false,
                SayInput = false,
                Voice = Guid.Empty
            };

            settings.ChannelPoints.Rewards.Add(reward);
            settings.Save();

            RewardAdded?.Invoke(this, reward);
        }

        if (reward.Ignored)
            return;

        // The paths are checked in order: generic, then input, then messages. A reward with no
        // messages, SayInput false and SpeakGeneric false matches none of them, so nothing is
        // spoken.
        if (!reward.HasMessages && settings.ChannelPoints.SpeakGeneric)
        {
            // This path formats the raw UserName, while the messages path formats the speakable
            // name.
            var values = new QuadTuple<int, string, string, string>(redemption.Reward.Cost, redemption.UserName, redemption.Reward.Title, redemption.UserInput);
            string text = TemplateFormatter.Format(settings.Twitch.GetMessage(EventString.ChannelPoints), new object[] { values });

            // This path never looks at reward.Voice. Only the Twitch voice and then the default
            // voice are tried.
            SpeechProfile profile = voiceResolver.Resolve(settings.Twitch.Voice, new Guid?[] { settings.DefaultVoice });
            if (profile == null)
                return;

            PlaybackSettings playback = profile.GetRandomVoice();
            if (playback == null)
                return;

            // The profile's own audio device wins, and the global device is used only when the
            // profile has none.
            Guid? device = GuidHelper.CoalesceGuid(profile.AudioDevice, settings.Audio.DeviceGuid);

            var context = new EventContext
            {
                Name = Module.r<string>(1382786497),
                Source = redemption,
                Playback = playback,
                Text = text
            };

            // Only SpeechException is caught here, and it is written to both logs. Any other
            // exception leaves the method.
            try
            {
                messageStore.Enqueue(text, playback, device, context);
            }
            catch (SpeechException)
            {
                Log.Debug(string.Concat(new string[] { playback.Name, Module.q<string>(-2118709636), reward.Name, Module.p<string>(-324130196), viewer.Display }));
                LogEvent(Module.p<string>(-2000415561), string.Concat(new string[] { playback.Name, Module.p<string>(-748531597), reward.Name, Module.p<string>(-324130196), viewer.Display }));
            }
            return;
        }

        if (reward.SayInput)
        {
            // With SayInput set, empty input ends handling here, and the messages path is not
            // tried in its place.
            if (string.IsNullOrEmpty(redemption.UserInput))
                return;

            string input = redemption.UserInput;

            // The reward's own voice comes first, then the Twitch voice, then the default voice.
            SpeechProfile inputProfile = voiceResolver.Resolve(reward.Voice, new Guid?[]
            {
                settings.Twitch.Voice,
                settings.DefaultVoice
            });
            if (inputProfile == null)
                return;

            PlaybackSettings inputPlayback = inputProfile.GetRandomVoice();
            if (inputPlayback == null)
                return;

            Guid? inputDevice = GuidHelper.CoalesceGuid(inputProfile.AudioDevice, settings.Audio.DeviceGuid);

            var inputContext = new EventContext
            {
                Name = string.Concat(Module.s<string>(-904841284), reward.Name),
                Source = redemption,
                Playback = inputPlayback,
                Text = input
            };

            try
            {
                messageStore.Enqueue(input, inputPlayback, inputDevice, inputContext);
            }
            catch (SpeechException)
            {
                Log.Debug(string.Concat(new string[] { inputPlayback.Name, Module.s<string>(562593196), reward.Name, Module.t<string>(-1982333030), viewer.Display }));
                LogEvent(Module.r<string>(493464035), string.Concat(new string[] { inputPlayback.Name, Module.r<string>(-118649977), reward.Name, Module.r<string>(1924162608), viewer.Display }));
            }
            return;
        }

        if (reward.HasMessages)
        {
            var replacements = new QuadTuple<int, string, string, string>(redemption.Reward.Cost, spokenName, redemption.Reward.Title, redemption.UserInput);
            // One of the reward's message templates is picked by weight, then filled with cost,
            // name, title and input.
            string reply = TemplateFormatter.Format(reward.PickWeightedText(), new object[] { replacements });

            SpeechProfile voiceToUse = voiceResolver.Resolve(reward.Voice, new Guid?[]
            {
                settings.Twitch.Voice,
                settings.DefaultVoice
            });
            if (voiceToUse == null)
                return;

            PlaybackSettings replyPlayback = voiceToUse.GetRandomVoice();
            if (replyPlayback == null)
                return;

            Guid? outdev = GuidHelper.CoalesceGuid(voiceToUse.AudioDevice, settings.Audio.DeviceGuid);

            var replyContext = new EventContext
            {
                Name = string.Concat(Module.t<string>(451912729), reward.Name),
                Source = redemption,
                Playback = replyPlayback,
                Text = reply
            };

            try
            {
                messageStore.Enqueue(reply, replyPlayback, outdev, replyContext);
            }
            catch (SpeechException)
            {
                Log.Debug(string.Concat(new string[] { replyPlayback.Name, Module.s<string>(562593196), reward.Name, Module.s<string>(345621341), viewer.Display }));
                LogEvent(Module.r<string>(493464035), string.Concat(new string[] { replyPlayback.Name, Module.s<string>(562593196), reward.Name, Module.p<string>(-324130196), viewer.Display }));
            }
        }
    }
}

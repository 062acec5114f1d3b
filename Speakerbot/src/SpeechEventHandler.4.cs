/*
 * Turns hype-train progress events into spoken level-up announcements and registers channel-point
 * rewards in the saved settings. The audio handler passes three settings gates, records the
 * viewer, updates the shared hype-train level and progress fields, and speaks only when the level
 * rises. The reward handler looks up or creates a reward entry, then saves settings and raises
 * RewardAdded.
 */
using System;
using System.Linq;
using System.Threading;
using Serilog;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	private async void HandleAudioAsync(AudioEventArgs e)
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
		ViewerInfo user = e.GetUser();
		Viewer viewer = await QueueMessageAsync(user.GetId(), user.GetLogin(), user.GetDisplayName(), default(ViewerRole), null, true);
		subscriptions.TryAdd(viewer.Id, viewer);
		// Progress is a fraction of the goal, e.g. 300 of 600 gives 0.5; a zero goal gives
		// Infinity or NaN rather than an exception.
		hypeTrainProgress = (double)e.GetProgress() / (double)e.GetGoal();
		string message = string.Empty;
		if (e.GetLevel() > hypeTrainLevel)
		{
			// Storing the new level makes later events at that same level take the else branch, so
			// each level is announced once.
			Interlocked.Exchange(ref hypeTrainLevel, e.GetLevel());
			WriteLog(Module.s<string>(-223166835), string.Format(Module.r<string>(1978621710), hypeTrainProgress, hypeTrainLevel));
			LevelProgress<int, string> levelProgress = new LevelProgress<int, string>(hypeTrainLevel, hypeTrainProgress.ToString(Module.t<string>(-1173053430)));
			message = TemplateFormatter.Format(settings.Events.GetMessage(Speaker.bot.Enums.EventString.HypeTrainLevelUp), new object[] { levelProgress });
		}
		else
		{
			WriteLog(Module.p<string>(-299814089), string.Format(Module.r<string>(-453043888), hypeTrainProgress, hypeTrainLevel, subscriptions.Count));
			new LevelContribution<int, int, string>(hypeTrainLevel, subscriptions.Count, hypeTrainProgress.ToString(Module.p<string>(571342660)));
		}
		// Only the level-up branch sets a message, so other events stop here after logging.
		if (string.IsNullOrEmpty(message))
		{
			return;
		}
		VoiceProfile2 voices = connectionState.FindVoices(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
		if (voices == null)
		{
			return;
		}
		VoiceProfile3 chosenVoice = voices.PickRandomVoice();
		if (chosenVoice == null)
		{
			return;
		}
		Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, settings.OutputDevice.DeviceGuid);
		SpeechRequest2 request = new SpeechRequest2
		{
			Name = Module.q<string>(1043332541),
			Args = e,
			voice = chosenVoice,
			text = message
		};
		try
		{
			speechQueue.Speak(message, chosenVoice, device, request, false);
		}
		catch (SpeechException)
		{
			Log.Debug(chosenVoice.Name + Module.r<string>(754320266));
			WriteLog(Module.s<string>(1697122126), chosenVoice.Name + Module.p<string>(607010646));
		}
	}

	private async void HandleVoiceChangeAsync(ErrorDetailArgs e)
	{
		RewardMatcher matcher = new RewardMatcher();
		matcher.Args = e;
		Choice reward = settings.ChannelPoints.Rewards.FirstOrDefault(matcher.MatchesParentId);
		// An unmatched reward is added with Ignored and SayInput off and an empty voice.
		if (reward == null)
		{
			reward = new Choice
			{
				Id = matcher.Args.GetId(),
				Name = matcher.Args.GetName(),
				Cost = matcher.Args.GetCost(),
				UserInput = matcher.Args.GetUserInput(),
				Ignored = false,
				SayInput = false,
				Voice = Guid.Empty
			};
			settings.ChannelPoints.Rewards.Add(reward);
		}
		// Settings are saved and RewardAdded fires whether the reward was found or newly created.
		settings.Save();
		RewardAdded?.Invoke(this, reward);
	}
}

/*
 * Turns hype train events and new channel point rewards into settings changes and spoken
 * announcements. Level-up events build up shared hype train state in hypeTrainLevel,
 * hypeTrainProgress and hypeTrainContributors, and the end handler reads that state for its
 * summary and then resets it. Both hype train handlers pass the same three settings gates and
 * format a template. They resolve a speech profile that falls back to the default voice, then hand
 * the text to messageStore.Speak, logging a SpeechException rather than rethrowing it.
 */
using System;
using System.Linq;
using System.Threading;
using Twitch.Common.Enums;
using Log = Serilog.Log;

public partial class PageLoader
{
	private async void HandleHypeTrainEnded(HypeTrainEndEvent source)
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
		LogEvent(Module.r<string>(-1720848096), string.Format(Module.p<string>(-2071528882), hypeTrainLevel, hypeTrainProgress, hypeTrainContributors.Count));
		// The end summary uses the level, contributor count and progress gathered by earlier
		// level-up events, not data carried by the end event itself.
		LevelContributorsPercent<int, int, string> data = new LevelContributorsPercent<int, int, string>(hypeTrainLevel, hypeTrainContributors.Count, hypeTrainProgress.ToString(Module.t<string>(-1336924124)));
		string text = TemplateFormatter.Format(settings.Events.GetMessage(Speaker.bot.Enums.EventString.HypeTrainEnded), data);
		if (!string.IsNullOrEmpty(text))
		{
			SpeechProfile profile = voiceResolver.ResolveProfile(settings.Events.Voice, settings.DefaultVoice);
			if (profile == null)
			{
				return;
			}
			PlaybackSettings voice = profile.GetRandomVoice();
			if (voice == null)
			{
				return;
			}
			Guid? device = GuidUtil.CoalesceGuid(profile.AudioDevice, settings.Output.DeviceGuid);
			EventContext context = new EventContext
			{
				EventName = Module.q<string>(1373771881),
				Data = source,
				Voice = voice,
				Text = text
			};
			try
			{
				messageStore.Speak(text, voice, device, context);
			}
			catch (SpeechException)
			{
				Log.Debug(voice.Name + Module.q<string>(-2091476581));
				LogEvent(Module.t<string>(-27478571), voice.Name + Module.q<string>(-2091476581));
			}
		}
		// Reached after speaking or when the template yields no text, so the next hype train
		// starts from level zero with no contributors.
		hypeTrainLevel = 0;
		hypeTrainProgress = 0.0;
		hypeTrainContributors.Clear();
	}

	private async void HandleHypeTrainLevelUp(RaidContext context)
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
		ViewerDetails details = context.GetUserInfo();
		ChatUser user = await GetViewerAsync(details.GetDisplayName(), details.GetLogin(), details.GetProfileImage(), ViewerRole.Unknown, null);
		// TryAdd keeps the first entry per user Id, so a repeat contributor is counted once.
		hypeTrainContributors.TryAdd(user.Id, user);
		// Progress is a fraction of the current level: 300 points against a rank value of 1000
		// gives 0.3.
		hypeTrainProgress = (double)context.GetPointsValue() / (double)context.GetRankValue();
		string text = string.Empty;
		// An event whose level is no higher than the stored one is only logged; text stays empty
		// and the method returns before speaking.
		if (context.GetLevel() <= hypeTrainLevel)
		{
			LogEvent(Module.p<string>(-787446276), string.Format(Module.q<string>(-1458465839), hypeTrainProgress, hypeTrainLevel, hypeTrainContributors.Count));
		}
		else
		{
			Interlocked.Exchange(ref hypeTrainLevel, context.GetLevel());
			LogEvent(Module.t<string>(1772733770), string.Format(Module.q<string>(1910807095), hypeTrainProgress, hypeTrainLevel));
			LevelPercent<int, string> data = new LevelPercent<int, string>(hypeTrainLevel, hypeTrainProgress.ToString(Module.r<string>(374670678)));
			text = TemplateFormatter.Format(settings.Events.GetMessage(Speaker.bot.Enums.EventString.HypeTrainLevelUp), data);
		}
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		SpeechProfile profile = voiceResolver.ResolveProfile(settings.Events.Voice, settings.DefaultVoice);
		if (profile == null)
		{
			return;
		}
		PlaybackSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		Guid? device = GuidUtil.CoalesceGuid(profile.AudioDevice, settings.Output.DeviceGuid);
		EventContext eventContext = new EventContext
		{
			EventName = Module.p<string>(1574872454),
			Data = context,
			Voice = voice,
			Text = text
		};
		try
		{
			messageStore.Speak(text, voice, device, eventContext);
		}
		catch (SpeechException)
		{
			Log.Debug(voice.Name + Module.p<string>(1074716916));
			LogEvent(Module.p<string>(-2000415561), voice.Name + Module.s<string>(-1175481211));
		}
	}

	private async void AddReward(ChatEventArgs reward)
	{
		// Rewards are matched by Id, so a reward already in settings is neither added again nor
		// saved again.
		Character existing = settings.ChannelPoints.Rewards.FirstOrDefault(r => r.Id == reward.GetRewardId());
		if (existing != null)
		{
			return;
		}
		Character item = new Character
		{
			Id = reward.GetRewardId(),
			Name = reward.GetRewardTitle(),
			Cost = reward.GetRewardCost(),
			UserInput = reward.GetRewardRequiresInput(),
			Ignored = false,
			SayInput = false,
			Voice = Guid.Empty
		};
		// A new reward starts unignored, without speaking user input, and with an empty voice
		// Guid; settings are saved before RewardAdded listeners are told.
		settings.ChannelPoints.Rewards.Add(item);
		settings.Save();
		RewardAdded?.Invoke(this, item);
	}
}

/*
 * Handles reward and raid events for the speech handler. Removal and change events find the stored
 * reward with a predicate on a new state object, edit the settings store, call settings.Refresh
 * and raise the matching handler. A raid first queues a message for the raiding user, then checks
 * the enable flags and raider threshold, fills the raid template, picks a random voice and passes
 * it to the speech engine.
 */
using System;
using System.Linq;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	private async void OnRewardRemoved(DisconnectedArgs removed)
	{
		RewardRemovalState state = new RewardRemovalState();
		state.Source = removed;
		Choice reward = settings.Store.Rewards.FirstOrDefault(state.MatchesSourceId);
		// Unknown rewards are ignored, so no refresh or event follows.
		if (reward == null)
		{
			return;
		}

		settings.Store.Rewards.Remove(reward);
		settings.Refresh();
		rewardRemovedHandler?.Invoke(this, reward);
	}

	private async void OnRewardChanged(ConnectedArgs changed)
	{
		RewardUpdateState state = new RewardUpdateState();
		state.Target = changed;
		Choice reward = settings.Store.Rewards.FirstOrDefault(state.MatchesTargetId);
		if (reward == null)
		{
			return;
		}

		reward.Cost = changed.Cost;
		reward.Name = changed.Title;
		reward.UserInput = changed.IsUserInputRequired;
		settings.Refresh();
		statusChangedHandler?.Invoke(this, reward);
	}

	private async void OnRaid(RaidInfo raid)
	{
		// Runs before the enabled checks, so it happens even when raid speech is off.
		var viewer = await QueueMessageAsync(raid.UserId, raid.UserLogin, raid.UserName, default(ViewerRole), null, true).ConfigureAwait(false);

		if (!settings.Enabled || !settings.Capabilities.Speak || !settings.Capabilities.Raids)
		{
			return;
		}

		int minimumRaiders = settings.Capabilities.RaidMinRaiders;
		// A minimum of zero or less turns this check off; with a minimum of 5, a raid of 3 stops
		// here while a raid of 5 goes on.
		if (minimumRaiders > 0 && minimumRaiders > raid.ViewerCount)
		{
			return;
		}

		Audience<string, int> audience = new Audience<string, int>(GetDisplayName(viewer), raid.ViewerCount);
		string text = TemplateFormatter.Format(settings.Capabilities.GetMessage(EventString.Raid), new object[] { audience });
		AddLog("<raid log category>", string.Format("<raid log message> {0} {1}", viewer.Display, raid.ViewerCount));

		AddLog("<speech log category>", "<speech log prefix>" + text + "<speech log suffix>");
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

		Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, settings.DeviceGuid.DeviceGuid);
		SpeechRequest2 request = new SpeechRequest2
		{
			Name = "<raid request name>",
			EventData = raid,
			voice = voice,
			text = text
		};

		try
		{
			speechEngine.Speak(text, voice, device, request, false);
		}
		catch (SpeechException)
		{
			Log.Debug(voice.Name + "<speech failure debug text>" + viewer.Display);
			AddLog("<speech failure category>", voice.Name + "<speech failure text>" + viewer.Display);
		}
	}
}

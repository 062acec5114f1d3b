using System;
using System.Collections.Generic;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private async void UpdateCheckTimer()
	{
		StatusChanged?.Invoke(this, new SpeakerStatus
		{
			IsActive = !isStopped,
			Priority = (int)TimeSpan.FromMilliseconds(checkTimer.Interval).TotalSeconds
		});
		Log.Information(Module.r<string>(614620524));
		if (isConnected)
		{
			return;
		}
		if (isStopped)
		{
			return;
		}
		if (checkTimer.Enabled)
		{
			checkTimer.Elapsed -= OnCheckTimerElapsedAsync;
			checkTimer.Stop();
		}
		checkTimer.Elapsed += OnCheckTimerElapsedAsync;
		checkTimer.Start();
	}

	private async void SendSessionParts()
	{
		List<MessagePart> list = new List<MessagePart>();
		string value = currentMessage.ReadSessionName().ToString();
		list.Add(new PairedTextPart(value, value));
		list.Add(new ImagePart(value));
		list.Add(new LinkPart(value));
		list.Add(new MentionPart(value));
		list.Add(new EmotePart(value));
		list.Add(new PlainTextPart(value));
		list.Add(new StylePart(value));
		list.Add(new HighlightPart(value));
		list.Add(new CodePart(value));
		if (await hubConnection.SendBatchAsync(list))
		{
			await hubConnection.ConnectAsync();
		}
	}

	private async void AnnounceGoalContribution(ChannelEventArgs e)
	{
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.Events.Speak)
		{
			return;
		}
		if (!settings.Events.CommunityGoal)
		{
			return;
		}
		Viewer viewer = await SendMessageAsync(e.GetVoiceName(), e.GetVoiceGender(), e.GetVoiceLocale(), default(ViewerRole), null).ConfigureAwait(false);
		RaisePairReceived(Module.q<string>(1676909134), string.Format(Module.s<string>(1707420178), e.GetVoiceId(), e.GetVoiceLocale(), e.GetVoiceSpeed()));
		PledgeRecord<string, string, string, int, int, string> record = new PledgeRecord<string, string, string, int, int, string>(
			GetDisplayName(viewer),
			string.Format(Module.t<string>(-1841356234), e.GetVoiceSpeed()),
			e.GetVoiceId(),
			e.GetVoiceVolume(),
			e.GetVoicePitch(),
			string.Format(Module.r<string>(300207537), (decimal)e.GetVoiceNumerator() / (decimal)e.GetVoiceDenominator()));
		string text = TemplateFormatter.Format(settings.Events.GetEventString(EventString.GoalContribution), new object[] { record });
		DeviceModel speaker2 = retryPolicy.ResolveVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
		if (speaker2 == null)
		{
			return;
		}
		VoicePreset speaker = speaker2.GetPreset();
		if (speaker == null)
		{
			return;
		}
		Guid? speaking = TokenGenerator.PickNonEmptyGuid(speaker2.AudioDevice, settings.Audio.DeviceGuid);
		SpeakerMessageEventArgs speakerMessageEventArgs = new SpeakerMessageEventArgs
		{
			Message = Module.r<string>(-1672339973) + e.GetVoiceId(),
			EventData = e,
			Target = speaker,
			Label = text
		};
		try
		{
			diagnosticLog.Speak(text, speaker, speaking, speakerMessageEventArgs);
		}
		catch (SpeechException)
		{
			Log.Debug(speaker.Name + Module.q<string>(-47717089) + viewer.Display);
			RaisePairReceived(Module.p<string>(1668742177), speaker.Name + Module.r<string>(187309699) + viewer.Display);
		}
	}
}

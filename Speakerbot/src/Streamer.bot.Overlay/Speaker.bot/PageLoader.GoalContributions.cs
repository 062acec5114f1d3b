/*
 * Handles three PageLoader concerns: reacting to a closed chat socket, sending a batch of message
 * parts built from the account id before connecting the event subscription, and speaking community
 * goal contributions aloud. The close handler reports status and may re-arm the reconnect timer.
 * The goal handler registers the viewer, logs the event, fills a template and passes the text to
 * the speech service with a chosen voice.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private async void OnChatClosed(object sender, System.Net.WebSockets.WebSocketCloseStatus status)
	{
		// Status is raised before the stop checks, so listeners hear of every close; WillReconnect
		// depends only on isStopped, not on isChatStopped.
		StatusChanged?.Invoke(this, new SpeakerStatus
		{
			WillReconnect = !isStopped,
			ReconnectSeconds = (int)TimeSpan.FromMilliseconds(chatReconnectTimer.Interval).TotalSeconds
		});
		Log.Information(Module.r<string>(614620524));
		if (isChatStopped)
		{
			return;
		}
		if (isStopped)
		{
			return;
		}
		// Detaching before reattaching keeps exactly one Elapsed subscription, so repeated closes
		// do not stack reconnect handlers.
		if (chatReconnectTimer.Enabled)
		{
			chatReconnectTimer.Elapsed -= OnChatReconnectTimerElapsedAsync;
			chatReconnectTimer.Stop();
		}
		chatReconnectTimer.Elapsed += OnChatReconnectTimerElapsedAsync;
		chatReconnectTimer.Start();
	}

	private async System.Threading.Tasks.Task<bool> SendSessionParts()
	{
		List<MessagePart> list = new List<MessagePart>();
		string value = _account.Id;
		list.Add(new PairedTextPart(value, value));
		list.Add(new ImagePart(value));
		list.Add(new LinkPart(value));
		list.Add(new MentionPart(value));
		list.Add(new EmotePart(value));
		list.Add(new PlainTextPart(value));
		list.Add(new StylePart(value));
		list.Add(new HighlightPart(value));
		list.Add(new CodePart(value));
		// Connecting is only attempted after the batch is sent successfully; otherwise the result
		// is false.
		if (await eventSub.SendBatchAsync(list))
		{
			return await eventSub.ConnectAsync();
		}
		return false;
	}

	private async void AnnounceGoalContribution(object sender, ContributorGoalEventArgs e)
	{
		// Three settings must all be on before anything is spoken.
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.events.Speak)
		{
			return;
		}
		if (!settings.events.CommunityGoal)
		{
			return;
		}
		Viewer viewer = await AddOrUpdateViewerAsync(e.UserId, e.UserName, e.DisplayName, default(ViewerRole), null).ConfigureAwait(false);
		RaiseMessageLogged(Module.q<string>(1676909134), string.Format(Module.s<string>(1707420178), e.Title, e.DisplayName, e.Contributed));
		// The last field is a ratio, for example 25 contributed of 100 gives 0.25 before
		// formatting.
		PledgeRecord<string, string, string, int, int, string> record = new PledgeRecord<string, string, string, int, int, string>(
			GetDisplayName(viewer),
			string.Format(Module.t<string>(-1841356234), e.Contributed),
			e.Title,
			e.Contributed,
			e.Amount,
			string.Format(Module.r<string>(300207537), (decimal)e.Contributed / (decimal)e.Amount));
		string text = TemplateFormatter.Format(settings.events.GetEventString(EventString.GoalContribution), new object[] { record });
		DeviceModel device = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
		// Without a matching speaker or voice the contribution stays silent.
		if (device == null)
		{
			return;
		}
		VoicePreset preset = device.GetRandomVoice();
		if (preset == null)
		{
			return;
		}
		Guid? deviceId = RandomTokenGenerator.CoalesceGuid(device.AudioDevice, settings.textToSpeech.DeviceGuid);
		EventReport report = new EventReport
		{
			Message = Module.r<string>(-1672339973) + e.Title,
			EventData = e,
			Target = preset,
			Label = text
		};
		// Only SuffixedException is caught, logged with the preset name and viewer.
		try
		{
			speechService.SpeakText(text, preset, deviceId, report);
		}
		catch (SuffixedException)
		{
			Log.Debug(preset.Name + Module.q<string>(-47717089) + viewer.Display);
			RaiseMessageLogged(Module.p<string>(1668742177), preset.Name + Module.r<string>(187309699) + viewer.Display);
		}
	}
}

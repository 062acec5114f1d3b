/*
 * Part of PageLoader. It toggles a heartbeat timer and reports its status, and sends a chat
 * message built from the page text. It also turns a community goal contribution into speech: it
 * looks up the chat user, logs the event, fills a template with a Promotion value, resolves a
 * voice and an output device, then hands everything to the message store.
 */
using System;
using System.Collections.Generic;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private async void ToggleHeartbeat()
	{
		// Listeners are notified before the disposed/paused check, so they receive a status even
		// when the toggle is skipped. The interval is converted from milliseconds to whole
		// seconds, so 30000 ms gives 30.
		TimerStatusChanged?.Invoke(this, new TimerStatusEventArgs
		{
			IsRunning = !isPaused,
			IntervalSeconds = (int)TimeSpan.FromMilliseconds(heartbeatTimer.Interval).TotalSeconds
		});
		Serilog.Log.Information(Module.s<string>(396989846));
		if (isDisposed || isPaused)
		{
			return;
		}
		// Detaching with stop and attaching with start keeps the handler subscription in step with
		// whether the timer runs.
		if (heartbeatTimer.Enabled)
		{
			heartbeatTimer.Elapsed -= OnHeartbeatElapsedAsync;
			heartbeatTimer.Stop();
		}
		else
		{
			heartbeatTimer.Elapsed += OnHeartbeatElapsedAsync;
			heartbeatTimer.Start();
		}
	}

	private async void SendHeartbeatMessage()
	{
		string text = Page.GetText().ToString();
		List<MessagePart> parts = new List<MessagePart>();
		parts.Add(new PairPart(text, text));
		parts.Add(new TextPart(text));
		parts.Add(new EmotePart(text));
		parts.Add(new ClipPart(text));
		parts.Add(new UrlPart(text));
		parts.Add(new CheerPart(text));
		parts.Add(new ImagePart(text));
		parts.Add(new MentionPart(text));
		await chatClient.SendAsync(parts);
		await chatClient.StartAsync();
	}

	private async void HandleGoalContribution(BitsContext contribution)
	{
		// Nothing is spoken unless all three switches are on: the master switch, event speech and
		// community goal events.
		if (!settings.Enabled || !settings.Events.Speak || !settings.Events.CommunityGoal)
		{
			return;
		}
		ChatUser user = await GetChatUserAsync(contribution.GetViewerName(), contribution.GetViewerChannel(), contribution.GetViewerId(), ViewerRole.Viewer, null).ConfigureAwait(false);
		AddEventLog(Module.p<string>(-787446276), string.Format(Module.r<string>(1346744905), contribution.GetViewerDisplayName(), contribution.GetViewerId(), contribution.GetViewerRank()));
		// The last argument is average bits per message as a decimal. For example, 500 bits over 4
		// messages gives 125. A message count of zero throws DivideByZeroException.
		Promotion<string, string, string, int, int, string> promotion = new Promotion<string, string, string, int, int, string>(GetSpeakName(user), string.Format(Module.r<string>(2034999782), contribution.GetViewerRank()), contribution.GetViewerDisplayName(), contribution.GetFollowCount(), contribution.GetSubscriberCount(), string.Format(Module.s<string>(-1955916033), (decimal)contribution.GetBitsTotal() / (decimal)contribution.GetMessageCount()));
		string text = TemplateFormatter.Format(settings.Events.GetString(EventString.GoalContribution), new object[1] { promotion });
		// The event voice is tried first, with the default voice passed as the fallback.
		SpeechProfile profile = voiceResolver.Resolve(settings.Events.Voice, new Nullable<Guid>[1] { settings.DefaultVoice });
		if (profile == null)
		{
			return;
		}
		PlaybackSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		// Chooses between the profile's own device and the configured output device.
		Nullable<Guid> device = GuidExtensions.CoalesceGuid(profile.AudioDevice, settings.Output.DeviceGuid);
		EventContext context = new EventContext
		{
			Source = Module.s<string>(-1833295477) + contribution.GetViewerDisplayName(),
			Data = contribution,
			Voice = voice,
			Text = text
		};
		try
		{
			messageStore.Speak(text, voice, device, context);
		}
		catch (SpeechException)
		{
			// A speech failure is written to the debug log and the event log and is not rethrown.
			Serilog.Log.Debug(voice.Name + Module.p<string>(-767627118) + user.Display);
			AddEventLog(Module.t<string>(-27478571), voice.Name + Module.r<string>(386684542) + user.Display);
		}
	}
}

/*
 * Speaks hype-train start and end announcements, but only while the bot, spoken events and
 * hype-train events are all enabled. The start handler stores the progress ratio and level in
 * shared fields. The end handler reads those fields into its summary and then resets them, so it
 * depends on a start having run first. Both handlers format a template, pick a random voice and an
 * output device, and pass a request to the speech service.
 */
using System;
using System.Threading;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	private async void HandleTimeoutAsync(ResumeArgs request)
	{
		// Any disabled switch returns before anything is queued or any shared state changes.
		if (!settings.Enabled || !settings.Events.Speak || !settings.Events.HypeTrain)
		{
			return;
		}
		var viewer = await QueueMessageAsync(request.GetViewer().GetName(), request.GetViewer().GetDisplayName(), request.GetViewer().GetRoleName(), default(ViewerRole), default(bool?), true);
		subscriptions.TryAdd(viewer.Id, viewer);
		subscriptions.Clear();
		// Casting to double avoids integer division, so a progress of 250 against a goal of 1000
		// gives 0.25.
		progress = (double)request.GetProgress() / (double)request.GetGoal();
		// The level field is also read by the end handler, and the exchange writes it atomically.
		Interlocked.Exchange(ref level, request.GetLevel());
		WriteLog(Module.r<string>(220023883), string.Format(Module.r<string>(516812332), progress, request.GetLevel()));
		LevelProgress<int, string> levelProgress = new LevelProgress<int, string>(request.GetLevel(), progress.ToString(Module.q<string>(-594719201)));
		string text = TemplateFormatter.Format(settings.Events.GetMessage(EventString.HypeTrainStarted), new object[] { levelProgress });
		// An empty formatted message means nothing is to be spoken, so voice lookup is skipped.
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		var voices = connectionState.FindVoices(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
		if (voices == null)
		{
			return;
		}
		var voice = voices.PickRandomVoice();
		if (VoiceProfile3.AreRoutesEqual(voice, null))
		{
			return;
		}
		// Combines the voice set's own device with the configured output device.
		Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, settings.OutputDevice.DeviceGuid);
		SpeechRequest2 speechRequest = new SpeechRequest2
		{
			Name = Module.r<string>(-1018520594),
			Source = request,
			voice = voice,
			text = text
		};
		// A SpeechException is caught here, so a failed voice is logged rather than leaving this
		// async void method.
		try
		{
			speechService.Speak(text, voice, device, speechRequest, false);
		}
		catch (SpeechException)
		{
			Log.Debug(voice.Name + Module.t<string>(189259480));
			WriteLog(Module.s<string>(1697122126), voice.Name + Module.p<string>(607010646));
		}
	}

	private async void HandleSkipAsync(AuthArgs viewer)
	{
		if (!settings.Enabled || !settings.Events.Speak || !settings.Events.HypeTrain)
		{
			return;
		}
		WriteLog(Module.r<string>(220023883), string.Format(Module.r<string>(1741113776), level, progress, subscriptions.Count));
		LevelContribution<int, int, string> summary = new LevelContribution<int, int, string>(level, subscriptions.Count, progress.ToString(Module.q<string>(-594719201)));
		string text = TemplateFormatter.Format(settings.Events.GetMessage(EventString.HypeTrainEnded), new object[] { summary });
		if (!string.IsNullOrEmpty(text))
		{
			var voices = connectionState.FindVoices(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
			if (voices == null)
			{
				return;
			}
			var voice = voices.PickRandomVoice();
			if (VoiceProfile3.AreRoutesEqual(voice, null))
			{
				return;
			}
			Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, settings.OutputDevice.DeviceGuid);
			SpeechRequest2 speechRequest = new SpeechRequest2
			{
				Name = Module.s<string>(-829952292),
				Source = viewer,
				voice = voice,
				text = text
			};
			try
			{
				speechService.Speak(text, voice, device, speechRequest, false);
			}
			catch (SpeechException)
			{
				Log.Debug(voice.Name + Module.p<string>(607010646));
				WriteLog(Module.r<string>(-515018660), voice.Name + Module.s<string>(315909376));
			}
		}
		// The reset is skipped when voice lookup returns early, but it still runs when the message
		// is empty.
		level = 0;
		progress = 0.0;
		subscriptions.Clear();
	}
}

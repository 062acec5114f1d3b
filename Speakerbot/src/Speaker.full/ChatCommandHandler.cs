/*
 * Reacts to bans and follows for the speech bot. A ban loads the user and moderator, audits timed
 * bans and can stop and skip that user's audio. A follow resolves the chatter, drops repeat tokens
 * through the shared _seenKeys set and, if settings allow, speaks the follow template in a chosen
 * voice.
 */
using System;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
	private async void HandleUserBanned(GoalFinishedArgs args)
	{
		Chatter user = await LoadUserAsync(args.GetUserId());
		Chatter moderator = await LoadUserAsync(args.GetModeratorId());
		// Only timed bans are audited, as they carry an expiry.
		if (!args.IsPermanent())
		{
			userFilter.LogAuditEvent(user, moderator, args.GetExpiresAt().Value, args.GetReason());
		}
		if (settings.StopAndSkipOnBan)
		{
			Participant result = audioQueue.StopAndSkip(args.GetUserId(), null);
			// Nothing is logged when none of the user's audio was stopped or skipped.
			if (result.WasStopped() || result.HasSkipped())
			{
				RaiseLogged(Module.p<string>(79132858), args.GetUserName() + Module.p<string>(-840591210) + (result.WasStopped() ? Module.q<string>(-795262474) : string.Empty) + (result.HasSkipped() ? string.Format(Module.p<string>(344208769), result.GetSkippedCount()) : string.Empty));
			}
		}
	}

	private async void HandleFollow(ChannelDataEventArgs info)
	{
		string channelName = info.GetConnectionToken();
		Chatter chatter = await SpeakAsync(channelName, info.GetChannelName(), info.GetChannelKey(), default(ViewerRole), null, true).ConfigureAwait(continueOnCapturedContext: false);
		// SpeakAsync has already run here, so a repeat follow still resolves the chatter but is
		// not announced again.
		if (_seenKeys.Contains(channelName))
		{
			return;
		}
		_seenKeys.Add(channelName);
		ValueBox<string> displayName = new ValueBox<string>(GetDisplayName(chatter));
		RaiseLogged(Module.t<string>(-1633974036), chatter.Display + Module.s<string>(769705643));
		if (!settings.Enabled || !settings.Events.Speak || !settings.Events.Follows)
		{
			return;
		}
		string text = TemplateRenderer.Render(settings.Events.GetTemplate(EventString.Follow), new object[1] { displayName });
		// The default voice is offered as a candidate, and a missing source or preset ends the
		// handler without speaking.
		AudioSource source = voiceSelector.SelectVoice(settings.Events.Voice, new Guid?[1] { settings.DefaultVoice });
		if (source == null)
		{
			return;
		}
		SpeechPreset preset = source.GetPreset();
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, settings.Output.DeviceGuid);
		try
		{
			// A failed speech request is only logged, and the follow stays marked as seen.
			audioQueue.Enqueue(text, preset, deviceGuid, null, false);
		}
		catch (SpeechException)
		{
			Log.Debug(preset.Name + Module.s<string>(1108167100) + chatter.Display);
			RaiseLogged(Module.q<string>(2046552232), preset.Name + Module.r<string>(-915005075) + chatter.Display);
		}
	}
}

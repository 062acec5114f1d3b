/*
 * Decides, for each incoming chat message, whether it is spoken aloud, handled as a command, or
 * dropped. Subscribers and VIPs leave early, but moderator status is written to retryPolicy before
 * the VIP check. Every non-broadcaster is queued as a Viewer, which later steps use for gating.
 * Badged messages go to HandleBadgeMessage, and prefixed text goes to ProcessCommand or a voice
 * command. Other text is spoken depending on SayEverything, per-viewer flags and
 * endpoint.CanSpeak, and NotAllowedText is sent when speech is refused.
 */
using System;
using System.Linq;

public partial class SpeechEventHandler
{
	private async void OnChatMessage(ChatEventArgs args)
	{
		ChatMessage message = args.GetMessage();
		if (message.IsSubscriber())
		{
			return;
		}

		// Runs for every non-subscriber, so retryPolicy follows each user's moderator status as of
		// their latest message.
		if (message.IsModerator())
		{
			retryPolicy.Add(message.GetUserName());
		}
		else
		{
			retryPolicy.Remove(message.GetUserName());
		}

		if (message.IsVip())
		{
			return;
		}

		Viewer viewer = null;
		if (!message.IsBroadcaster())
		{
			viewer = await QueueMessageAsync(message.GetUserName(), message.GetDisplayName(), message.GetChannel(), message.GetRole(), null, true).ConfigureAwait(false);
		}

		CollectMatchingViewers(message.GetMessageText(), message.GetBadges());

		// This check comes before the broadcaster return, so a badged broadcaster message still
		// reaches HandleBadgeMessage, with viewer left null.
		if (message.HasBadges())
		{
			HandleBadgeMessage(viewer, args);
			return;
		}

		if (message.IsBroadcaster())
		{
			return;
		}

		string text = message.GetMessageText().Trim();
		if (text.StartsWith(Module.t<string>(-726614605)))
		{
			ProcessCommand(viewer, text, !settings.SilenceCommandOutput);
			return;
		}

		if (!settings.Enabled)
		{
			return;
		}

		if (settings.VoiceCommandSettings.Commands.Count > 0 && text.StartsWith(Module.s<string>(-2047450565)))
		{
			CommandMatcher matcher = new CommandMatcher();
			string[] words = text.Split(new char[] { ' ' });
			matcher.Command = words[0].ToLowerInvariant();
			// A one-character first word is never matched against voice commands.
			if (matcher.Command.Length > 1)
			{
				VoiceCommand voiceCommand = settings.VoiceCommandSettings.Commands.FirstOrDefault(matcher.MatchesCommand);
				if (voiceCommand != null)
				{
					if (!IsAuthorized(viewer))
					{
						return;
					}

					VoiceProfile3 voice = connectionState.ResolveVoice(voiceCommand.Voice, new Guid?[] { settings.DefaultVoice });
					SpeakMessage(message, viewer, matcher.Command, voice, true);
					return;
				}
			}
		}

		if (viewer.IsIgnored)
		{
			return;
		}

		if (!settings.SayEverything)
		{
			if (viewer.AlwaysSpeak)
			{
				SpeakMessage(message, viewer, null, null, false);
				return;
			}

			if (!text.StartsWith(Module.p<string>(-77047231)))
			{
				return;
			}

			// Only the first word, lowercased, is checked against AllowedCommands; for example, a
			// first word "Hello" is looked up as "hello".
			string command = text.Split(new char[] { ' ' })[0].ToLowerInvariant();
			if (!settings.AllowedCommands.Contains(command))
			{
				return;
			}

			if (endpoint.CanSpeak(viewer))
			{
				SpeakMessage(message, viewer, command, null, false);
				return;
			}

			if (!string.IsNullOrEmpty(settings.NotAllowedText))
			{
				await logger.SendMessageAsync(settings.NotAllowedText, null).ConfigureAwait(false);
			}
			return;
		}

		if (settings.IgnoreExclamation)
		{
			string firstCharacter = text.Substring(0, 1);
			if (message.IsFromBot())
			{
				// For bot messages, the character tested starts after the body text plus two
				// characters, and an empty remainder drops the message.
				string rest = message.GetMessageText().Substring(message.GetBody().GetBodyText().Length + 2);
				if (string.IsNullOrEmpty(rest))
				{
					return;
				}
				firstCharacter = rest.Substring(0, 1);
			}

			if (settings.IgnoredPrefixes.Contains(firstCharacter))
			{
				return;
			}
		}

		// Reached in SayEverything mode once the prefix filter passes.
		if (endpoint.CanSpeak(viewer))
		{
			SpeakMessage(message, viewer, null, null, false);
			return;
		}

		if (!string.IsNullOrEmpty(settings.NotAllowedText))
		{
			await logger.SendMessageAsync(settings.NotAllowedText, null).ConfigureAwait(false);
		}
	}
}

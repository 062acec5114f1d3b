/*
 * Turns a chat message into speech by cleaning its text, optionally prefixing the sender's name,
 * choosing a voice and output device, and passing the result to the speech service. The text goes
 * through trimming, the bad-word check, emote filtering, command-prefix removal, URL handling and
 * a word limit, and any of these steps can end the call early. The choice of voice is layered, so
 * later sources overwrite earlier ones. The per-viewer last-spoke times and the last named viewer
 * id persist between calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

public partial class PageLoader
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Announce(ChannelState message, Viewer viewer, string commandText = null, VoicePreset overrideVoice = null, bool skipUserName = true)
	{
		string text = TrimText(GetChatMessageText(message));
		if (TryFilterBadWords(ref text))
		{
			return;
		}
		ApplyEmoteFilters(GetEmotes(message), GetCheerEmotes(message), ref text);
		if (!IsTextEmpty(commandText))
		{
			// The prefix is the command plus one separator character. For example, the command
			// "!say" gives a prefix of 5, so "!say hi" becomes "hi". A message no longer than the
			// prefix has nothing left to speak.
			int prefixLength = GetLength(commandText) + 1;
			if (prefixLength >= GetLength(text))
			{
				return;
			}
			text = TailFrom(text, prefixLength);
		}
		if (settings.UrlFilter != default(ProfanityFilterMode))
		{
			int urlIndex = IndexOfText(text, Module.r<string>(1535006079));
			if (urlIndex > -1)
			{
				// Strip mode keeps only the text before the first match, and any other non-default
				// mode drops the whole message.
				if (settings.UrlFilter != ProfanityFilterMode.Strip)
				{
					return;
				}
				text = SubstringText(text, 0, urlIndex);
			}
		}
		if (ExceedsMaxWords(text, out int wordCount))
		{
			RaiseMessageLogged(Module.s<string>(-1816541345), FormatFourValues(Module.r<string>(1241210486), viewer.Display, wordCount, text));
			return;
		}
		if (GetLength(text) == 0)
		{
			return;
		}
		// A viewer with no stored entry reads as DateTime's default value, so their first message
		// is always named. The time is recorded on every message, so steady chatting keeps the
		// name suppressed.
		if (!skipUserName && settings.SayUserName)
		{
			string name = viewer.Display;
			if (!IsTextEmpty(viewer.Nickname))
			{
				name = viewer.Nickname;
			}
			if (settings.LastSpokeGraceSeconds > 0.0)
			{
				lastSpokeByViewer.TryGetValue(viewer.Id, out DateTime lastSpoke);
				if (DateTime.Now >= lastSpoke.AddSeconds(settings.LastSpokeGraceSeconds))
				{
					StringBuilder builder = NewBuilder();
					AppendText(builder, ConcatStrings(name, Module.t<string>(933796112)));
					if (!IsAction(message) && !IsTextEmpty(settings.UserSaidPostfix))
					{
						AppendText(builder, ConcatStrings(settings.UserSaidPostfix, Module.q<string>(886748196)));
					}
					AppendText(builder, text);
					text = ToText(builder);
				}
				lastSpokeByViewer[viewer.Id] = DateTime.Now;
			}
			else if (!settings.SayUsernameLastDifferent || NotEqual(lastNamedViewerId, viewer.Id))
			{
				StringBuilder builder = NewBuilder();
				AppendText(builder, ConcatStrings(name, Module.p<string>(158401576)));
				if (!IsAction(message) && !IsTextEmpty(settings.UserSaidPostfix))
				{
					AppendText(builder, ConcatStrings(settings.UserSaidPostfix, Module.r<string>(1263318122)));
				}
				AppendText(builder, text);
				text = ToText(builder);
				lastNamedViewerId = viewer.Id;
			}
		}
		// Voice precedence runs from the viewer's voice to the sticky last voice to the highlight
		// voice, then the default only if no voice is set yet, and finally overrideVoice with the
		// global device.
		VoicePreset voice = null;
		Guid? deviceId = null;
		DeviceModel userVoice = speakers.FindSpeakerInIds(viewer.Voice);
		if (userVoice != null)
		{
			voice = userVoice.GetRandomVoice();
			deviceId = RandomTokenGenerator.CoalesceGuid(userVoice.AudioDevice, settings.textToSpeech.DeviceGuid);
		}
		if (settings.StickyRandomVoice && viewer.LastVoice != null)
		{
			voice = viewer.LastVoice;
			deviceId = RandomTokenGenerator.CoalesceGuid(viewer.LastVoiceDevice, settings.textToSpeech.DeviceGuid);
		}
		if (settings.HighlightVoiceOverride && IsHighlighted(message))
		{
			DeviceModel highlightVoice = speakers.FindSpeakerInIds(settings.HighlightVoice);
			if (highlightVoice != null)
			{
				voice = highlightVoice.GetRandomVoice();
				deviceId = RandomTokenGenerator.CoalesceGuid(highlightVoice.AudioDevice, settings.textToSpeech.DeviceGuid);
			}
		}
		if (voice == null)
		{
			DeviceModel defaultVoice = speakers.FindSpeakerInIds(settings.DefaultVoice);
			if (defaultVoice != null)
			{
				voice = defaultVoice.GetRandomVoice();
				deviceId = RandomTokenGenerator.CoalesceGuid(defaultVoice.AudioDevice, settings.textToSpeech.DeviceGuid);
			}
		}
		if (overrideVoice != null)
		{
			voice = overrideVoice;
			deviceId = settings.textToSpeech.DeviceGuid;
		}
		if (voice == null)
		{
			return;
		}
		MeasurementReport report = new MeasurementReport
		{
			Unit = viewer,
			Scale = message,
			Target = voice,
			Label = text
		};
		try
		{
			speechService.SpeakText(text, voice, deviceId, report);
		}
		catch (SuffixedException)
		{
			LogDebug(JoinThreeStrings(voice.Name, Module.q<string>(-1851042670), viewer.Display));
			RaiseMessageLogged(Module.p<string>(1668742177), JoinThreeStrings(voice.Name, Module.r<string>(-1802936544), viewer.Display));
		}
	}
}

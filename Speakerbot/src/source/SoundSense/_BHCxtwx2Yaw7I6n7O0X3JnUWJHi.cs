/*
 * Turns a cheer chat event into queued text-to-speech, and wires other channel events into async
 * handlers. Each event handler seeds an async state machine with this instance and its event
 * argument, then starts it. SpeakCheerMessage checks the settings and the chatter, then cleans the
 * message through the bad-word, emote, link and word-limit steps. It renders the named or
 * anonymous cheer template, resolves a voice, preset and output device, and hands the result to
 * the speech queue. All handlers share the settings, the voice catalog and the speech service held
 * in the three fields.
 */
using System;
using System.Runtime.CompilerServices;
using Speaker.bot.Enums;

public partial class ChatCommandHandler
{
	/// <summary>
	/// Gates every speaking step and supplies the event templates, limits and filter modes read on
	/// each cheer.
	/// </summary>
	private readonly BotSettings settings;

	/// <summary>
	/// Resolves the voice for an event, falling back to the default voice passed alongside.
	/// </summary>
	private readonly VoiceCatalog voiceSelector;

	/// <summary>
	/// Receives the final rendered text together with its preset, device and event info.
	/// </summary>
	private readonly TextToSpeechService audioQueue;

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleCheerStateMachine))]
	private void HandleCheer(object sender, ChannelDataEventArgs args)
	{
		// Each handler follows this pattern: copy the owner and the event argument into the state
		// machine, mark it not started, and start it.
		HandleCheerStateMachine stateMachine = default(HandleCheerStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Info = args;
		// A state of -1 means the machine has not yet begun, so the first step starts at the top
		// of the async body.
		stateMachine.State = -1;
		// Start runs the body on the calling thread until its first incomplete await, so the event
		// source resumes before the handler finishes.
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleCheerAnonymousStateMachine))]
	private void HandleCheerAnonymous(object sender, ChannelErrorEventArgs args)
	{
		HandleCheerAnonymousStateMachine stateMachine = default(HandleCheerAnonymousStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Raid = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleBitsStateMachine))]
	private void HandleBits(object sender, ChannelNackEventArgs args)
	{
		HandleBitsStateMachine stateMachine = default(HandleBitsStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Request = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleSubscriptionStateMachine))]
	private void HandleSubscription(object sender, ChannelTimeoutEventArgs args)
	{
		HandleSubscriptionStateMachine stateMachine = default(HandleSubscriptionStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.PendingReward = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleRaidStateMachine))]
	private void HandleRaid(object sender, CacheSettings args)
	{
		HandleRaidStateMachine stateMachine = default(HandleRaidStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Host = this;
		stateMachine.Context = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(ConfiguredAwaitStateMachine))]
	private void HandleFollow(object sender, ChannelPointRedemption args)
	{
		ConfiguredAwaitStateMachine stateMachine = default(ConfiguredAwaitStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Redemption = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void SpeakCheerMessage(Chatter chatter, ChatEvent chatEvent)
	{
		// Any disabled switch (global enable, event speech, cheers) or an ignored chatter ends
		// processing quietly, with nothing logged.
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.events.Speak)
		{
			return;
		}
		if (!settings.events.Cheers)
		{
			return;
		}
		if (chatter.Ignored)
		{
			return;
		}
		// A minimum of zero turns the threshold off. With a minimum of 100 and a value of 50, the
		// skip is logged and the method returns.
		if (settings.events.CheerMinAmount > 0 && settings.events.CheerMinAmount > GetMessageLength(GetMessageBody(chatEvent)))
		{
			RaiseLogged(Module.r<string>(917435928), FormatFour(Module.t<string>(1059745010), (chatter != null) ? Concat(Module.t<string>(1905197751), chatter.Display) : string.Empty, GetMessageLength(GetMessageBody(chatEvent)), settings.events.CheerMinAmount));
			return;
		}
		string text = TrimText(GetMessageText(GetMessageBody(chatEvent)));
		// A bad-word match clears the text instead of returning. The cheer is still announced
		// later through its template, just without the viewer's message.
		if (FilterBadWords(ref text))
		{
			RaiseLogged(Module.t<string>(1555465413), ConcatThree(Module.q<string>(603906535), (chatter != null) ? Concat(Module.q<string>(1092667314), chatter.Display) : string.Empty, Module.t<string>(-1385113313)));
			text = string.Empty;
		}
		if (!IsEmptyText(text))
		{
			// Emote handling edits the text in place, using the pending and completed item lists
			// taken from the message body.
			BuildEmoteTagList(GetPendingItems(GetMessageBody(chatEvent)), GetCompletedItems(GetMessageBody(chatEvent)), ref text);
		}
		// A filter mode of 0 skips the marker search. Any other mode looks for the marker string
		// in the text.
		if (!IsEmptyText(text) && settings.UrlFilter != 0)
		{
			int num = FindIndexOf(text, Module.r<string>(168069332));
			if (num > -1)
			{
				// Modes other than Strip drop the whole message. Strip keeps only the text in
				// front of the match, so a match at index 6 leaves the first six characters.
				if (settings.UrlFilter != ProfanityFilterMode.Strip)
				{
					RaiseLogged(Module.t<string>(1555465413), ConcatThree(Module.p<string>(-1212094607), (chatter != null) ? Concat(Module.p<string>(920256029), chatter.Display) : string.Empty, Module.p<string>(-2020512319)));
					text = string.Empty;
				}
				else
				{
					RaiseLogged(Module.q<string>(2046552232), ConcatThree(Module.r<string>(783492946), (chatter != null) ? Concat(Module.t<string>(1905197751), chatter.Display) : string.Empty, Module.r<string>(2001342172)));
					text = SliceText(text, 0, num);
				}
			}
		}
		// When the word limit is exceeded, the count, the limit message and the rejected text are
		// logged before the text is emptied.
		if (!IsEmptyText(text) && ExceedsMaxWords(text, out var wordCount))
		{
			RaiseLogged(Module.t<string>(1555465413), FormatValues(Module.r<string>(-1331495697), new object[]
			{
				(chatter != null) ? Concat(Module.t<string>(1905197751), chatter.Display) : string.Empty,
				GetLimitMessage(),
				wordCount,
				text
			}));
			text = string.Empty;
		}
		RaiseLogged(Module.q<string>(-913440515), FormatFour(Module.s<string>(-828900146), (chatter != null) ? (chatter.Display ?? "") : Module.r<string>(2079330184), GetMessageLength(GetMessageBody(chatEvent)), text));
		// The end-of-stream check on the body picks the anonymous template, which carries only the
		// amount and text. Otherwise the named template also carries the chatter's display name.
		if (IsEndOfStream(GetMessageBody(chatEvent)))
		{
			BitsMessage<int, string> anonymousMessage = new BitsMessage<int, string>(GetMessageLength(GetMessageBody(chatEvent)), text);
			text = TemplateRenderer.Render(settings.events.GetTemplate(EventString.CheerAnon), new object[] { anonymousMessage });
		}
		else
		{
			NamedBitsMessage<string, int, string> cheerMessage = new NamedBitsMessage<string, int, string>(chatter.Display, GetMessageLength(GetMessageBody(chatEvent)), text);
			text = TemplateRenderer.Render(settings.events.GetTemplate(EventString.Cheer), new object[] { cheerMessage });
		}
		// No matching voice means no audio source, and the cheer is dropped without a log entry.
		AudioSource audioSource = voiceSelector.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
		if (audioSource == null)
		{
			return;
		}
		SpeechPreset preset = audioSource.GetPreset();
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		// The audio source's own device takes priority, and the text-to-speech device from
		// settings is the fallback.
		Guid? guid = RandomTokenGenerator.CoalesceGuid(audioSource.AudioDevice, settings.textToSpeech.DeviceGuid);
		NamedEventInfo eventInfo = new NamedEventInfo
		{
			Name = Module.t<string>(1744151592),
			Details = chatEvent,
			State = preset,
			Label = text
		};
		// Speech errors are caught and logged here, so a failed queue attempt does not escape the
		// event path.
		try
		{
			audioQueue.QueueSpeech(text, preset, guid, eventInfo, false);
		}
		catch (SpeechException)
		{
			LogDebug(ConcatThree(preset.Name, Module.s<string>(2007189677), chatter.Display));
			RaiseLogged(Module.s<string>(-1892665417), ConcatThree(preset.Name, Module.p<string>(-1818407891), chatter.Display));
		}
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(DelayedActionStateMachine))]
	private void HandleDelayedAction(object sender, ChannelRetryEventArgs args)
	{
		DelayedActionStateMachine stateMachine = default(DelayedActionStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Args = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleTtsRequestStateMachine))]
	private void HandleTtsRequest(object sender, ChannelInfo args)
	{
		HandleTtsRequestStateMachine stateMachine = default(HandleTtsRequestStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Channel = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleHypeTrainStateMachine))]
	private void HandleHypeTrain(object sender, ChannelCloseEventArgs args)
	{
		HandleHypeTrainStateMachine stateMachine = default(HandleHypeTrainStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Settings = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[System.Runtime.CompilerServices.AsyncStateMachine(typeof(HandleChannelPointsStateMachine))]
	private void HandleChannelPoints(object sender, FrameEventArgs args)
	{
		HandleChannelPointsStateMachine stateMachine = default(HandleChannelPointsStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Viewer = args;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}
}

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public partial class ChatCommandHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AnnounceCompletion(object sender, FrameInfo e)
	{
		// Only goal frames are announced. Every check below must pass before anything is logged or
		// spoken, so turning off any one setting also suppresses the log line.
		GoalInfo goal = e as GoalInfo;
		if (goal == null)
		{
			return;
		}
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
		RaiseLogged(Module.r<string>(735741179), FormatPair(Module.q<string>(846682063), GetFrameText(goal), GetFrameSize(goal)));
		// Built from e, not goal. Both are the same object, because goal is just e cast.
		BookingRecord<string, string, int> data = new BookingRecord<string, string, int>(GetFrameText(e), FormatText(Module.q<string>(1119804532), GetFrameSize(e)), GetFrameOffset(e));
		string text = TemplateRenderer.Render(settings.events.GetEventText(Speaker.bot.Enums.EventString.GoalFinished), new object[] { data });
		// The events voice is looked up first, with the default voice passed as the fallback. If
		// neither matches, the goal passes silently.
		AudioSource voice = voiceSelector.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
		if (voice == null)
		{
			return;
		}
		SpeechPreset id = voice.GetPreset();
		// A voice that has no preset also ends silently, after the log line above has already been
		// raised.
		if (SpeechPreset.IsEqualTo(id, null))
		{
			return;
		}
		Guid? guid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.textToSpeech.DeviceGuid);
		NamedEventInfo sound = new NamedEventInfo
		{
			Name = Concat(Module.p<string>(432567406), GetFrameText(e)),
			Details = e,
			Preset = id,
			Text = text
		};
		// A SpeechException is reported to both the debug log and the logged event rather than
		// thrown. Any other exception reaches whoever raised the event.
		try
		{
			audioQueue.QueueSpeech(text, id, guid, sound, false);
		}
		catch (SpeechException)
		{
			LogDebug(Concat(id.Name, Module.r<string>(259055346)));
			RaiseLogged(Module.p<string>(612716919), Concat(id.Name, Module.r<string>(259055346)));
		}
	}

	[AsyncStateMachine(typeof(PendingSpeechStateMachine))]
	private void SpeakInBackground(object sender, GoalFinishedArgs e)
	{
		PendingSpeechStateMachine stateMachine = new PendingSpeechStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Context = e,
			State = -1
		};
		// Start runs the body on this thread until its first incomplete await. Because the method
		// returns void, later failures never reach the caller.
		stateMachine.Builder.Start<PendingSpeechStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(PendingRewardAwaiter))]
	private void QueueSpeech(object sender, AwaitStage e)
	{
		PendingRewardAwaiter stateMachine = new PendingRewardAwaiter
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Request = e,
			State = -1
		};
		stateMachine.Builder.Start<PendingRewardAwaiter>(ref stateMachine);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyCooldown(object sender, CooldownRequestArgs e)
	{
		ExpirySecondsCalculator calculator = new ExpirySecondsCalculator
		{
			Options = e
		};
		Chatter chatter = entryLogger.MarkPresent(GetFlagName(calculator.Options), false);
		if (chatter != null)
		{
			// A new chatter expires at local time now plus the flag value. For example, a value of
			// 600 means ten minutes from now. An existing entry takes its value from ComputeExpiry
			// instead.
			_lastSeenByKey.AddOrUpdate(chatter.Id, DateTime.Now.AddSeconds(GetFlagValue(calculator.Options)), calculator.ComputeExpiry);
		}
		// The expiry above is recorded whether or not queued speech is skipped.
		if (!settings.StopAndSkipOnTimeout)
		{
			return;
		}
		Participant member = audioQueue.SkipUser(GetFlagName(calculator.Options), null);
		// The log is written only when something was pending or complete. Each test is repeated
		// inside the message, and a false test contributes empty text.
		if (HasPendingData(member) || IsComplete(member))
		{
			RaiseLogged(Module.r<string>(735741179), FormatFour(Module.t<string>(-1637659372), calculator.Options, HasPendingData(member) ? Module.t<string>(-2115269845) : string.Empty, IsComplete(member) ? FormatText(Module.r<string>(155071330), GetCount(member)) : string.Empty));
		}
	}

	[AsyncStateMachine(typeof(ViewerLookup))]
	internal Task<Chatter> LoadUserAsync(string name)
	{
		ViewerLookup stateMachine = new ViewerLookup
		{
			Builder = AsyncTaskMethodBuilder<Chatter>.Create(),
			Owner = this,
			Name = name,
			State = -1
		};
		stateMachine.Builder.Start<ViewerLookup>(ref stateMachine);
		// The returned task finishes when the lookup body completes, not when Start returns.
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(ViewerUpdater))]
	internal Task<Chatter> LookupUserAsync(string name)
	{
		ViewerUpdater stateMachine = new ViewerUpdater
		{
			Builder = AsyncTaskMethodBuilder<Chatter>.Create(),
			Owner = this,
			Name = name,
			State = -1
		};
		stateMachine.Builder.Start<ViewerUpdater>(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(SendAllStateMachine))]
	private void ProcessEntriesAsync(object sender, List<ChatEntry> e)
	{
		SendAllStateMachine stateMachine = new SendAllStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Recipients = e,
			State = -1
		};
		stateMachine.Builder.Start<SendAllStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(NotifyEntriesStateMachine))]
	private void NotifyEntriesAsync(object sender, List<ChatEntry> e)
	{
		NotifyEntriesStateMachine stateMachine = new NotifyEntriesStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Entries = e,
			State = -1
		};
		stateMachine.Builder.Start<NotifyEntriesStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(SaveEntriesStateMachine))]
	private Task SaveEntriesAsync(List<ChatEntry> entries, bool verbose)
	{
		SaveEntriesStateMachine stateMachine = new SaveEntriesStateMachine
		{
			Builder = AsyncTaskMethodBuilder.Create(),
			Owner = this,
			Commands = entries,
			Verbose = verbose,
			State = -1
		};
		stateMachine.Builder.Start<SaveEntriesStateMachine>(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void OnStatusMessage(object sender, string e)
	{
	}

	private void OnStatusCleared(object sender, string e)
	{
	}

	private string GetDisplayName(Chatter chatter)
	{
		string text = chatter.Display;
		// The nickname replaces the display name only when the setting is on and the nickname is
		// non-empty.
		if (settings.SwapNameWithNickname && !IsEmptyText(chatter.Nickname))
		{
			text = chatter.Nickname;
		}
		return text;
	}

	[AsyncStateMachine(typeof(AsyncVoidStateMachine))]
	private void ProcessRequestAsync(object sender, DisconnectEventArgs e)
	{
		AsyncVoidStateMachine stateMachine = new AsyncVoidStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Host = this,
			Session = e,
			State = -1
		};
		stateMachine.Builder.Start<AsyncVoidStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(HandleCommandStateMachine))]
	private void HandleCommandAsync(object sender, ChannelViewer e)
	{
		HandleCommandStateMachine stateMachine = new HandleCommandStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Context = e,
			State = -1
		};
		stateMachine.Builder.Start<HandleCommandStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(ResubNotificationStateMachine))]
	private void OnRefresh(object sender, RefreshArgs e)
	{
		ResubNotificationStateMachine stateMachine = new ResubNotificationStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Request = e,
			State = -1
		};
		stateMachine.Builder.Start<ResubNotificationStateMachine>(ref stateMachine);
	}

	[AsyncStateMachine(typeof(CommandProcessingStateMachine))]
	private void ClearAsync(object sender, ChatEnvelope e)
	{
		CommandProcessingStateMachine stateMachine = new CommandProcessingStateMachine
		{
			Builder = AsyncVoidMethodBuilder.Create(),
			Owner = this,
			Message = e,
			State = -1
		};
		stateMachine.Builder.Start<CommandProcessingStateMachine>(ref stateMachine);
	}
}

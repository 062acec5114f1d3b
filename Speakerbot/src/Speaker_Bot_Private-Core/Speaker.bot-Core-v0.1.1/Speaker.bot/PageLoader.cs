/*
 * Handles one channel-points redemption as a resumable asynchronous state machine. MoveNext drives
 * RunStep, which first awaits SendMessageAsync for the Viewer, raises a pair event and, if
 * speaking is enabled, records the redemption. It then speaks the matching configured reward, or
 * first fetches the reward, stores it and announces it. State is -1 while running, 0 or 1 while
 * suspended on the viewer or reward awaiter, and -2 once finished. Each speaking path resolves a
 * voice device and preset and chooses an output device. Speech failures are reported through a
 * debug log and a pair event rather than rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private partial struct ChannelPointsStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// RunStep returns false only when it suspended on an awaiter, so the builder is then
		/// neither completed nor faulted and a later MoveNext resumes from State.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			PageLoader owner = Owner;
			try
			{
				if (!RunStep(owner, num))
				{
					return;
				}
			}
			catch (Exception exception)
			{
				// Any exception marks the machine finished and drops the per-run references before
				// faulting the task.
				State = -2;
				phase = null;
				currentReward = null;
				message = null;
				Builder.SetException(exception);
				return;
			}
			// The same cleanup runs on normal completion, before the task is completed.
			State = -2;
			phase = null;
			currentReward = null;
			message = null;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		internal static string ReadUserId(ChannelInfo info)
		{
			return info.GetUserId();
		}

		/// <summary>
		/// num is the resume point: 1 continues after the reward fetch, 0 continues after the
		/// viewer lookup, and any other value starts from the beginning.
		/// </summary>
		private bool RunStep(PageLoader owner, int num)
		{
			ConfiguredTaskAwaitable<ChannelReward>.ConfiguredTaskAwaiter rewardAwaiter;
			if (num == 1)
			{
				// The stored awaiter is moved into a local and the field is cleared; State -1
				// marks the machine as running again.
				rewardAwaiter = resultAwaiter;
				resultAwaiter = default(ConfiguredTaskAwaitable<ChannelReward>.ConfiguredTaskAwaiter);
				State = -1;
			}
			else
			{
				ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter viewerAwaiter;
				if (num == 0)
				{
					viewerAwaiter = speakAwaiter;
					speakAwaiter = default(ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter);
					State = -1;
				}
				else
				{
					// phase carries the owner and the request so that MatchesReward and
					// FetchRewardAsync can be passed on as delegates.
					phase = new StateTag();
					phase.Host = Owner;
					phase.Client = Request;
					string userId = ReadUserId(phase.Client);
					viewerAwaiter = owner.SendMessageAsync(userId, ReadPrimaryText(phase.Client), ReadSecondaryText(phase.Client), ViewerRole.Undefined, null).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
					// The machine suspends only when the task is still pending; an already
					// completed awaiter falls straight through to GetResult.
					if (!viewerAwaiter.IsCompleted)
					{
						State = 0;
						speakAwaiter = viewerAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref viewerAwaiter, ref this);
						return false;
					}
				}
				currentReward = viewerAwaiter.GetResult();
				message = owner.GetDisplayName(currentReward);
				// The pair event is raised before the enabled checks, so it fires even when
				// speaking is turned off.
				owner.RaisePairReceived(Module.s<string>(-1745714238), FormatMessage(Module.q<string>(-347886402), currentReward.Display, ReadCommandName(ReadCommandInfo(phase.Client)), ReadCommandCount(ReadCommandInfo(phase.Client))));
				// If any of the three flags is false, the run ends here without recording the
				// redemption or speaking.
				if (!owner.settings.Enabled || !owner.settings.EventSettings.Speak || !owner.settings.EventSettings.ChannelPoints)
				{
					return true;
				}
				// Looks up the first configured reward that matches; the redemption is recorded
				// whether or not one is found.
				Character existing = System.Linq.Enumerable.FirstOrDefault(owner.settings.RewardSettings.Rewards, phase.MatchesReward);
				owner.transportOptions.RecordRedemption(currentReward, ReadChannelLabel(phase.Client), ReadCommandDescription(ReadCommandInfo(phase.Client)), ReadCommandName(ReadCommandInfo(phase.Client)), ReadCommandCount(ReadCommandInfo(phase.Client)));
				if (existing != null)
				{
					SpeakReward(owner, existing);
					return true;
				}
				// An unknown reward is fetched through ExecuteAsync, and state 1 resumes at
				// GetResult below.
				rewardAwaiter = owner.ExecuteAsync<ChannelReward>(phase.FetchRewardAsync).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
				if (!rewardAwaiter.IsCompleted)
				{
					State = 1;
					resultAwaiter = rewardAwaiter;
					Builder.AwaitUnsafeOnCompleted(ref rewardAwaiter, ref this);
					return false;
				}
			}
			ChannelReward channelReward = rewardAwaiter.GetResult();
			// A newly seen reward is stored as not ignored, not reading input and with an empty
			// voice GUID. It is then saved and announced through RewardAdded before being spoken.
			Character reward = new Character
			{
				Id = ReadViewerAlias(channelReward),
				Name = ReadViewerMessage(channelReward),
				Cost = ReadViewerLevel(channelReward),
				UserInput = ReadViewerEnabled(channelReward),
				Ignored = false,
				SayInput = false,
				Voice = Guid.Empty
			};
			owner.settings.RewardSettings.Rewards.Add(reward);
			owner.settings.Save();
			// Copying the handler to a local keeps the null check and the call on the same
			// delegate.
			EventHandler<Character> eventHandler = owner.RewardAdded;
			if (eventHandler != null)
			{
				eventHandler(owner, reward);
			}
			SpeakReward(owner, reward);
			return true;
		}

		/// <summary>
		/// An ignored reward is silent. If the reward has messages, or generic speech is off, it
		/// reads the input when SayInput is set, otherwise speaks a message if it has any.
		/// Otherwise the generic announcement plays. For example, no messages, SayInput true and
		/// SpeakGeneric true gives the announcement, not the input.
		/// </summary>
		private void SpeakReward(PageLoader owner, Character reward)
		{
			if (reward.Ignored)
			{
				return;
			}
			if (reward.HasMessages || !owner.settings.RewardSettings.SpeakGeneric)
			{
				if (reward.SayInput)
				{
					SpeakInput(owner, reward);
				}
				else if (reward.HasMessages)
				{
					SpeakMessages(owner, reward);
				}
				return;
			}
			SpeakAnnouncement(owner, reward);
		}

		private void SpeakAnnouncement(PageLoader owner, Character reward)
		{
			CostedItem<int, string, string, string> item = new CostedItem<int, string, string, string>(ReadCommandCount(ReadCommandInfo(phase.Client)), ReadSecondaryText(phase.Client), ReadCommandName(ReadCommandInfo(phase.Client)), ReadChannelPrefix(phase.Client));
			string text = TemplateFormatter.Format(owner.settings.EventSettings.GetMessage(EventString.ChannelPoints), new object[1] { item });
			// The announcement voice comes from the event voice with the default voice as
			// fallback; the reward's own voice is not consulted.
			DeviceModel device = owner.retryPolicy.FindVoice(owner.settings.EventSettings.Voice, new Guid?[1] { owner.settings.DefaultVoice });
			if (device == null)
			{
				return;
			}
			VoicePreset preset = device.GetPreset();
			if (preset == null)
			{
				return;
			}
			// Chooses between the device's own audio device and the configured output device.
			Guid? deviceId = TokenGenerator.PickNonEmptyGuid(device.AudioDevice, owner.settings.Output.DeviceGuid);
			SpeechReport report = new SpeechReport
			{
				Message = Module.t<string>(-1477745878),
				EventData = phase.Client,
				Target = preset,
				Label = text
			};
			try
			{
				owner.diagnosticLog.Speak(text, preset, deviceId, report);
			}
			catch (SpeechException)
			{
				LogDebug(JoinStrings(new string[5]
				{
					preset.Name,
					Module.s<string>(-1322646424),
					reward.Name,
					Module.r<string>(87825337),
					currentReward.Display
				}));
				owner.RaisePairReceived(Module.s<string>(-1816541345), JoinStrings(new string[5]
				{
					preset.Name,
					Module.r<string>(1908786646),
					reward.Name,
					Module.r<string>(87825337),
					currentReward.Display
				}));
			}
		}

		private void SpeakInput(PageLoader owner, Character reward)
		{
			// Voice candidates are tried in this order: the reward's voice, then the event voice,
			// then the default voice.
			DeviceModel device = owner.retryPolicy.FindVoice(reward.Voice, new Guid?[2]
			{
				owner.settings.EventSettings.Voice,
				owner.settings.DefaultVoice
			});
			if (device == null)
			{
				return;
			}
			VoicePreset preset = device.GetPreset();
			if (preset == null)
			{
				return;
			}
			Guid? deviceId = TokenGenerator.PickNonEmptyGuid(device.AudioDevice, owner.settings.Output.DeviceGuid);
			// Empty input means there is nothing to speak; this check comes only after the voice
			// lookup.
			if (IsEmptyText(ReadChannelPrefix(phase.Client)))
			{
				return;
			}
			string text = ReadChannelPrefix(phase.Client);
			SpeechReport report = new SpeechReport
			{
				Message = ConcatStrings(Module.s<string>(-635689928), reward.Name),
				EventData = phase.Client,
				Target = preset,
				Label = text
			};
			try
			{
				owner.diagnosticLog.Speak(text, preset, deviceId, report);
			}
			catch (SpeechException)
			{
				LogDebug(JoinStrings(new string[5]
				{
					preset.Name,
					Module.q<string>(-1457509568),
					reward.Name,
					Module.t<string>(-2057927913),
					currentReward.Display
				}));
				owner.RaisePairReceived(Module.t<string>(-1470644273), JoinStrings(new string[5]
				{
					preset.Name,
					Module.t<string>(-1245673064),
					reward.Name,
					Module.p<string>(-1826528439),
					currentReward.Display
				}));
			}
		}

		private void SpeakMessages(PageLoader owner, Character reward)
		{
			// Unlike the announcement, the item's second field is the display name from
			// GetDisplayName rather than the secondary text.
			CostedItem<int, string, string, string> item = new CostedItem<int, string, string, string>(ReadCommandCount(ReadCommandInfo(phase.Client)), message, ReadCommandName(ReadCommandInfo(phase.Client)), ReadChannelPrefix(phase.Client));
			// One message is picked at random for each redemption and filled in with the item's
			// fields.
			string text = TemplateFormatter.Format(reward.PickRandomMessage(), new object[1] { item });
			DeviceModel device = owner.retryPolicy.FindVoice(reward.Voice, new Guid?[2]
			{
				owner.settings.EventSettings.Voice,
				owner.settings.DefaultVoice
			});
			if (device == null)
			{
				return;
			}
			VoicePreset preset = device.GetPreset();
			if (preset == null)
			{
				return;
			}
			Guid? deviceId = TokenGenerator.PickNonEmptyGuid(device.AudioDevice, owner.settings.Output.DeviceGuid);
			SpeechReport report = new SpeechReport
			{
				Message = ConcatStrings(Module.t<string>(-432878136), reward.Name),
				EventData = phase.Client,
				Target = preset,
				Label = text
			};
			try
			{
				owner.diagnosticLog.Speak(text, preset, deviceId, report);
			}
			catch (SpeechException)
			{
				LogDebug(JoinStrings(new string[5]
				{
					preset.Name,
					Module.q<string>(-1457509568),
					reward.Name,
					Module.t<string>(-2057927913),
					currentReward.Display
				}));
				owner.RaisePairReceived(Module.s<string>(-1816541345), JoinStrings(new string[5]
				{
					preset.Name,
					Module.r<string>(1908786646),
					reward.Name,
					Module.s<string>(2102426183),
					currentReward.Display
				}));
			}
		}
	}
}

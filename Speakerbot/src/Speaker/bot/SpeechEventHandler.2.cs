/*
 * Handles a channel-point redemption for speech. It first resolves the redeeming viewer through
 * QueueMessageAsync and logs the redemption. If the handler is enabled and both speaking and
 * channel points are allowed, it finds the configured reward whose id matches. When no reward
 * matches, it fetches the reward's details, registers it, and then speaks according to the
 * reward's settings. The work runs as a resumable state machine: State 0 waits on the viewer
 * lookup, 1 waits on the reward fetch, -1 is running and -2 is finished. Pending awaiters are
 * parked in fields between resumptions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler {
	private partial struct HandleMessageAsyncStateMachine : IAsyncStateMachine {
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext() {
			// Advance returns false only when it has suspended and the builder will call MoveNext
			// again, so the fields must stay intact in that case.
			try {
				if (!Advance()) {
					return;
				}
			} catch (Exception exception) {
				// On failure the state is marked finished and the references are dropped, so the
				// faulted task does not keep the record, viewer or name alive.
				State = -2;
				Route = null;
				user = null;
				Text = null;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Route = null;
			user = null;
			Text = null;
			Builder.SetResult();
		}

		// Returns false while an await is pending, true once the redemption has been handled.
		private bool Advance() {
			SpeechEventHandler handler = Owner;
			Choice reward;
			ConfiguredTaskAwaitable<FollowerInfo>.ConfiguredTaskAwaiter rewardAwaiter;
			// Resuming after the reward fetch: the parked awaiter is moved into a local and its
			// field reset before GetResult, so no stale awaiter stays stored.
			if (State == 1) {
				rewardAwaiter = voiceAwaiter;
				voiceAwaiter = default(ConfiguredTaskAwaitable<FollowerInfo>.ConfiguredTaskAwaiter);
				State = -1;
				reward = AddReward(handler, rewardAwaiter.GetResult());
			} else {
				ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter viewerAwaiter;
				// Resuming after the viewer lookup, handled the same way as state 1.
				if (State == 0) {
					viewerAwaiter = userAwaiter;
					userAwaiter = default(ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter);
					State = -1;
				} else {
					// First entry: the matcher holds the handler and the redemption record, and it
					// is later used both to match a configured reward and to fetch an unknown one.
					Route = new OwnerIdMatcher();
					Route.Client = Owner;
					Route.Owner = Record;
					string login = GetUserLogin(Route.Owner);
					viewerAwaiter = handler.QueueMessageAsync(login, GetDisplayName(Route.Owner), GetRewardTitle(Route.Owner), default(ViewerRole), default(bool?), true).ConfigureAwait(false).GetAwaiter();
					// A lookup that already completed falls straight through without suspending.
					if (!viewerAwaiter.IsCompleted) {
						State = 0;
						userAwaiter = viewerAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref viewerAwaiter, ref this);
						return false;
					}
				}
				// GetResult rethrows any fault of the lookup, which then reaches the catch in
				// MoveNext.
				user = viewerAwaiter.GetResult();
				Text = handler.GetViewerName(user);
				handler.WriteLog(Module.r<string>(220023883), FormatThree(Module.p<string>(-281663987), user.Display, GetIdentityName(GetRecordIdentity(Route.Owner)), GetCount(GetRecordIdentity(Route.Owner))));
				// The log is written before this gate, so redemptions are logged even when
				// speaking is disabled; returning true here completes the task quietly.
				if (!handler.settings.Enabled || !handler.settings.Capabilities.Speak || !handler.settings.Capabilities.ChannelPoints) {
					return true;
				}
				// FirstOrDefault gives null when no configured reward matches.
				reward = handler.settings.RewardOptions.Rewards.FirstOrDefault(Route.MatchesOwnerId);
				// Tracking happens before the null check, so redemptions of unknown rewards are
				// tracked too.
				handler.retryPolicy.TrackRedemption(user, GetDisplayName2(Route.Owner), GetLabel(GetRecordIdentity(Route.Owner)), GetIdentityName(GetRecordIdentity(Route.Owner)), GetCount(GetRecordIdentity(Route.Owner)));
				if (reward == null) {
					rewardAwaiter = handler.ExecuteAsync<FollowerInfo>(new Func<Task<FollowerInfo>>(Route.FetchResultAsync)).ConfigureAwait(false).GetAwaiter();
					if (!rewardAwaiter.IsCompleted) {
						State = 1;
						voiceAwaiter = rewardAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref rewardAwaiter, ref this);
						return false;
					}
					reward = AddReward(handler, rewardAwaiter.GetResult());
				}
			}
			// A newly added reward always has Ignored false, so it always reaches SpeakReward.
			if (!reward.Ignored) {
				SpeakReward(handler, reward);
			}
			return true;
		}

		/// <summary>
		/// The new reward gets defaults: not ignored, input not read aloud, and an empty voice id.
		/// It is appended to the settings list, the settings are refreshed, and RewardAdded is
		/// raised with the handler as sender.
		/// </summary>
		private static Choice AddReward(SpeechEventHandler handler, FollowerInfo info) {
			Choice reward = new Choice {
				Id = GetMessage(info),
				Name = GetTitle(info),
				Cost = GetLength(info),
				UserInput = IsEnabled(info),
				Ignored = false,
				SayInput = false,
				Voice = Guid.Empty
			};
			handler.settings.RewardOptions.Rewards.Add(reward);
			handler.settings.Refresh();
			handler.RewardAdded?.Invoke(handler, reward);
			return reward;
		}

		/// <summary>
		/// Only one branch runs, in this priority: generic speech when the reward has no messages
		/// and SpeakGeneric is on, then reading the viewer's input when SayInput is set, then a
		/// weighted message. A reward that fits none of these says nothing.
		/// </summary>
		private void SpeakReward(SpeechEventHandler handler, Choice reward) {
			if (!reward.HasMessages && handler.settings.RewardOptions.SpeakGeneric) {
				PricedItem<int, string, string, string> item = new PricedItem<int, string, string, string>(GetCount(GetRecordIdentity(Route.Owner)), GetRewardTitle(Route.Owner), GetIdentityName(GetRecordIdentity(Route.Owner)), GetText(Route.Owner));
				string message = TemplateFormatter.Format(handler.settings.Capabilities.GetEventString(EventString.ChannelPoints), new object[] { item });
				// The generic branch tries the capabilities voice first and the default voice
				// second, while the reward branches put reward.Voice first.
				VoiceProfile2 voices = handler.connectionState.FindVoices(handler.settings.Capabilities.Voice, new Guid?[] { handler.settings.DefaultVoice });
				// A missing voice set or voice skips speech silently without logging.
				if (voices == null) {
					return;
				}
				VoiceProfile3 voice = voices.PickRandomVoice();
				if (voice == null) {
					return;
				}
				// The voice set's own audio device and the configured device are coalesced into
				// the device used for output.
				Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, handler.settings.DeviceGuid.DeviceGuid);
				SpeechRequest2 request = new SpeechRequest2 {
					Name = Module.t<string>(1707136819),
					Source = Route.Owner,
					voice = voice,
					text = message
				};
				// A SpeechException is written to the debug and handler logs and then swallowed,
				// so the redemption still completes. Any other exception faults the task.
				try {
					handler.speechQueue.Speak(message, voice, device, request, false);
				} catch (SpeechException) {
					WriteDebug(ConcatAll(new string[] { voice.Name, Module.t<string>(-8641855), reward.Name, Module.r<string>(-1988376814), user.Display }));
					handler.WriteLog(Module.p<string>(-80072248), ConcatAll(new string[] { voice.Name, Module.r<string>(-608559629), reward.Name, Module.t<string>(-1090207600), user.Display }));
				}
				return;
			}
			if (reward.SayInput) {
				// Blank viewer input means nothing is spoken for a SayInput reward.
				if (IsBlank(GetText(Route.Owner))) {
					return;
				}
				string input = GetText(Route.Owner);
				VoiceProfile2 voices = handler.connectionState.FindVoices(reward.Voice, new Guid?[] { handler.settings.Capabilities.Voice, handler.settings.DefaultVoice });
				if (voices == null) {
					return;
				}
				VoiceProfile3 voice = voices.PickRandomVoice();
				if (voice == null) {
					return;
				}
				Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, handler.settings.DeviceGuid.DeviceGuid);
				SpeechRequest2 request = new SpeechRequest2 {
					Name = Concat(Module.q<string>(545286124), reward.Name),
					Source = Route.Owner,
					voice = voice,
					text = input
				};
				try {
					handler.speechQueue.Speak(input, voice, device, request, false);
				} catch (SpeechException) {
					WriteDebug(ConcatAll(new string[] { voice.Name, Module.r<string>(-608559629), reward.Name, Module.p<string>(-406501938), user.Display }));
					handler.WriteLog(Module.s<string>(1697122126), ConcatAll(new string[] { voice.Name, Module.t<string>(-8641855), reward.Name, Module.s<string>(-2008037304), user.Display }));
				}
				return;
			}
			if (reward.HasMessages) {
				// Here the second template slot is the viewer name computed in Advance, whereas
				// the generic branch puts the reward title there.
				PricedItem<int, string, string, string> item = new PricedItem<int, string, string, string>(GetCount(GetRecordIdentity(Route.Owner)), Text, GetIdentityName(GetRecordIdentity(Route.Owner)), GetText(Route.Owner));
				string message = TemplateFormatter.Format(reward.PickWeightedMessage(), new object[] { item });
				VoiceProfile2 voices = handler.connectionState.FindVoices(reward.Voice, new Guid?[] { handler.settings.Capabilities.Voice, handler.settings.DefaultVoice });
				if (voices == null) {
					return;
				}
				VoiceProfile3 voice = voices.PickRandomVoice();
				if (voice == null) {
					return;
				}
				Guid? device = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, handler.settings.DeviceGuid.DeviceGuid);
				SpeechRequest2 request = new SpeechRequest2 {
					Name = Concat(Module.p<string>(-816683777), reward.Name),
					Source = Route.Owner,
					voice = voice,
					text = message
				};
				try {
					handler.speechQueue.Speak(message, voice, device, request, false);
				} catch (SpeechException) {
					WriteDebug(ConcatAll(new string[] { voice.Name, Module.p<string>(-531339889), reward.Name, Module.r<string>(-1988376814), user.Display }));
					handler.WriteLog(Module.t<string>(1776199454), ConcatAll(new string[] { voice.Name, Module.q<string>(325774076), reward.Name, Module.p<string>(-406501938), user.Display }));
				}
			}
		}

		/// <summary>
		/// Forwards to the builder, the usual hookup for a boxed state machine.
		/// </summary>
		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// These helpers are thin static forwards to the source's and identity's own accessors.
		/// </summary>
		internal static string GetUserLogin(OwnerSource source) {
			return source.GetUserLogin();
		}

		internal static string GetDisplayName(OwnerSource source) {
			return source.GetDisplayName();
		}

		internal static string GetRewardTitle(OwnerSource source) {
			return source.GetRewardTitle();
		}

		internal static OwnerInfo GetRecordIdentity(OwnerSource source) {
			return source.GetIdentity();
		}

		internal static string GetIdentityName(OwnerInfo info) {
			return info.GetName();
		}
	}
}

/*
 * Reacts to channel events for PageLoader through three async state-machine structs, each run by
 * an AsyncVoidMethodBuilder. A removal event deletes the matching stored reward, saves settings
 * and raises RewardRemoved. A submission event overwrites a matching reward's cost, name and
 * user-input flag, then saves settings and notifies listeners. A raid event first awaits the
 * raiding viewer from SendMessageAsync. If settings allow it and the raid is large enough, it
 * formats, reports and speaks a raid message. The nested static helpers forward to a single
 * getter, format, concat or log call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;
public partial class PageLoader
{
	private partial struct CommandListStateMachine : IAsyncStateMachine
	{
		internal static string ReadPrimaryText(ChannelInfo info)
		{
			return info.GetPrimaryText();
		}

		internal static string ReadSecondaryText(ChannelInfo info)
		{
			return info.GetSecondaryText();
		}

		internal static CommandInfo ReadCommandInfo(ChannelInfo info)
		{
			return info.GetCommandInfo();
		}

		internal static string ReadCommandName(CommandInfo command)
		{
			return command.GetName();
		}

		internal static int ReadCommandCount(CommandInfo command)
		{
			return command.GetCount();
		}

		/// <summary>
		/// string.Format throws FormatException if the format names an index above 2, since only
		/// three arguments are supplied.
		/// </summary>
		internal static string FormatMessage(string format, object arg0, object arg1, object arg2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		internal static string ReadChannelLabel(ChannelInfo info)
		{
			return info.GetLabel();
		}

		internal static string ReadCommandDescription(CommandInfo command)
		{
			return command.GetDescription();
		}

		internal static string ReadViewerAlias(ViewerEntry entry)
		{
			return entry.GetAlias();
		}

		internal static string ReadViewerMessage(ViewerEntry entry)
		{
			return entry.GetMessage();
		}

		internal static int ReadViewerLevel(ViewerEntry entry)
		{
			return entry.GetLevel();
		}

		internal static bool ReadViewerEnabled(ViewerEntry entry)
		{
			return entry.IsEnabled();
		}

		internal static string ReadChannelPrefix(ChannelInfo info)
		{
			return info.GetPrefix();
		}

		/// <summary>
		/// string.Concat treats null elements as empty strings.
		/// </summary>
		internal static string JoinStrings(string[] parts)
		{
			return string.Concat(parts);
		}

		internal static void LogDebug(string message)
		{
			Log.Debug(message);
		}

		/// <summary>
		/// Returns true for both null and "", so callers treat a missing value the same as a blank
		/// one.
		/// </summary>
		internal static bool IsEmptyText(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static string ConcatStrings(string first, string second)
		{
			return first + second;
		}
	}

	/// <summary>
	/// Has no await, so a single MoveNext call runs the whole removal and finishes the builder.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct RewardRedemptionFlow : IAsyncStateMachine
	{
		/// <summary>
		/// Set to -2 when finished, whether the run succeeded or threw.
		/// </summary>
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public RewardRemovedArgs Reward;

		public PageLoader Host;

		void IAsyncStateMachine.MoveNext()
		{
			PageLoader host = Host;
			try
			{
				// The matcher carries the event so that IsMatch can test each stored reward
				// against it; FirstOrDefault yields the first match, or null when none matches,
				// which makes the event a no-op.
				IdMatcherB matcher = new IdMatcherB();
				matcher.Source = Reward;
				Character reward = Enumerable.FirstOrDefault(host.settings.Channel.Rewards, (Func<Character, bool>)matcher.IsMatch);
				if (!(reward == null))
				{
					// The removal is saved before RewardRemoved fires, so handlers see the
					// persisted list; the event is skipped when it has no subscribers.
					host.settings.Channel.Rewards.Remove(reward);
					host.settings.Save();
					host.RewardRemoved?.Invoke(host, reward);
				}
			}
			catch (Exception ex)
			{
				State = -2;
				// Any exception, including one from a handler or from Save, is handed to the
				// builder rather than thrown out of MoveNext.
				Builder.SetException(ex);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct RewardSubmissionFlow : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public CheerEventArgs Request;

		public PageLoader Host;

		void IAsyncStateMachine.MoveNext()
		{
			PageLoader host = Host;
			try
			{
				// Follows the same first-match pattern as the removal flow, but edits the reward
				// in place instead of removing it.
				CommandContext context = new CommandContext();
				context.Context = Request;
				Character reward = Enumerable.FirstOrDefault(host.settings.Channel.Rewards, (Func<Character, bool>)context.IsMatch);
				if (!(reward == null))
				{
					// All three fields are copied from the event before one Save, so the stored
					// reward is updated as a unit and then passed to the handler.
					reward.Cost = ReadRequestCost(context.Context);
					reward.Name = ReadRequestName(context.Context);
					reward.UserInput = ReadRequestUserInput(context.Context);
					host.settings.Save();
					host.messageReceivedHandler?.Invoke(host, reward);
				}
			}
			catch (Exception ex)
			{
				State = -2;
				Builder.SetException(ex);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		internal static int ReadRequestCost(IKeyed request)
		{
			return request.GetCost();
		}

		internal static string ReadRequestName(IKeyed request)
		{
			return request.GetName();
		}

		internal static bool ReadRequestUserInput(IKeyed request)
		{
			return request.IsUserInputRequired();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct RaidAnnouncementFlow : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public PageLoader Host;

		public BanArgs RaidEvent;

		/// <summary>
		/// Holds the pending viewer lookup while the method is suspended.
		/// </summary>
		private ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			// State 0 means resuming after the viewer lookup finished; any other value means a
			// first entry that must start the lookup.
			int num = State;
			PageLoader host = Host;
			try
			{
				ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter viewerAwaiter;
				if (num != 0)
				{
					// ConfigureAwait(false) lets the continuation run without returning to the
					// captured context.
					viewerAwaiter = host.SendMessageAsync(ReadRaidChannelName(RaidEvent), ReadRaidChannelId(RaidEvent), ReadRaidToken(RaidEvent), default(ViewerRole), null).ConfigureAwait(false).GetAwaiter();
					if (!viewerAwaiter.IsCompleted)
					{
						State = 0;
						awaiter = viewerAwaiter;
						// Suspends here; the builder calls MoveNext again with State 0 once the
						// lookup completes.
						Builder.AwaitUnsafeOnCompleted(ref viewerAwaiter, ref this);
						return;
					}
				}
				else
				{
					viewerAwaiter = awaiter;
					// The stored awaiter is cleared and State set to -1 before reading the result,
					// marking the machine as running again.
					awaiter = default(ConfiguredTaskAwaitable<Viewer>.ConfiguredTaskAwaiter);
					State = -1;
				}
				Viewer viewer = viewerAwaiter.GetResult();
				// Speaking needs the global switch, event speech and raid events all enabled.
				if (host.settings.Enabled && host.settings.Events.Speak && host.settings.Events.Raids)
				{
					// A minimum of 0 or less disables the threshold; with a minimum of 5, a raid
					// of 3 is skipped and a raid of 5 is spoken.
					if (host.settings.Events.RaidMinRaiders <= 0 || host.settings.Events.RaidMinRaiders <= ReadRaidCount(RaidEvent))
					{
						TemplateArgs<string, int> args = new TemplateArgs<string, int>(host.GetDisplayName(viewer), ReadRaidCount(RaidEvent));
						string text = TemplateFormatter.Format(host.settings.Events.GetEventString(EventString.Raid), new object[1] { args });
						// Both messages are raised before any voice is chosen, so they appear even
						// when nothing is spoken.
						host.RaisePairReceived("47d0dc3b-b3a4-47cf-98c3-0b1c21fdcf07", FormatRaidMessage("Dropping Raid event from {0} with {1} raiders", viewer.Display, ReadRaidCount(RaidEvent)));
						host.RaisePairReceived("7001d474-8ec6-4bc4-a401-b75f8d4b8b29", ConcatRaidMessage("Speaking raid message \"", text, "\""));
						DeviceModel voice = host.retryPolicy.SelectVoice(host.settings.Events.Voice, new Guid?[1] { host.settings.DefaultVoice });
						// With no voice or no preset, the flow ends quietly without speaking.
						if (voice != null)
						{
							VoicePreset preset = voice.GetPreset();
							if (!(preset == null))
							{
								Guid? deviceId = TokenGenerator.PickNonEmptyGuid(voice.AudioDevice, host.settings.Output.DeviceGuid);
								SpeechReport report = new SpeechReport
								{
									Message = "ce3fb129-a3d6-4b7e-8ad2-c7a1de8ac0d1",
									EventData = RaidEvent,
									Target = preset,
									Label = text
								};
								try
								{
									// Only SpeechException is caught here, logged and reported;
									// any other failure reaches the outer catch and faults the
									// builder.
									host.diagnosticLog.Speak(text, preset, deviceId, report);
								}
								catch (SpeechException)
								{
									LogRaidMessage(ConcatRaidMessage(preset.Name, " Playback Failure: ", viewer.Display));
									host.RaisePairReceived("7001d474-8ec6-4bc4-a401-b75f8d4b8b29", ConcatRaidMessage(preset.Name, " Playback Failure: ", viewer.Display));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				State = -2;
				Builder.SetException(ex);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		internal static string ReadRaidChannelName(BanArgs raid)
		{
			return raid.GetChannelName();
		}

		internal static string ReadRaidChannelId(BanArgs raid)
		{
			return raid.GetChannelId();
		}

		internal static string ReadRaidToken(BanArgs raid)
		{
			return raid.GetToken();
		}

		internal static int ReadRaidCount(BanArgs raid)
		{
			return raid.GetCount();
		}

		internal static string FormatRaidMessage(string format, object arg0, object arg1)
		{
			return string.Format(format, arg0, arg1);
		}

		internal static string ConcatRaidMessage(string first, string second, string third)
		{
			return first + second + third;
		}

		internal static void LogRaidMessage(string message)
		{
			Log.Debug(message);
		}
	}
}

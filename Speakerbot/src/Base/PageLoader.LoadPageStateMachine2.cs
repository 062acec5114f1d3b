/*
 * Reacts to reward notices by finding the matching entry in the saved Twitch reward list, then
 * removing it or overwriting its cost, name and input flag. After each change it saves the
 * settings and raises RewardRemoved or RewardUpdated. ErrorState handles removal and BinaryState
 * handles updates. Each runs straight through with no await, finishing in one MoveNext.
 * LoadPageStateMachine2 holds static helpers that forward to a single getter, string or log call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Serilog;

public partial class PageLoader
{
	private partial struct LoadPageStateMachine2 : IAsyncStateMachine
	{
		/// <summary>
		/// These helpers add no null check of their own, so a null argument reaches the wrapped
		/// call unchanged.
		/// </summary>
		internal static string ReadText(MessageSource source)
		{
			return source.GetText();
		}

		internal static MessageDetail ReadNested(MessageSource source)
		{
			return source.GetNested();
		}

		internal static string ReadValue(MessageDetail detail)
		{
			return detail.GetValue();
		}

		internal static int ReadCount(MessageDetail detail)
		{
			return detail.GetCount();
		}

		/// <summary>
		/// Only placeholders {0} to {2} can be filled, so "{0}-{1}-{2}" with 1, 2, 3 gives "1-2-3",
		/// while a format naming {3} throws FormatException.
		/// </summary>
		internal static string FormatMessage(string format, object arg0, object arg1, object arg2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		internal static string ReadLabel(MessageSource source)
		{
			return source.GetLabel();
		}

		internal static string ReadDetail(MessageDetail detail)
		{
			return detail.GetDetail();
		}

		internal static string ReadTitle(PageInfo page)
		{
			return page.GetTitle();
		}

		internal static string ReadSubtitle(PageInfo page)
		{
			return page.GetSubtitle();
		}

		internal static int ReadIndex(PageInfo page)
		{
			return page.GetIndex();
		}

		internal static bool ReadFlag(PageInfo page)
		{
			return page.GetFlag();
		}

		internal static string ReadCaption(MessageSource source)
		{
			return source.GetCaption();
		}

		/// <summary>
		/// string.Concat treats null array elements as empty, so { "a", null, "b" } gives "ab".
		/// </summary>
		internal static string JoinStrings(string[] parts)
		{
			return string.Concat(parts);
		}

		internal static void LogDebug(string message)
		{
			Log.Debug(message);
		}

		internal static bool IsNullOrEmptyText(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// A null operand is treated as empty, so null + "x" gives "x".
		/// </summary>
		internal static string Concatenate(string first, string second)
		{
			return first + second;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ErrorState : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder MethodBuilder;

		public ServerNotice Redemption;

		public PageLoader Owner;

		void IAsyncStateMachine.MoveNext()
		{
			PageLoader owner = Owner;
			try
			{
				RemoveRewardMatch match = new RemoveRewardMatch();
				match.Reward = Redemption;
				// Only the first reward that matches is taken; later duplicates stay in the list,
				// and null means nothing matched and nothing changes.
				Character reward = owner.settings.Twitch.Rewards.FirstOrDefault(match.Matches);
				if (reward != null)
				{
					owner.settings.Twitch.Rewards.Remove(reward);
					// Saving comes before the event, so RewardRemoved handlers run after the
					// shortened list is already stored.
					owner.settings.Save();
					owner.RewardRemoved?.Invoke(owner, reward);
				}
			}
			catch (Exception exception)
			{
				// -2 marks the machine finished before the exception is handed to the builder.
				State = -2;
				MethodBuilder.SetException(exception);
				return;
			}
			State = -2;
			MethodBuilder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			MethodBuilder.SetStateMachine(stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct BinaryState : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder MethodBuilder;

		public BinaryFrame Input;

		public PageLoader Owner;

		void IAsyncStateMachine.MoveNext()
		{
			PageLoader owner = Owner;
			try
			{
				UpdateRewardMatch match = new UpdateRewardMatch();
				match.Reward = Input;
				Character reward = owner.settings.Twitch.Rewards.FirstOrDefault(match.Matches);
				if (reward != null)
				{
					// The stored reward is changed in place, so the same object stays in the list
					// and is passed to RewardUpdated after the save.
					reward.Cost = ReadCost(match.Reward);
					reward.Name = ReadName(match.Reward);
					reward.UserInput = ReadNeedsInput(match.Reward);
					owner.settings.Save();
					owner.RewardUpdated?.Invoke(owner, reward);
				}
			}
			catch (Exception exception)
			{
				State = -2;
				MethodBuilder.SetException(exception);
				return;
			}
			State = -2;
			MethodBuilder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			MethodBuilder.SetStateMachine(stateMachine);
		}

		internal static int ReadCost(RewardDefinition reward)
		{
			return reward.GetCost();
		}

		internal static string ReadName(RewardDefinition reward)
		{
			return reward.GetName();
		}

		internal static bool ReadNeedsInput(RewardDefinition reward)
		{
			return reward.GetNeedsInput();
		}
	}
}

/*
 * Async workflows for PageLoader, each written as a state machine whose MoveNext runs until an
 * await is pending, saves the awaiter and returns, then resumes when the builder calls it again.
 * One machine merges fetched pages into the channel's saved rewards, adding or updating entries
 * and raising events. Another runs a ProcessingContext on the thread pool and exposes the running
 * task through owner.pendingTask. A third sends a chat message through owner.socketWriter. In each
 * machine, State 0 means suspended on an await, -1 means running, and -2 means finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public partial class PageLoader
{
	private partial struct PendingSyncStateMachine : IAsyncStateMachine
	{
		void IAsyncStateMachine.MoveNext()
		{
			List<PageInfo> pages = default(List<PageInfo>);
			ConfiguredTaskAwaitable<List<PageInfo>>.ConfiguredTaskAwaiter awaiter = default(ConfiguredTaskAwaitable<List<PageInfo>>.ConfiguredTaskAwaiter);
			ConfiguredTaskAwaitable<List<PageInfo>> awaitable = default(ConfiguredTaskAwaitable<List<PageInfo>>);
			Character reward = default(Character);
			int num = State;
			PageLoader owner = Owner;
			try
			{
				// On resume from state 0, the saved awaiter is restored and its field is cleared
				// so the stored copy is not kept after use.
				if (num == 0)
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(ConfiguredTaskAwaitable<List<PageInfo>>.ConfiguredTaskAwaiter);
					num = (State = -1);
				}
				// Any state other than -1 starts the fetch; -1 goes straight to reading the
				// awaited result.
				switch (num)
				{
				default:
					awaitable = owner.RunGuardedAsync(owner.FetchRewardsAsync).ConfigureAwait(continueOnCapturedContext: false);
					awaiter = awaitable.GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (State = 0);
						pendingAwaiter = awaiter;
						// The builder calls MoveNext again once the awaiter completes; returning
						// here with State 0 makes that call take the resume branch.
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
					break;
				case -1:
					break;
				}
				pages = awaiter.GetResult();
				// An empty list raises no events and skips the settings save.
				if (pages.Count > 0)
				{
					foreach (PageInfo page in pages)
					{
						// Rewards are matched by Id; if several share an Id, only the first is
						// updated.
						reward = owner.settings.Channel.Rewards.FirstOrDefault((Character candidate) => candidate.Id == GetRewardId(page));
						if (reward == null)
						{
							// A page with no matching Id becomes a new reward that is not ignored,
							// does not speak input, and has an empty voice Guid.
							reward = new Character
							{
								Id = GetRewardId(page),
								Name = GetRewardName(page),
								Cost = GetRewardCost(page),
								UserInput = GetUserInput(page),
								Ignored = false,
								SayInput = false,
								Voice = Guid.Empty
							};
							owner.settings.Channel.Rewards.Add(reward);
							// The handler is copied to a local before the null check, so the
							// invoked delegate is the one that was checked.
							EventHandler<Character> rewardAdded = owner.RewardAdded;
							if (rewardAdded != null)
							{
								rewardAdded(owner, reward);
							}
							continue;
						}
						// An existing reward keeps its Ignored, SayInput and Voice settings; only
						// cost, name and user input are refreshed from the page.
						reward.Cost = GetRewardCost(page);
						reward.Name = GetRewardName(page);
						reward.UserInput = GetUserInput(page);
						EventHandler<Character> rewardUpdated = owner.RewardUpdated;
						if (rewardUpdated != null)
						{
							rewardUpdated(owner, reward);
						}
					}
					// Settings are saved once, after every page has been merged.
					owner.settings.Save();
				}
			}
			catch (Exception exception)
			{
				// Exceptions finish the machine and fault the returned task rather than escaping
				// MoveNext.
				State = -2;
				Builder.SetException(exception);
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

		/// <summary>
		/// Thin readers over PageInfo; each call reads the page again, so the lambda and the
		/// initializer read the page afresh.
		/// </summary>
		internal static string GetRewardId(PageInfo page)
		{
			return page.GetId();
		}

		internal static string GetRewardName(PageInfo page)
		{
			return page.GetName();
		}

		internal static int GetRewardCost(PageInfo page)
		{
			return page.GetCost();
		}

		internal static bool GetUserInput(PageInfo page)
		{
			return page.GetUserInput();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct TaskRunStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<bool> Builder;

		public PageLoader Owner;

		/// <summary>
		/// Copied into the context's IsMuted before the run starts.
		/// </summary>
		public bool Flag;

		private TaskAwaiter<bool> pendingAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			bool result = default(bool);
			TaskAwaiter<bool> taskAwaiter = default(TaskAwaiter<bool>);
			int num = State;
			PageLoader owner = Owner;
			ProcessingContext context;
			try
			{
				if (num != 0)
				{
					// The context gets the owner as its Lookup, and RunAsync runs on the thread
					// pool.
					context = new ProcessingContext();
					context.Lookup = Owner;
					context.IsMuted = Flag;
					// Storing the task on the owner lets other PageLoader code see the run while
					// it is in progress.
					owner.pendingTask = Task.Run(context.RunAsync);
					// The continuation just returns the task, and Unwrap yields a task with the
					// same result or fault, with continuations forced to run asynchronously on the
					// default scheduler.
					taskAwaiter = owner.pendingTask.ContinueWith((Task<bool> task) => task, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, GetScheduler()).Unwrap().GetAwaiter();
					if (!taskAwaiter.IsCompleted)
					{
						num = (State = 0);
						pendingAwaiter = taskAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
				}
				else
				{
					taskAwaiter = pendingAwaiter;
					pendingAwaiter = default(TaskAwaiter<bool>);
					num = (State = -1);
				}
				result = taskAwaiter.GetResult();
				// The reference is cleared once the result has been read.
				owner.pendingTask = null;
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// The default scheduler is the thread pool, so the continuation does not run on any
		/// captured context.
		/// </summary>
		internal static TaskScheduler GetScheduler()
		{
			return TaskScheduler.Default;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ChatSendStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public PageLoader Owner;

		public string Message;

		private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter pendingAwaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
			int num = State;
			PageLoader owner = Owner;
			ConfiguredTaskAwaitable configuredTaskAwaitable;
			try
			{
				if (num != 0)
				{
					// The formatted text is sent through owner.socketWriter, and
					// ConfigureAwait(false) lets the continuation run without the captured
					// context.
					configuredTaskAwaitable = ConfigureAwait2(SendChatMessage(owner.socketWriter, FormatMessage(Module.r<string>(-2108300668), '\u0001', Message, '\u0001')), false);
					awaiter = configuredTaskAwaitable.GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (State = 0);
						pendingAwaiter = awaiter;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
					num = (State = -1);
				}
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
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

		internal static string FormatMessage(string format, object first, object second, object third)
		{
			return string.Format(format, first, second, third);
		}

		internal static Task SendChatMessage(ChatSender sender, string message)
		{
			return sender.SendAsync(message);
		}

		/// <summary>
		/// Wrapper over Task.ConfigureAwait; false means resuming off the captured context.
		/// </summary>
		internal static ConfiguredTaskAwaitable ConfigureAwait2(Task task, bool continueOnCapturedContext)
		{
			return task.ConfigureAwait(continueOnCapturedContext);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct LoadPageStateMachine3 : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ChatEventKind Context;

		public PageLoader Cache;

		public string Key;

		/// <summary>
		/// Holds the pending awaiter while the machine is suspended.
		/// </summary>
		private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;
	}
}

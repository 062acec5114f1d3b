/*
 * Runs a call with a page check and a retry, as a step machine that can pause and resume. It first
 * waits for the owner's pending connection. If the last chat message is more than an hour old, it
 * fetches a page for the pending message, and when that page is null it asks CheckAsyncFlag
 * whether to go on. It then awaits the stored delegate. Format errors give a default result, API
 * errors are logged and rethrown, and refresh-aborted or retryable errors wait 150 ms and hand the
 * same delegate to owner.RunAsync. State marks the await to resume: 0 connect, 1 page load, 2
 * flag, 3 call, 4/6 delays, 5/7 retries, -2 finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public partial class ChatCommandHandler
{
	[StructLayout(LayoutKind.Auto)]
	private partial struct RunAsyncStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ChatCommandHandler Owner;
	}

	private partial struct PageLoadStateMachine<T0> : IAsyncStateMachine
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			ChatCommandHandler owner = Owner;
			T0 result = default(T0);
			try
			{
				bool done = false;
				// States 0 to 2 belong to the page check before the call; any later state skips
				// straight to the call or retry stage.
				if (state <= 2)
				{
					bool checkPage = state == 1 || state == 2;
					if (!checkPage)
					{
						TaskAwaiter<bool> connected;
						if (state == 0)
						{
							connected = boolAwaiter;
							boolAwaiter = default(TaskAwaiter<bool>);
							State = state = -1;
							connected.GetResult();
						}
						else if (owner.connectTask != null)
						{
							// ContinueWith plus Unwrap awaits the connect task on the default
							// scheduler and runs continuations asynchronously. When connectTask is
							// null, nothing is awaited here.
							connected = owner.connectTask.ContinueWith(ExceptionFilterCache<T0>.TaskIdentity ?? (ExceptionFilterCache<T0>.TaskIdentity = new Func<Task<bool>, Task<bool>>(ExceptionFilterCache<T0>.Instance.ReturnBoolTask)), default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, GetDefaultScheduler()).Unwrap().GetAwaiter();
							if (!connected.IsCompleted)
							{
								State = state = 0;
								boolAwaiter = connected;
								Builder.AwaitUnsafeOnCompleted(ref connected, ref this);
								return;
							}
							connected.GetResult();
						}
						// The page check runs only when more than an hour has passed since the
						// last message. For example, a last message at 10:00 means the check runs
						// from just after 11:00.
						checkPage = DateTime.Now > ChatCommandHandler._lastMessageTime.AddHours(1.0);
					}
					if (checkPage)
					{
						try
						{
							TaskAwaiter<bool> flag = default(TaskAwaiter<bool>);
							bool checkFlag;
							if (state == 2)
							{
								flag = boolAwaiter;
								boolAwaiter = default(TaskAwaiter<bool>);
								State = state = -1;
								checkFlag = true;
							}
							else
							{
								ConfiguredTaskAwaitable<ILoadResult>.ConfiguredTaskAwaiter load;
								if (state == 1)
								{
									load = loadResultAwaiter;
									loadResultAwaiter = default(ConfiguredTaskAwaitable<ILoadResult>.ConfiguredTaskAwaiter);
									State = state = -1;
								}
								else
								{
									load = LoadPageAsync(owner._apiClient, owner._pendingMessage).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
									if (!load.IsCompleted)
									{
										State = state = 1;
										loadResultAwaiter = load;
										Builder.AwaitUnsafeOnCompleted(ref load, ref this);
										return;
									}
								}
								// A null load result is the only case that calls CheckAsyncFlag.
								// Otherwise flag stays default and is never read.
								checkFlag = load.GetResult() == null;
								if (checkFlag)
								{
									flag = owner.CheckAsyncFlag(true).GetAwaiter();
									if (!flag.IsCompleted)
									{
										State = state = 2;
										boolAwaiter = flag;
										Builder.AwaitUnsafeOnCompleted(ref flag, ref this);
										return;
									}
								}
							}
							// When the flag check returns false, the call is skipped and the
							// method completes with default(T0).
							if (checkFlag && !flag.GetResult())
							{
								done = true;
							}
						}
						catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
						{
							// Network failures during the page check are logged and do not stop
							// the call below.
							LogException(ex, Module.s<string>(-1377895709));
						}
						catch (AggregateException ex)
						{
							// Walks the exception and its inner exceptions through the cached
							// selector, keeps those the cached predicate accepts, and logs each
							// one. The finally block disposes the enumerator even if logging
							// throws.
							IEnumerator<Exception> enumerator = EnumerableExtensions.FromHierarchy<Exception>(ex, ExceptionFilterCache<T0>.InnerExceptionSelector ?? (ExceptionFilterCache<T0>.InnerExceptionSelector = new Func<Exception, Exception>(ExceptionFilterCache<T0>.Instance.GetInnerException))).Where(ExceptionFilterCache<T0>.IsWebExceptionPredicate ?? (ExceptionFilterCache<T0>.IsWebExceptionPredicate = new Func<Exception, bool>(ExceptionFilterCache<T0>.Instance.IsWebExceptionType))).GetEnumerator();
							try
							{
								while (AdvanceEnumerator(enumerator))
								{
									LogException(enumerator.Current, Module.r<string>(-559818780));
								}
							}
							finally
							{
								if (enumerator != null)
								{
									DisposeResource(enumerator);
								}
							}
						}
					}
				}
				// failureKind records which exception asks for a retry: 1 means refresh aborted, 2
				// means retryable.
				int failureKind = 0;
				object failure = null;
				if (!done && state <= 3)
				{
					try
					{
						ConfiguredTaskAwaitable<T0>.ConfiguredTaskAwaiter call;
						if (state == 3)
						{
							call = resultAwaiter;
							resultAwaiter = default(ConfiguredTaskAwaitable<T0>.ConfiguredTaskAwaiter);
							State = state = -1;
						}
						else
						{
							call = _2JiSmFebct19q4GKY9NourrvQ0N().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
							if (!call.IsCompleted)
							{
								State = state = 3;
								resultAwaiter = call;
								Builder.AwaitUnsafeOnCompleted(ref call, ref this);
								return;
							}
						}
						result = call.GetResult();
						done = true;
					}
					catch (PageFormatException ex)
					{
						LogException(ex, Module.q<string>(1151901762));
						// A malformed page is treated as a finished call with a default result, so
						// no retry follows.
						result = default(T0);
						done = true;
					}
					catch (ApiException2 ex)
					{
						LogException(ex, Module.t<string>(1760577229));
						// The rethrow reaches the outer catch and faults the returned task.
						throw;
					}
					catch (RefreshAbortedException ex)
					{
						failure = ex;
						failureKind = 1;
					}
					catch (RetryableException ex)
					{
						failure = ex;
						failureKind = 2;
					}
				}
				if (!done)
				{
					TaskAwaiter<T0> retry;
					if (state == 5 || state == 7)
					{
						retry = _bAiBl6KG1oYHqngeKTg16Qr03LG;
						_bAiBl6KG1oYHqngeKTg16Qr03LG = default(TaskAwaiter<T0>);
						State = state = -1;
					}
					else
					{
						TaskAwaiter delay;
						int retryState;
						if (state == 4 || state == 6)
						{
							delay = delayAwaiter;
							delayAwaiter = default(TaskAwaiter);
							// Resuming from a delay moves to the matching retry state: 4 becomes 5
							// and 6 becomes 7.
							retryState = state + 1;
							State = state = -1;
						}
						else
						{
							if (failureKind == 1)
							{
								LogMessage(Module.t<string>(1440327579));
								retryState = 5;
							}
							else
							{
								LogException((RetryableException)failure, Module.q<string>(-1285482687));
								retryState = 7;
							}
							// Both retry kinds wait 150 ms before retrying. The state saved is one
							// less than the retry state, so 4 or 6.
							delay = GetTaskAwaiter(DelayAsync(150));
							if (!delay.IsCompleted)
							{
								State = state = retryState - 1;
								delayAwaiter = delay;
								Builder.AwaitUnsafeOnCompleted(ref delay, ref this);
								return;
							}
						}
						delay.GetResult();
						// The retry goes back through owner.RunAsync with the same delegate, so
						// any further retries are handled there, not in this machine.
						retry = owner.RunAsync<T0>(_2JiSmFebct19q4GKY9NourrvQ0N).GetAwaiter();
						if (!retry.IsCompleted)
						{
							State = state = retryState;
							_bAiBl6KG1oYHqngeKTg16Qr03LG = retry;
							Builder.AwaitUnsafeOnCompleted(ref retry, ref this);
							return;
						}
					}
					result = retry.GetResult();
				}
			}
			catch (Exception ex)
			{
				// Any unhandled exception, including a rethrown API error or a failure in the
				// retry, faults the task and marks the machine finished.
				State = -2;
				Builder.SetException(ex);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			// Hands the boxed copy of the machine to the builder, so later resumptions run on that
			// copy.
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// The small wrappers below forward to the platform, Serilog and the API client. MoveNext
		/// uses them for scheduling, page fetching, logging, enumeration and delays.
		/// </summary>
		internal static TaskScheduler GetDefaultScheduler()
		{
			return TaskScheduler.Default;
		}

		internal static Task<ILoadResult> LoadPageAsync(ApiClient client, AlternateTextSource source)
		{
			return client.FetchPageAsync(source);
		}

		internal static void LogException(Exception exception, string message)
		{
			Serilog.Log.Error(exception, message);
		}

		internal static bool AdvanceEnumerator(System.Collections.IEnumerator enumerator)
		{
			return enumerator.MoveNext();
		}

		internal static void DisposeResource(IDisposable resource)
		{
			resource.Dispose();
		}

		internal static void LogMessage(string message)
		{
			// Logs at error level with no exception attached. It is used for the refresh-aborted
			// retry message.
			Serilog.Log.Error(message);
		}

		internal static Task DelayAsync(int milliseconds)
		{
			return Task.Delay(milliseconds);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}
}

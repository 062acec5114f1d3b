/*
 * Runs an asynchronous load of a T0 value for SpeechEventHandler as a hand-written async state
 * machine. It first waits on the owner's _GmrO5VUmdWWochGcZmKj0fHhV6c task if one is set. Then,
 * when lastActivity is more than an hour old, it fetches through the owner's request and buffer
 * and calls _9o4DEYMSecuKjgIQTzsDUV4biLf(true) if the fetch returns null. Next it runs Factory,
 * and on a TransientFault or OperationFault it waits 150 ms and passes the whole call to
 * owner.ExecuteAsync. State records which await is pending, so a resumed MoveNext skips the
 * finished stages and reads the matching awaiter field.
 */
using System;
using System.Collections;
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
using Serilog;

public partial class SpeechEventHandler
{
	private partial struct LoadStateMachine<T0> : IAsyncStateMachine
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			// Negative State means a fresh run through every stage, 0 to 7 name the await being
			// resumed, and -2 marks completion.
			int state = State;
			SpeechEventHandler owner = Owner;
			T0 result = default(T0);
			try
			{
				bool finished = false;

				// Resuming at states 1 to 7 skips this block, because the pending task has already
				// been awaited once.
				if (state == 0 || (state < 0 && owner._GmrO5VUmdWWochGcZmKj0fHhV6c != null))
				{
					TaskAwaiter<bool> pendingAwaiter;
					if (state == 0)
					{
						pendingAwaiter = boolAwaiter;
						boolAwaiter = default(TaskAwaiter<bool>);
						State = state = -1;
					}
					else
					{
						// The continuation runs on the default pool scheduler with asynchronous
						// continuations, and its bool result is thrown away.
						pendingAwaiter = owner._GmrO5VUmdWWochGcZmKj0fHhV6c.ContinueWith<Task<bool>>(ExceptionFilterCache<T0>.Instance.PassThroughBoolTask, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, GetDefaultScheduler()).Unwrap().GetAwaiter();
						if (!pendingAwaiter.IsCompleted)
						{
							State = state = 0;
							boolAwaiter = pendingAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref pendingAwaiter, ref this);
							return;
						}
					}
					pendingAwaiter.GetResult();
				}

				// For example, a fresh call when lastActivity is 61 minutes old enters this stage,
				// and at 59 minutes it goes straight to Factory.
				if (state == 1 || state == 2 || (state < 0 && DateTime.Now > lastActivity.AddHours(1.0)))
				{
					try
					{
						bool needsRefresh = state == 2;
						if (!needsRefresh)
						{
							ConfiguredTaskAwaitable<ConfiguredTaskSource>.ConfiguredTaskAwaiter fetchAwaiter;
							if (state == 1)
							{
								fetchAwaiter = configuredSourceAwaiter;
								configuredSourceAwaiter = default(ConfiguredTaskAwaitable<ConfiguredTaskSource>.ConfiguredTaskAwaiter);
								State = state = -1;
							}
							else
							{
								fetchAwaiter = FetchAsync(owner.request, owner.buffer).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
								if (!fetchAwaiter.IsCompleted)
								{
									State = state = 1;
									configuredSourceAwaiter = fetchAwaiter;
									Builder.AwaitUnsafeOnCompleted(ref fetchAwaiter, ref this);
									return;
								}
							}
							// A null fetch result is the only thing that triggers the refresh
							// call.
							needsRefresh = fetchAwaiter.GetResult() == null;
						}
						if (needsRefresh)
						{
							TaskAwaiter<bool> refreshAwaiter;
							if (state == 2)
							{
								refreshAwaiter = boolAwaiter;
								boolAwaiter = default(TaskAwaiter<bool>);
								State = state = -1;
							}
							else
							{
								refreshAwaiter = owner._9o4DEYMSecuKjgIQTzsDUV4biLf(true).GetAwaiter();
								if (!refreshAwaiter.IsCompleted)
								{
									State = state = 2;
									boolAwaiter = refreshAwaiter;
									Builder.AwaitUnsafeOnCompleted(ref refreshAwaiter, ref this);
									return;
								}
							}
							// A false refresh ends the call with default(T0), skipping Factory and
							// any retry.
							if (!refreshAwaiter.GetResult())
							{
								result = default(T0);
								finished = true;
							}
						}
					}
					catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
					{
						// Network errors from the fetch or the refresh are logged and swallowed,
						// so the call still goes on to Factory.
						LogError(ex, Module.q<string>(1030945057));
					}
					catch (AggregateException aggregate)
					{
						// Only inner exceptions that pass IsWebException are logged, but the
						// aggregate is swallowed either way.
						IEnumerator<Exception> enumerator = ExceptionFlattener._3Znsx6c3ioNPUvP0n3CQAjwgAGD<Exception>(aggregate, ExceptionFilterCache<T0>.Instance.SelectInnerException).Where(ExceptionFilterCache<T0>.Instance.IsWebException).GetEnumerator();
						try
						{
							while (AdvanceEnumerator(enumerator))
							{
								LogError(enumerator.Current, Module.p<string>(1664950158));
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

				// These are reset on every MoveNext, so resuming at states 4 to 7 does not log the
				// fault a second time.
				int faultKind = 0;
				OperationFault fault = null;
				// Factory runs only on a fresh pass or when resuming its own await at state 3.
				if (!finished && (state < 0 || state == 3))
				{
					try
					{
						ConfiguredTaskAwaitable<T0>.ConfiguredTaskAwaiter factoryAwaiter;
						if (state == 3)
						{
							factoryAwaiter = _lafrmZd0Go0xae0hEpY10V6WpAh;
							_lafrmZd0Go0xae0hEpY10V6WpAh = default(ConfiguredTaskAwaitable<T0>.ConfiguredTaskAwaiter);
							State = state = -1;
						}
						else
						{
							factoryAwaiter = Factory().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
							if (!factoryAwaiter.IsCompleted)
							{
								State = state = 3;
								_lafrmZd0Go0xae0hEpY10V6WpAh = factoryAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref factoryAwaiter, ref this);
								return;
							}
						}
						result = factoryAwaiter.GetResult();
						finished = true;
					}
					catch (_U32Vcui4ajz5EA9QkiLcun1xhwn ex)
					{
						// This exception type ends the call with default(T0) and no retry.
						LogError(ex, Module.t<string>(-416399738));
						result = default(T0);
						finished = true;
					}
					catch (FatalFault ex)
					{
						LogError(ex, Module.t<string>(1115260796));
						// Rethrowing reaches the outer catch, which faults the returned task.
						throw;
					}
					catch (TransientFault)
					{
						faultKind = 1;
					}
					catch (OperationFault ex)
					{
						fault = ex;
						faultKind = 2;
					}
				}

				if (!finished)
				{
					int delayState;
					int retryState;
					// A TransientFault uses states 4 and 5. On resume, the state itself picks the
					// pair: at state 6, faultKind is 0, so the 6/7 pair is used.
					if (faultKind == 1 || state == 4 || state == 5)
					{
						delayState = 4;
						retryState = 5;
					}
					else
					{
						delayState = 6;
						retryState = 7;
					}

					if (faultKind == 1)
					{
						LogMessage(Module.t<string>(-1432632142));
					}
					else if (faultKind == 2)
					{
						LogError(fault, Module.t<string>(-319770713));
					}

					// Resuming at the retry state skips the 150 ms delay, which has already run.
					if (state != retryState)
					{
						TaskAwaiter delayAwaiter;
						if (state == delayState)
						{
							delayAwaiter = voidAwaiter;
							voidAwaiter = default(TaskAwaiter);
							State = state = -1;
						}
						else
						{
							delayAwaiter = GetTaskAwaiter(CreateDelay(150));
							if (!delayAwaiter.IsCompleted)
							{
								State = state = delayState;
								voidAwaiter = delayAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref delayAwaiter, ref this);
								return;
							}
						}
						delayAwaiter.GetResult();
					}

					TaskAwaiter<T0> retryAwaiter;
					if (state == retryState)
					{
						retryAwaiter = _0WgCf0VJcN6vpJE7nIzEufizNSCA;
						_0WgCf0VJcN6vpJE7nIzEufizNSCA = default(TaskAwaiter<T0>);
						State = state = -1;
					}
					else
					{
						// The retry's outcome, including any exception it throws, becomes this
						// call's outcome.
						retryAwaiter = owner.ExecuteAsync<T0>(Factory).GetAwaiter();
						if (!retryAwaiter.IsCompleted)
						{
							State = state = retryState;
							_0WgCf0VJcN6vpJE7nIzEufizNSCA = retryAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref retryAwaiter, ref this);
							return;
						}
					}
					result = retryAwaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				// Setting -2 before completing the builder marks the machine as finished.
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

		internal static TaskScheduler GetDefaultScheduler()
		{
			// This makes the continuation above run on the thread pool scheduler, not the caller's
			// current scheduler.
			return TaskScheduler.Default;
		}

		internal static Task<ConfiguredTaskSource> FetchAsync(AuthApiClient client, Channel2 channel)
		{
			return client._i75dr9uqLujgx22akntB44GVnXD(channel);
		}

		internal static void LogError(Exception exception, string message)
		{
			Log.Error(exception, message);
		}

		internal static bool AdvanceEnumerator(IEnumerator enumerator)
		{
			return enumerator.MoveNext();
		}

		internal static void DisposeResource(IDisposable resource)
		{
			resource.Dispose();
		}

		internal static void LogMessage(string message)
		{
			// This writes at Error level with no exception attached.
			Log.Error(message);
		}

		internal static Task CreateDelay(int milliseconds)
		{
			return Task.Delay(milliseconds);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct MonitorStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// The layout matches LoadStateMachine, with State selecting the resume point and Builder
		/// completing the task.
		/// </summary>
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public SpeechEventHandler Owner;
	}
}

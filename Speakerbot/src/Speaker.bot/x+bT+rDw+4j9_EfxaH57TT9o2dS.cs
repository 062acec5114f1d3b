/*
 * Five async void state machines of ChatCommandHandler drive its timer callbacks and connection
 * setup. Three share one pattern: unless the handler is disposed, they detach a handler from one
 * of its timers, double that timer's interval up to a two-minute cap, then await a follow-up task.
 * A fourth awaits a boolean check and, when it is false, restarts _reconnectTimer at one minute.
 * The fifth raises the started event, awaits a page fetch for the current session key and then
 * sets the heartbeat interval to two seconds. Each machine uses state 0 while suspended at its
 * single await, -1 after resuming and -2 once finished, and hands any exception to its builder.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using Serilog;

public partial class ChatCommandHandler
{
	/// <summary>
	/// Backs off heartbeatTimer, then waits for ProcessMessagesAsync.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct HeartbeatElapsedStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// 0 means suspended at the await; -2 means finished; any other value takes the first-entry
		/// path.
		/// </summary>
		public int state;

		public AsyncVoidMethodBuilder builder;

		public ChatCommandHandler owner;

		/// <summary>
		/// Keeps the pending awaiter across a suspension; it is cleared on resume so the struct no
		/// longer references the finished task.
		/// </summary>
		private TaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter awaiter;
			int num = state;
			ChatCommandHandler x = owner;
			try
			{
				if (num == 0)
				{
					awaiter = this.awaiter;
					this.awaiter = default(TaskAwaiter);
					num = (state = -1);
					// Rethrows any exception from the awaited task into the catch below.
					awaiter.GetResult();
				}
				else if (!x.isDisposed)
				{
					// Skipped once the handler is disposed, so the method then completes without
					// touching the timer.
					Log.Debug(c.م(-560538255));
					// Nothing in this method re-attaches OnHeartbeatElapsed.
					x.heartbeatTimer.Elapsed -= x.OnHeartbeatElapsed;
					// Example: 45000 ms becomes 90000; doubling again gives 180000, which is above
					// 120000 and is clamped to 120000, where it then stays.
					x.heartbeatTimer.Interval *= 2.0;
					if (x.heartbeatTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
					{
						x.heartbeatTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
					}
					awaiter = x.ProcessMessagesAsync().GetAwaiter();
					// An already completed task is read synchronously without suspending.
					if (!awaiter.IsCompleted)
					{
						num = (state = 0);
						this.awaiter = awaiter;
						// Passing this by ref lets the builder box the struct and call MoveNext
						// again when the task finishes, re-entering with state 0.
						builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
					awaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				// For an async void method the builder rethrows the exception on the captured
				// context instead of storing it in a task.
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Applies the same back-off to timeoutTimer, detaching OnHeartbeatElapsed2 and awaiting
	/// RunTimeoutCheckAsync.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ExpiryRetryStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncVoidMethodBuilder builder;

		public ChatCommandHandler owner;

		private TaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter awaiter;
			int num = state;
			ChatCommandHandler x = owner;
			try
			{
				if (num == 0)
				{
					awaiter = this.awaiter;
					this.awaiter = default(TaskAwaiter);
					num = (state = -1);
					awaiter.GetResult();
				}
				else if (!x.isDisposed)
				{
					Log.Debug(c.م(-1680954271));
					x.timeoutTimer.Elapsed -= x.OnHeartbeatElapsed2;
					x.timeoutTimer.Interval *= 2.0;
					// Same 120000 ms cap as the heartbeat back-off.
					if (x.timeoutTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
					{
						x.timeoutTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
					}
					awaiter = x.RunTimeoutCheckAsync().GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (state = 0);
						this.awaiter = awaiter;
						builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
					awaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Applies the same back-off to reconnectTimer, detaching OnReconnectElapsed and awaiting
	/// CheckTimeoutAsync.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct IntervalAdjustStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncVoidMethodBuilder builder;

		public ChatCommandHandler owner;

		private TaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter awaiter;
			int num = state;
			ChatCommandHandler x = owner;
			try
			{
				if (num == 0)
				{
					awaiter = this.awaiter;
					this.awaiter = default(TaskAwaiter);
					num = (state = -1);
					awaiter.GetResult();
				}
				else if (!x.isDisposed)
				{
					Log.Debug(c.ء(-418260290));
					x.reconnectTimer.Elapsed -= x.OnReconnectElapsed;
					x.reconnectTimer.Interval *= 2.0;
					if (x.reconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
					{
						x.reconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
					}
					awaiter = x.CheckTimeoutAsync().GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (state = 0);
						this.awaiter = awaiter;
						builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
					awaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Awaits CheckAsyncFlag(true) and acts only on a false result. Unlike the three back-off
	/// machines, it has no disposal check.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct PingTimerElapsedStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncVoidMethodBuilder builder;

		public ChatCommandHandler owner;

		private TaskAwaiter<bool> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter<bool> awaiter;
			int num = state;
			ChatCommandHandler x = owner;
			try
			{
				// On first entry the check starts; a task that is already complete falls straight
				// through to the result test.
				if (num != 0)
				{
					awaiter = x.CheckAsyncFlag(true).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (state = 0);
						this.awaiter = awaiter;
						builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = this.awaiter;
					this.awaiter = default(TaskAwaiter<bool>);
					num = (state = -1);
				}
				if (!awaiter.GetResult())
				{
					// On false, _reconnectTimer, a separate field from reconnectTimer, is set to
					// 60000 ms and started. On true nothing changes.
					x._reconnectTimer.Interval = TimeSpan.FromMinutes(1.0).TotalMilliseconds;
					x._reconnectTimer.Start();
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Raises the started event, then fetches a page for the current session.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ConnectionChangedStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncVoidMethodBuilder builder;

		public ChatCommandHandler owner;

		private TaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter awaiter;
			int num = state;
			ChatCommandHandler x = owner;
			try
			{
				if (num != 0)
				{
					// Raised only when subscribers exist, and before the fetch begins.
					x.startedHandler?.Invoke(x, EventArgs.Empty);
					// GetKey runs before the await, so a null CurrentSession throws here and the
					// exception goes to the builder.
					awaiter = x._socketEvents.FetchPageAsync(x.CurrentSession.GetKey()).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						num = (state = 0);
						this.awaiter = awaiter;
						builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = this.awaiter;
					this.awaiter = default(TaskAwaiter);
					num = (state = -1);
				}
				awaiter.GetResult();
				// The 2000 ms interval and the information log happen only after the fetch
				// completes without error.
				x.heartbeatTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
				Log.Information(c.ر(263850145));
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}
}

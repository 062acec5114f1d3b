using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public partial class PageLoader
{
	private partial struct ReconnectStateMachine : IAsyncStateMachine
	{
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			PageLoader parent = Parent;
			try
			{
				TaskAwaiter taskAwaiter;
				if (state == -1)
				{
					parent.isConnected = Flag;
					if (parent.retryTimer != null)
					{
						parent.retryTimer.Elapsed -= parent.OnRetryTimerElapsed;
						parent.retryTimer.Stop();
						parent.retryTimer.Dispose();
						parent.retryTimer = null;
					}
				}
				if (state == 0 || (state == -1 && parent.clientSocket.IsReady()))
				{
					if (state == 0)
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = state = -1;
					}
					else
					{
						taskAwaiter = parent.CloseAsync(Flag).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 0;
							awaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
				if (state == 1 || (state == -1 && parent.diagnosticsSink.IsRunning()))
				{
					if (state == 1)
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = state = -1;
					}
					else
					{
						taskAwaiter = parent.RefreshAsync(Flag).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 1;
							awaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
				if (state == 2 || (state == -1 && parent.hubConnection.IsEnabled()))
				{
					if (state == 2)
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = state = -1;
					}
					else
					{
						taskAwaiter = parent.StartAsync(Flag).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 2;
							awaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
				parent.isReconnecting = false;
				parent.options = null;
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
	}

	private struct LogAndNotifyStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public PageLoader Parent;

		private ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter configuredAwaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			PageLoader parent = Parent;
			try
			{
				ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter taskAwaiter;
				if (state == 0 || parent.diagnosticsSink.IsRunning())
				{
					if (state == 0)
					{
						taskAwaiter = configuredAwaiter;
						configuredAwaiter = default(ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter);
						State = state = -1;
					}
					else
					{
						Log.Information(Module.s<string>(4680106));
						EventHandler handler = parent.Reconnecting;
						if (handler != null)
						{
							handler(parent, EventArgs.Empty);
						}
						taskAwaiter = parent.diagnosticsSink.RunAsync().ConfigureAwait(false).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 0;
							configuredAwaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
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
	}

	private struct RefreshStateMachine2 : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public PageLoader Parent;

		public bool Flag;

		void IAsyncStateMachine.MoveNext()
		{
			PageLoader parent = Parent;
			try
			{
				if (parent.idleTimer.Enabled)
				{
					parent.idleTimer.Elapsed -= parent.OnRetryTimerElapsedAsync;
					parent.idleTimer.Stop();
				}
				if (Flag)
				{
					parent.idleTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
				}
				if (parent.diagnosticsSink.IsRunning())
				{
					parent.isPersistent = Flag;
					parent.diagnosticsSink.Reset();
				}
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
	}

	private struct CancellableRunStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public PageLoader Parent;

		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			PageLoader parent = Parent;
			try
			{
				TaskAwaiter taskAwaiter;
				if (state == -1)
				{
					parent.cancellationSource = new CancellationTokenSource();
					Task.Run(new Func<Task>(parent.ProcessQueueAsync));
				}
				if (state == 0 || state == -1)
				{
					if (state == 0)
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = state = -1;
					}
					else
					{
						taskAwaiter = parent.ReceiveAsync(parent.cancellationSource.Token).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 0;
							awaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
				if (state == 1 || state == -1)
				{
					if (state == 1)
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						State = state = -1;
					}
					else
					{
						taskAwaiter = parent.DisconnectAsync(parent.cancellationSource.Token).GetAwaiter();
						if (!taskAwaiter.IsCompleted)
						{
							State = state = 1;
							awaiter = taskAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
					}
					taskAwaiter.GetResult();
				}
				if (state == 2)
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					State = state = -1;
				}
				else
				{
					taskAwaiter = parent.ConnectAsync(parent.cancellationSource.Token).GetAwaiter();
					if (!taskAwaiter.IsCompleted)
					{
						State = state = 2;
						awaiter = taskAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
				}
				taskAwaiter.GetResult();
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
	}
}

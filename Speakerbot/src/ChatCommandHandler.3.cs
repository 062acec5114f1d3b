/*
 * Keeps a secondary socket alive and sequences the handler's background work: a timeout check
 * raises pongReceived and rechecks the socket only when it is not running, a restart stops the
 * reconnect timer and may shorten its interval, and a runner starts the tasks under one shared
 * cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public partial class ChatCommandHandler
{
	private async Task CheckTimeoutAsync()
	{
		if (_secondarySocket.IsRunning())
		{
			return;
		}
		Log.Information(Module.p<string>(-585273039));
		// Copying the event to a local keeps a handler removed after the null check from causing a
		// null call.
		EventHandler eventHandler = pongReceived;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
		await _secondarySocket.CheckAsync().ConfigureAwait(false);
	}

	private async Task RestartSecondaryAsync(bool enableRequested)
	{
		if (reconnectTimer.Enabled)
		{
			reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			reconnectTimer.Stop();
		}
		if (enableRequested)
		{
			// Two seconds gives an Interval of 2000 milliseconds.
			TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
			reconnectTimer.Interval = timeSpan.TotalMilliseconds;
		}
		if (_secondarySocket.IsRunning())
		{
			isReconnecting = enableRequested;
			_secondarySocket.Start();
		}
	}

	private async Task RunTasksAsync()
	{
		// A fresh source per run; every task below receives its token.
		cancellationSource = new CancellationTokenSource();
		Func<Task> function = new Func<Task>(InitializeAsync);
		Task.Run(function);
		List<Task> enumerable = new List<Task>(3)
		{
			FlushAsync(cancellationSource.Token),
			ReceiveAsync(cancellationSource.Token),
			SubscribeAsync(cancellationSource.Token)
		};
		// Flush, receive and subscribe run together, and processing begins only after all three
		// complete.
		await Task.WhenAll(enumerable);
		await ProcessAsync(cancellationSource.Token);
		await PingAsync(cancellationSource.Token);
		await ShutdownAsync(cancellationSource.Token);
	}
}

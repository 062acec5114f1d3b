/*
 * Part of PageLoader that tears down its timers and connections, reports a lost connection, resets
 * the reconnect timer and runs the session steps, all sharing the timer fields, target, isRunning
 * and the cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public partial class PageLoader
{
	private async Task StopAsync(bool disposing)
	{
		isDisposed = disposing;
		// The handler is detached before Stop and Dispose, and the field is nulled so a second
		// call skips this block.
		if (keepAliveTimer != null)
		{
			keepAliveTimer.Elapsed -= OnKeepAliveElapsed;
			keepAliveTimer.Stop();
			keepAliveTimer.Dispose();
			keepAliveTimer = null;
		}
		// Each teardown step runs only when its component reports pending work, readiness or a
		// connection.
		if (socketWriter.HasPendingWork())
		{
			await ShutdownAsync(disposing);
		}
		if (target.IsReady())
		{
			await RestartAsync(disposing);
		}
		if (chatClient.IsConnected())
		{
			await ResetAsync(disposing);
		}
		isRunning = false;
		options = null;
	}

	private async Task NotifyConnectionLostAsync()
	{
		// ConnectionLost is raised only when the target is not ready; the target's check is then
		// awaited.
		if (target.IsReady())
		{
			return;
		}
		Log.Information("LogComponent.SetPath - 5");
		ConnectionLost?.Invoke(this, EventArgs.Empty);
		await target.CheckAsync().ConfigureAwait(continueOnCapturedContext: false);
	}

	private async Task RestartReconnectTimerAsync(bool retry)
	{
		if (reconnectTimer.Enabled)
		{
			reconnectTimer.Elapsed -= OnReconnectElapsedAsync;
			reconnectTimer.Stop();
		}
		if (retry)
		{
			// With retry, the interval becomes 2.0 s, which is 2000 ms.
			TimeSpan interval = TimeSpan.FromSeconds(2.0);
			reconnectTimer.Interval = interval.TotalMilliseconds;
		}
		if (target.IsReady())
		{
			isRetrying = retry;
			target.Release();
		}
	}

	private async Task RunAsync()
	{
		cancellationSource = new CancellationTokenSource();
		// The worker is not awaited; ping, receive and disconnect then run in turn on the same
		// token.
		_ = Task.Run(() => RunWorkerAsync());
		await PingAsync(cancellationSource.Token);
		await ReceiveAsync(cancellationSource.Token);
		await DisconnectAsync(cancellationSource.Token);
	}
}

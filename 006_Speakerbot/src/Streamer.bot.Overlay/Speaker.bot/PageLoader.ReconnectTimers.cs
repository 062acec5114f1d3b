using System;
using System.Timers;
using Serilog;

public partial class PageLoader
{
	private async void OnCheckTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (isConnected)
		{
			return;
		}
		Serilog.Log.Debug(Module.q<string>(-948225028));
		checkTimer.Elapsed -= OnCheckTimerElapsedAsync;
		checkTimer.Interval *= 2.0;
		if (checkTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			checkTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await ShutdownAsync();
	}

	private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		if (isConnected)
		{
			return;
		}
		Serilog.Log.Debug(Module.t<string>(-204045796));
		heartbeatTimer.Elapsed -= OnTimerElapsed;
		heartbeatTimer.Interval *= 2.0;
		if (heartbeatTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			heartbeatTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await ResetAsync();
	}

	private async void OnRetryTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (isConnected)
		{
			return;
		}
		Serilog.Log.Debug(Module.t<string>(608749132));
		idleTimer.Elapsed -= OnRetryTimerElapsedAsync;
		idleTimer.Interval *= 2.0;
		if (idleTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			idleTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await PingAsync();
	}

	private async void OnPollTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (!await RefreshAsync(true))
		{
			_pollTimer.Interval = TimeSpan.FromMinutes(1.0).TotalMilliseconds;
			_pollTimer.Start();
		}
	}

	private async void OnSessionClosedAsync(object sender, EventArgs e)
	{
		SessionClosed?.Invoke(this, EventArgs.Empty);
		await clientSocket.JoinAsync(_account.Name);
		checkTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		Serilog.Log.Information(Module.q<string>(410638997));
	}
}

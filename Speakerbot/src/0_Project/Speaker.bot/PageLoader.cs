/*
 * Timer callbacks for this partial class: unless it is disposed, each may detach itself and double
 * its timer's interval, then sends a heartbeat, polls or stops. A check callback re-arms its timer
 * for one minute after a failed check, and rejoin joins the channel and resets the heartbeat.
 */
using System;
using System.Timers;

using Serilog;

public partial class PageLoader
{
	private async void OnHeartbeatElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (!isDisposed)
		{
			Log.Debug("stoping sender");

			// Interval is in milliseconds, so the limit is 120000; e.g. 60000 doubles to 120000
			// and this handler is removed from the timer.
			if (heartbeatTimer.Interval <= TimeSpan.FromMinutes(2.0).TotalMilliseconds)
			{
				heartbeatTimer.Elapsed -= OnHeartbeatElapsedAsync;
				heartbeatTimer.Interval *= 2.0;
			}

			await SendHeartbeatAsync();
		}
	}

	private async void OnTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (!isDisposed)
		{
			Log.Debug("[unreadable]");

			if (pollTimer.Interval <= TimeSpan.FromMinutes(2.0).TotalMilliseconds)
			{
				pollTimer.Elapsed -= OnTimerElapsedAsync;
				pollTimer.Interval *= 2.0;
			}

			await PollAsync();
		}
	}

	private async void OnReconnectElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (!isDisposed)
		{
			Log.Debug("[unreadable]");

			if (reconnectTimer.Interval <= TimeSpan.FromMinutes(2.0).TotalMilliseconds)
			{
				reconnectTimer.Elapsed -= OnReconnectElapsedAsync;
				reconnectTimer.Interval *= 2.0;
			}

			await StopAsync();
		}
	}

	private async void OnCheckElapsedAsync(object sender, ElapsedEventArgs e)
	{
		// On a false result the timer restarts at one minute; on true it is left alone.
		if (!await CheckAsync(true))
		{
			TimeSpan timeSpan = TimeSpan.FromMinutes(1.0);
			checkTimer.Interval = timeSpan.TotalMilliseconds;

			checkTimer.Start();
		}
	}

	private async void RejoinAsync()
	{
		// Joining is raised before the join is awaited.
		Joining?.Invoke(this, EventArgs.Empty);

		await socketWriter.JoinAsync(messageSource.GetChannelName());

		TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
		// Heartbeat interval is reset to 2000 ms after the join completes.
		heartbeatTimer.Interval = timeSpan.TotalMilliseconds;

		Log.Information("stoping joiner");
	}
}

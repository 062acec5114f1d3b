/*
 * Stops a speech session's timers and connections, and brings a stopped channel back.
 * ShutdownAsync detaches and disposes the ping timer, then runs the session, flush and disconnect
 * steps only for parts still live, and finally clears readiness and the buffer.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public partial class SpeechEventHandler
{
	private async Task ShutdownAsync(bool forced)
	{
		isClosed = forced;
		if (pingTimer != null)
		{
			pingTimer.Elapsed -= OnPingTimerElapsed;
			pingTimer.Stop();
			pingTimer.Dispose();
			pingTimer = null;
		}
		if (logger.IsValid())
		{
			await RunSessionAsync(forced);
		}
		if (channel.IsRunning())
		{
			await FlushAsync(forced);
		}
		if (eventStream.IsReady())
		{
			await DisconnectAsync(forced);
		}
		IsReady = false;
		buffer = null;
	}

	private async Task EnsureChannelAsync()
	{
		if (!channel.IsRunning())
		{
			Log.Information(Module.p<string>(1486610228));
			// Subscribers hear of the closure before the channel is checked again.
			closedHandler?.Invoke(this, EventArgs.Empty);
			await channel.CheckAsync().ConfigureAwait(false);
		}
	}

	private async Task FlushAsync(bool enable)
	{
		if (secondaryTimer.Enabled)
		{
			secondaryTimer.Elapsed -= OnSecondaryElapsedAsync;
			secondaryTimer.Stop();
		}
		if (enable)
		{
			// Only a forced flush sets the interval, to 2000 ms, and this method never restarts
			// the timer.
			secondaryTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		}
		if (channel.IsRunning())
		{
			isSuspended = enable;
			channel.ResetState();
		}
	}
}

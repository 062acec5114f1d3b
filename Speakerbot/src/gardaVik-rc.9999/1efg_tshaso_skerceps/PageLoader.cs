using System;
using System.Net.WebSockets;
using System.Threading;
using System.Timers;
using Serilog;

public partial class PageLoader
{
	public event EventHandler<ReconnectingEventArgs> Reconnecting
	{
		add
		{
			EventHandler<ReconnectingEventArgs> current = reconnectingEvent;
			EventHandler<ReconnectingEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ReconnectingEventArgs> combined = (EventHandler<ReconnectingEventArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref reconnectingEvent, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ReconnectingEventArgs> current = reconnectingEvent;
			EventHandler<ReconnectingEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ReconnectingEventArgs> reduced = (EventHandler<ReconnectingEventArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref reconnectingEvent, reduced, previous);
			}
			while (current != previous);
		}
	}

	public void StartHeartbeat()
	{
		if (heartbeatTimer.Enabled)
		{
			heartbeatTimer.Elapsed -= OnHeartbeatElapsedAsync;
			heartbeatTimer.Stop();
		}
	}

	public void StartReconnectTimer()
	{
		if (reconnectTimer.Enabled)
		{
			reconnectTimer.Elapsed -= OnReconnectElapsedAsync;
			reconnectTimer.Stop();
		}
	}

	public void StartTimeoutTimer()
	{
		if (timeoutTimer.Enabled)
		{
			timeoutTimer.Elapsed -= OnTimerElapsedAsync;
			timeoutTimer.Stop();
		}
	}

	private void ScheduleRetry(object sender, EventArgs e)
	{
		Log.Debug("");
		reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
		retryDelayHandler?.Invoke(this, EventArgs.Empty);
	}

	private void RaiseReconnecting(object sender, WebSocketCloseStatus status)
	{
		reconnectingEvent?.Invoke(this, new ReconnectingEventArgs
		{
			IsFirstAttempt = !isRetrying,
			DelaySeconds = (int)TimeSpan.FromMilliseconds(reconnectTimer.Interval).TotalSeconds
		});
		Log.Debug("");
		if (isDisposed)
		{
			return;
		}
		if (isRetrying)
		{
			return;
		}
		if (reconnectTimer.Enabled)
		{
			reconnectTimer.Elapsed -= OnReconnectElapsedAsync;
			reconnectTimer.Stop();
		}
		reconnectTimer.Elapsed += OnReconnectElapsedAsync;
		reconnectTimer.Start();
	}

	private void CloseSocket(object sender, EventArgs e)
	{
		Log.Information("");
		socketClient.Unsubscribe(page.Topic);
		socketClient.StopListening(page.Topic);
		socketClient.Leave(options.ChannelId);
	}
}

using System;
using System.Timers;
using Serilog;

public partial class PageLoader
{
	private async void OnChatReconnectTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (isChatStopped)
		{
			return;
		}
		Serilog.Log.Debug(Module.q<string>(-948225028));
		chatReconnectTimer.Elapsed -= OnChatReconnectTimerElapsedAsync;
		chatReconnectTimer.Interval *= 2.0;
		if (chatReconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			chatReconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await ConnectChatAsync();
	}

	private async void OnEventSubReconnectTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (isChatStopped)
		{
			return;
		}
		Serilog.Log.Debug(Module.t<string>(-204045796));
		eventSubReconnectTimer.Elapsed -= OnEventSubReconnectTimerElapsedAsync;
		eventSubReconnectTimer.Interval *= 2.0;
		if (eventSubReconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			eventSubReconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await ConnectEventSubAsync();
	}

	private async void OnPubSubReconnectTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (isChatStopped)
		{
			return;
		}
		Serilog.Log.Debug(Module.t<string>(608749132));
		pubSubReconnectTimer.Elapsed -= OnPubSubReconnectTimerElapsedAsync;
		pubSubReconnectTimer.Interval *= 2.0;
		if (pubSubReconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			pubSubReconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
		}
		await ConnectPubSubAsync();
	}

	private async void OnTokenRefreshTimerElapsedAsync(object sender, ElapsedEventArgs e)
	{
		if (!await RefreshAsync(true))
		{
			_tokenRefreshTimer.Interval = TimeSpan.FromMinutes(1.0).TotalMilliseconds;
			_tokenRefreshTimer.Start();
		}
	}

	private async void OnChatConnectedAsync(object sender, EventArgs e)
	{
		ChatConnected?.Invoke(this, EventArgs.Empty);
		await clientSocket.JoinAsync(_account.Name);
		chatReconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		Serilog.Log.Information(Module.q<string>(410638997));
	}
}

/*
 * Loads page options through the API client and reports the outcome through events, and also stops
 * the heartbeat and poll timers and reacts when the writer or chat client gate is closed. The
 * options field set by a successful load is read later by DisconnectWriterAsync for its key.
 */
using System;
using System.Threading.Tasks;

using Serilog;

public partial class PageLoader
{
	/// <summary>
	/// Returns true only when options are non-null and pass TryLoadPage. Every failure path clears
	/// the session, and API or timeout exceptions are logged, not rethrown.
	/// </summary>
	private async Task<bool> TryLoadPageAsync()
	{
		string message = null;
		try
		{
			options = await apiClient.LoadPageAsync(requiredScopes, true, null);
			if (options == null)
			{
				ClearSession();
				LogMessage?.Invoke(this, new ChatMessage(Module.s<string>(1805482667), Module.p<string>(1551136117), true));
				return false;
			}
			// The message is filled by ref and becomes the logged text on rejection.
			if (!apiClient.TryLoadPage(options, ref message, requiredScopes))
			{
				ClearSession();
				LogMessage?.Invoke(this, new ChatMessage(Module.p<string>(-1819178550), message, true));
				return false;
			}
			PageLoaded?.Invoke(this, options);
			return true;
		}
		catch (ApiRequestException ex)
		{
			LogMessage?.Invoke(this, new ChatMessage(Module.q<string>(-1974918475), ex.Message, true));
		}
		catch (TimeoutException ex2)
		{
			LogMessage?.Invoke(this, new ChatMessage(Module.q<string>(-1974918475), ex2.Message, true));
		}
		ClearSession();
		return false;
	}

	private async Task DisconnectWriterAsync()
	{
		if (!socketWriter.IsGateOpen())
		{
			isWriterRetryEnabled = false;
			Log.Information(Module.q<string>(1414764906));
			Disconnected?.Invoke(this, EventArgs.Empty);
			// Relies on options from an earlier successful load.
			await socketWriter.WriteAsync(settings.ChannelId, options.GetKey()).ConfigureAwait(false);
		}
	}

	private async Task StopHeartbeatAsync(bool force)
	{
		if (heartbeatTimer.Enabled)
		{
			// Removing the handler before Stop means a later re-subscription won't fire it twice.
			heartbeatTimer.Elapsed -= OnHeartbeatElapsedAsync;
			heartbeatTimer.Stop();
		}
		if (force)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
			// With force, the restart interval becomes 2000 ms.
			heartbeatTimer.Interval = timeSpan.TotalMilliseconds;
		}
		if (socketWriter.IsGateOpen())
		{
			isWriterRetryEnabled = force;
			socketWriter.ResetGate();
		}
	}

	private async Task EnsureClientAsync()
	{
		if (!chatClient.IsGateOpen())
		{
			Log.Information(Module.r<string>(1365825374));
			ConnectionLost?.Invoke(this, EventArgs.Empty);
			await chatClient.CheckHealthAsync().ConfigureAwait(false);
		}
	}

	private async Task StopPollingAsync(bool force)
	{
		if (pollTimer.Enabled)
		{
			pollTimer.Elapsed -= OnTimerElapsedAsync;
			pollTimer.Stop();
		}
		if (force)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
			pollTimer.Interval = timeSpan.TotalMilliseconds;
		}
		if (chatClient.IsGateOpen())
		{
			// The retry flag follows force only while the gate is open.
			isRetryEnabled = force;
			chatClient.RunWorker();
		}
	}
}

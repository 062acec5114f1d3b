/*
 * Manages a chat connection's lifecycle. CheckAsync loads a pending message through the API client
 * and validates it, then raises either a message event or a failure status. Every failure path
 * resets the connection. ConnectChatAsync opens the chat socket with that message's key, so it
 * depends on an earlier successful check. The two teardown methods stop their timers, shorten the
 * interval to two seconds when a retry is requested, and close their sockets, storing the retry
 * choice in a flag.
 */
using Serilog;
using System;
using System.Threading.Tasks;

public partial class ChatCommandHandler
{
	private async Task<bool> CheckAsync()
	{
		try
		{
			// Kept in a field rather than a local because ConnectChatAsync later reads its key.
			this._pendingMessage = await this._apiClient.RequestLoadAsync(this._defaultHeaders, true, null);
			if (this._pendingMessage == null)
			{
				this.ResetConnection();
				this.progressChanged?.Invoke(this, new StatusEventArgs(Module.r<string>(1021974502), Module.t<string>(-1185687876), true));
				return false;
			}
			string error = null;
			// On failure TryResolve fills error, which becomes the status text below.
			if (this._apiClient.TryResolve(this._pendingMessage, ref error, this._defaultHeaders))
			{
				this._messageReceived?.Invoke(this, this._pendingMessage);
				return true;
			}
			this.ResetConnection();
			this.progressChanged?.Invoke(this, new StatusEventArgs(Module.p<string>(1577343621), error, true));
			return false;
		}
		catch (ResourceException ex)
		{
			this.progressChanged?.Invoke(this, new StatusEventArgs(Module.r<string>(1021974502), ex.Message, true));
		}
		catch (TimeoutException ex)
		{
			this.progressChanged?.Invoke(this, new StatusEventArgs(Module.t<string>(-294485185), ex.Message, true));
		}
		// Reached only after a caught exception, because each path inside the try returns.
		this.ResetConnection();
		return false;
	}

	private async Task ConnectChatAsync()
	{
		if (this._socketEvents.IsConnected())
		{
			return;
		}
		this.isConnecting = false;
		Log.Information(Module.q<string>(894537053));
		this.stoppedHandler?.Invoke(this, EventArgs.Empty);
		// The key comes from the message stored by CheckAsync.
		await this._socketEvents.ConnectAsync(this._settings.ServerUrl, this._pendingMessage.GetKey()).ConfigureAwait(false);
	}

	private async Task ReconnectAsync(bool reconnect)
	{
		if (this.heartbeatTimer.Enabled)
		{
			this.heartbeatTimer.Elapsed -= this.OnHeartbeatElapsed;
			this.heartbeatTimer.Stop();
		}
		if (reconnect)
		{
			// Only a reconnect shortens the next timer period, to 2000 ms.
			this.heartbeatTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		}
		if (this._socketEvents.IsConnected())
		{
			// Records whether this close is meant to be followed by a reconnect.
			this.isConnecting = reconnect;
			this._socketEvents.Close();
		}
	}

	private async Task InitializeAsync()
	{
		if (!this._tertiarySocket.IsConnected())
		{
			Log.Information(Module.t<string>(2080826879));
			this.bufferFull?.Invoke(this, EventArgs.Empty);
			await this._tertiarySocket.ConnectAsync().ConfigureAwait(false);
		}
	}

	private async Task RestartTimeoutAsync(bool restart)
	{
		if (this.timeoutTimer.Enabled)
		{
			this.timeoutTimer.Elapsed -= this.OnHeartbeatElapsed2;
			this.timeoutTimer.Stop();
		}
		if (restart)
		{
			this.timeoutTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		}
		if (this._tertiarySocket.IsConnected())
		{
			// Same as the chat socket: the flag records whether a restart follows this close.
			this.isRunning = restart;
			this._tertiarySocket.Close();
		}
	}
}

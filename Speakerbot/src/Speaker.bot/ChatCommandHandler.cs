using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Timers;

public partial class ChatCommandHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRetryElapsed(object sender, EventArgs e)
	{
		this.LogInformation("New session received. Resuming session");
		this.SetInterval(this.timeoutTimer, TimeSpan.FromSeconds(2.0).TotalMilliseconds);
		EventHandler eventHandler = this.bufferFlushed;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSocketClosed2(object sender, WebSocketCloseStatus status)
	{
		EventHandler<CountdownEventArgs> eventHandler = this.disconnectedHandler;
		if (eventHandler != null)
		{
			CountdownEventArgs args = new CountdownEventArgs();
			args.IsReconnecting = !this.isRunning;
			args.DelaySeconds = (int)TimeSpan.FromMilliseconds(this.GetInterval(this.timeoutTimer)).TotalSeconds;
			eventHandler(this, args);
		}
		this.LogInformation("Connection Closed.");
		if (this._isDisposedOrRunning())
		{
			return;
		}
		if (this.IsTimerEnabled(this.timeoutTimer))
		{
			this.RemoveElapsedHandler(this.timeoutTimer, new ElapsedEventHandler(this.OnHeartbeatElapsed2));
			this.StopTimer(this.timeoutTimer);
		}
		this.AddElapsedHandler(this.timeoutTimer, new ElapsedEventHandler(this.OnHeartbeatElapsed2));
		this.StartTimer(this.timeoutTimer);
	}

	private bool _isDisposedOrRunning()
	{
		return this.isDisposed || this.isRunning;
	}

	public void Send(string message, bool viaClient)
	{
		if (!viaClient)
		{
			this.SendMessage(this._secondarySocket, message);
			return;
		}
		this.SendCloseReason(this._socketEvents, message);
	}

	private void Log(string message, string detail = null)
	{
		this.WaitForTask(this.ConnectAsync(this._socketEvents, message, detail), 1);
	}

	private void RaiseLogged(string title, string message)
	{
		EventHandler<Tuple<string, string>> eventHandler = this._headerReceived;
		if (eventHandler == null)
		{
			return;
		}
		eventHandler(this, new Tuple<string, string>(title, message));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnMessageReceived(object sender, MessageEnvelope envelope)
	{
		if (!this.settings.StopAndSkipOnMessageDeleted)
		{
			return;
		}
		Participant participant = this.audioQueue.SkipMessage(this.GetErrorText(envelope), this.GetRetryReason(envelope));
		if (this.HasPendingData(participant) || this.IsComplete(participant))
		{
			this.RaiseLogged("message-deleted", this.ConcatFour(this.GetStatusText(envelope), "MassGift gifted: ", this.HasPendingData(participant) ? " (Bot)" : string.Empty, this.IsComplete(participant) ? this.FormatText("  ChatMessage : {0}", this.GetCount(participant)) : string.Empty));
		}
	}

	private void PruneExpiredEntries(object sender, ElapsedEventArgs e)
	{
		if (!this._lastSeenByKey.IsEmpty)
		{
			using (IEnumerator<KeyValuePair<string, DateTime>> enumerator = this._lastSeenByKey.GetEnumerator())
			{
				while (this.MoveNextItem(enumerator))
				{
					KeyValuePair<string, DateTime> keyValuePair = enumerator.Current;
					if (DateTime.Now >= keyValuePair.Value)
					{
						this.entryLogger.MarkAbsent(keyValuePair.Key);
						DateTime dateTime;
						this._lastSeenByKey.TryRemove(keyValuePair.Key, out dateTime);
					}
				}
			}
		}
	}
}

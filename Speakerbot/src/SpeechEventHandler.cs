/*
 * Exposes connection and timeout events for the speech handler and manages two timers used for
 * heartbeat and timeout handling. The three event accessors keep their delegate lists with
 * lock-free compare-and-swap loops. RaiseHeartbeat logs, sets the secondary timer to a two-second
 * interval and notifies heartbeat listeners. RaiseTimeoutWarning reports the secondary timer's
 * current interval to timeout listeners and, unless the handler is closed or suspended, rearms
 * that timer. The Reset methods detach and stop a timer only while it is running.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Timers;
using Common;
using LiteDB;
using Newtonsoft.Json;
using Speaker.Types;
using Speaker.Types.Google;
using Speaker.Types.Queues;
using StreamElements;
using StreamElements.WebsocketModels;

public partial class SpeechEventHandler
{
	public event EventHandler Connected
	{
		add
		{
			// Reads the current list, builds a combined copy and stores it only if no other thread
			// replaced the field meanwhile. If another thread did, the loop retries with the value
			// CompareExchange returned.
			EventHandler eventHandler = this.connectedHandlers;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref this.connectedHandlers, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		remove
		{
			// Uses the same retry loop as add, but with Delegate.Remove. Removing a handler that
			// was never subscribed leaves the list unchanged.
			EventHandler eventHandler = this.connectedHandlers;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref this.connectedHandlers, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
	}

	public event EventHandler Disconnected
	{
		add
		{
			// Uses the same compare-and-swap pattern as Connected.
			EventHandler eventHandler = this.disconnectedHandlers;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref this.disconnectedHandlers, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler eventHandler = this.disconnectedHandlers;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref this.disconnectedHandlers, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
	}

	public event EventHandler<DisconnectedEventArgs> TimeoutWarning
	{
		add
		{
			// Uses the same compare-and-swap pattern as Connected.
			EventHandler<DisconnectedEventArgs> eventHandler = this.timeoutNotifier;
			while (true)
			{
				EventHandler<DisconnectedEventArgs> eventHandler2 = eventHandler;
				EventHandler<DisconnectedEventArgs> value2 = (EventHandler<DisconnectedEventArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref this.timeoutNotifier, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler<DisconnectedEventArgs> eventHandler = timeoutNotifier;
			while (true)
			{
				EventHandler<DisconnectedEventArgs> eventHandler2 = eventHandler;
				EventHandler<DisconnectedEventArgs> value2 = (EventHandler<DisconnectedEventArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref timeoutNotifier, value2, eventHandler2);
				if ((object)eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
	}

	public void ResetPrimaryTimer()
	{
		// When the timer is already stopped, nothing changes, including its Elapsed subscription.
		if (pingTimer.Enabled)
		{
			pingTimer.Elapsed -= OnPrimaryElapsedAsync;
			pingTimer.Stop();
		}
	}

	public void ResetSecondaryTimer()
	{
		if (secondaryTimer.Enabled)
		{
			// RaiseTimeoutWarning adds OnSecondaryElapsedAsync each time it rearms, so this detach
			// keeps the handler from being attached twice.
			secondaryTimer.Elapsed -= OnSecondaryElapsedAsync;
			secondaryTimer.Stop();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RaiseHeartbeat(object sender, EventArgs e)
	{
		TwitchSpeaker.Log.Source(blP4bkiUCuj6XnoM9MfpU0YnlPF.s(60375));
		// RaiseTimeoutWarning later reports this interval as ReconnectSeconds, so 2000 ms gives 2.
		TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
		secondaryTimer.Interval = timeSpan.TotalMilliseconds;
		this.heartbeat?.Invoke(this, EventArgs.Empty);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RaiseTimeoutWarning(object sender, WebSocketCloseStatus status)
	{
		// Listeners are notified before the closed or suspended check. ReconnectSeconds truncates,
		// so an interval of 2500 ms reports 2. WillReconnect is false while suspended.
		this.timeoutNotifier?.Invoke(this, new DisconnectedEventArgs
		{
			WillReconnect = !isSuspended,
			ReconnectSeconds = (int)TimeSpan.FromMilliseconds(secondaryTimer.Interval).TotalSeconds
		});
		TwitchSpeaker.Log.Source(string.Empty);
		// A closed or suspended handler still raises the warning, but the secondary timer is not
		// started.
		if (isClosed || isSuspended)
		{
			return;
		}
		// Stopping and detaching first means the += below leaves exactly one subscription, and
		// Start counts a fresh interval.
		if (secondaryTimer.Enabled)
		{
			secondaryTimer.Elapsed -= OnSecondaryElapsedAsync;
			secondaryTimer.Stop();
		}
		secondaryTimer.Elapsed += OnSecondaryElapsedAsync;
		secondaryTimer.Start();
	}
}

/*
 * Handles the event-subscription socket's connect and close callbacks, routes outgoing text to the
 * chat or pub-sub socket, reports deleted-message cancellations of queued speech, and expires
 * viewer cooldowns. A successful connect resets the shared reconnect timer to two seconds. A close
 * tells subscribers whether and when a reconnect will happen, then rearms that timer unless chat
 * or event subscription has been stopped.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Timers;

public partial class PageLoader
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnEventSubConnected(object b, EventArgs x)
  {
    LogInformation(Module.t<string>(361715262));
    // Resets the reconnect delay after a successful connect, so the next close reports
    // ReconnectSeconds as 2 (2000 ms converted to whole seconds).
    this.eventSubReconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
    EventHandler eventHandler = this.eventSubConnectedHandler;
    if (eventHandler == null)
    {
      return;
    }
    eventHandler(this, EventArgs.Empty);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnEventSubClosed(object b, WebSocketCloseStatus x)
  {
    EventHandler<SpeakerStatus> eventHandler = this.closeHandler;
    if (eventHandler != null)
    {
      // The status is built before the stop checks, so close subscribers are notified even when no
      // reconnect will be scheduled.
      SpeakerStatus status = new SpeakerStatus
      {
        WillReconnect = !this.isEventSubStopped,
        ReconnectSeconds = (int)TimeSpan.FromMilliseconds(this.eventSubReconnectTimer.Interval).TotalSeconds
      };
      eventHandler(this, status);
    }
    LogInformation(Module.r<string>(805454091));
    if (this.isChatStopped)
    {
      return;
    }
    if (this.isEventSubStopped)
    {
      return;
    }
    // A running timer has its handler detached and is stopped first, so the restart begins a fresh
    // full interval.
    if (this.eventSubReconnectTimer.Enabled)
    {
      this.eventSubReconnectTimer.Elapsed -= OnEventSubReconnectTimerElapsedAsync;
      this.eventSubReconnectTimer.Stop();
    }
    this.eventSubReconnectTimer.Elapsed += OnEventSubReconnectTimerElapsedAsync;
    this.eventSubReconnectTimer.Start();
  }

  public void SendText(string b, bool x)
  {
    // True sends over the chat client socket; false sends over pub-sub.
    if (x)
    {
      SendChatRaw(this.clientSocket, b);
      return;
    }
    SendPubSubRaw(this.pubSub, b);
  }

  private void EnqueueMessage(string b)
  {
    // Waits at most 1 ms for the send task, so the caller is barely blocked.
    SendRoomMessageAsync(this.clientSocket, b).Wait(1);
  }

  private void RaiseMessageLogged(string b, string x)
  {
    EventHandler<Tuple<string, string>> eventHandler = this.messageLoggedHandler;
    if (eventHandler == null)
    {
      return;
    }
    eventHandler(this, new Tuple<string, string>(b, x));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnMessageDeleted(object b, DeliveryInfo x)
  {
    ToggleState cancelled;
    // With this setting off, deletions leave queued speech untouched.
    if (!this.settings.StopAndSkipOnMessageDeleted)
    {
      return;
    }
    cancelled = this.speechService.CancelViewerMessages(x.UserId, GetDeletedMessageId(x));
    // Logs only if the current message was stopped or at least one waiting message was cancelled.
    if (!IsCurrentStopped(cancelled) && !AnyWaitingCancelled(cancelled))
    {
      return;
    }
    this.RaiseMessageLogged(Module.r<string>(1271763692), string.Concat(GetDeletedMessageText(x), Module.p<string>(-793638288), IsCurrentStopped(cancelled) ? Module.t<string>(-1959552957) : string.Empty, AnyWaitingCancelled(cancelled) ? string.Format(Module.t<string>(1407123083), GetWaitingCancelledCount(cancelled)) : string.Empty));
  }

  private void OnCooldownTimerElapsed(object b, ElapsedEventArgs x)
  {
    if (this.cooldowns.IsEmpty)
    {
      return;
    }
    using (IEnumerator<KeyValuePair<string, DateTime>> enumerator = this.cooldowns.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<string, DateTime> keyValuePair = enumerator.Current;
        // Entries whose expiry is at or before now have their timeout cleared and are removed.
        if (DateTime.Now >= keyValuePair.Value)
        {
          this._viewerRepository.ClearTimeout(keyValuePair.Key);
          this.cooldowns.TryRemove(keyValuePair.Key, out DateTime dateTime);
        }
      }
    }
  }
}

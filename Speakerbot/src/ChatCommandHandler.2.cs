/*
 * Controls a chat connection's lifecycle over a web socket. Public async entry points (run, stop,
 * disconnect, reconnect, close, initialize, timeout check, message processing) and the timer or
 * socket callbacks each hand their arguments to a state-machine struct and start it through a Task
 * or void builder. Three timers are shared state: heartbeatTimer, reconnectTimer and timeoutTimer,
 * and the stop helpers act only when a timer is enabled, detaching its Elapsed handler and then
 * stopping it. RaiseStatusChanged, which takes a close status, reports a countdown taken from the
 * reconnect timer's interval and, unless disposed or already reconnecting, rearms that timer so
 * OnReconnectTimerElapsed fires. HandleReconnectRequested sets that interval to two seconds before
 * signalling faultedHandler.
 */
using System;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

public partial class ChatCommandHandler
{
  /// <summary>
  /// Subscriptions are stored in disconnectedHandler and updated without a lock. Each accessor
  /// retries until its compare-exchange replaces the exact delegate it read, so concurrent add and
  /// remove calls cannot overwrite each other's change.
  /// </summary>
  public event EventHandler<CountdownEventArgs> StatusChanged
  {
    add
    {
      EventHandler<CountdownEventArgs> current = this.disconnectedHandler;
      EventHandler<CountdownEventArgs> previous;
      do
      {
        previous = current;
        EventHandler<CountdownEventArgs> combined = (EventHandler<CountdownEventArgs>) CombineHandlers(previous, value);
        // CompareExchange returns the field's value from before the swap. If that differs from the
        // snapshot, another thread changed the field, and the loop rebuilds from that newer value.
        current = Interlocked.CompareExchange(ref this.disconnectedHandler, combined, previous);
      }
      while (current != previous);
    }
    remove
    {
      EventHandler<CountdownEventArgs> current = this.disconnectedHandler;
      EventHandler<CountdownEventArgs> previous;
      do
      {
        previous = current;
        // Same retry loop as add, with RemoveHandler producing the candidate from the snapshot.
        EventHandler<CountdownEventArgs> reduced = (EventHandler<CountdownEventArgs>) RemoveHandler(previous, value);
        current = Interlocked.CompareExchange(ref this.disconnectedHandler, reduced, previous);
      }
      while (current != previous);
    }
  }

  [AsyncStateMachine(typeof (RunAsyncStateMachine))]
  public Task RunAsync()
  {
    // State -1 marks the machine as not yet started. Start runs its body on the calling thread
    // until the first await that does not complete, and the returned task completes when the body
    // finishes or faults.
    RunAsyncStateMachine stateMachine = new RunAsyncStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.State = -1;
    stateMachine.Builder.Start<RunAsyncStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  [AsyncStateMachine(typeof (PingTimerElapsedStateMachine))]
  private void OnPingTimerElapsed(object sender, ElapsedEventArgs e)
  {
    // Timer Elapsed handlers must return void, so the work is started through a void builder and
    // no caller can await it or observe its completion through a task.
    PingTimerElapsedStateMachine stateMachine = new PingTimerElapsedStateMachine();
    stateMachine.builder = AsyncVoidMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<PingTimerElapsedStateMachine>(ref stateMachine);
  }

  [AsyncStateMachine(typeof (RefreshStateMachine))]
  public Task StopAsync(bool hasPending = false)
  {
    RefreshStateMachine stateMachine = new RefreshStateMachine();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    // hasPending is copied into the machine before Start, so the body sees it from its first step.
    stateMachine.hasPending = hasPending;
    stateMachine.state = -1;
    stateMachine.builder.Start<RefreshStateMachine>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  [AsyncStateMachine(typeof (ShutdownStateMachine))]
  public Task DisconnectAsync(bool forceReload = false)
  {
    ShutdownStateMachine stateMachine = new ShutdownStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.forceReload = forceReload;
    stateMachine.state = -1;
    stateMachine.Builder.Start<ShutdownStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  [AsyncStateMachine(typeof (ProcessMessagesStateMachine))]
  public Task ProcessMessagesAsync()
  {
    ProcessMessagesStateMachine stateMachine = new ProcessMessagesStateMachine();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<ProcessMessagesStateMachine>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  public void StopHeartbeatTimer()
  {
    // Returns early when the timer is disabled, so a second call does nothing.
    if (!IsTimerEnabled(this.heartbeatTimer))
      return;
    // A newly created delegate for the same method and instance compares equal to one built the
    // same way earlier, which lets it identify that earlier subscription.
    RemoveElapsedHandler(this.heartbeatTimer, new ElapsedEventHandler(this.OnHeartbeatElapsed));
    StopTimer(this.heartbeatTimer);
  }

  [AsyncStateMachine(typeof (ReconnectAsyncStateMachine))]
  public Task ReconnectAsync(bool force = false)
  {
    ReconnectAsyncStateMachine stateMachine = new ReconnectAsyncStateMachine();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.force = force;
    stateMachine.state = -1;
    stateMachine.builder.Start<ReconnectAsyncStateMachine>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  [AsyncStateMachine(typeof (ConnectionChangedStateMachine))]
  private void OnConnectionChanged(object sender, EventArgs e)
  {
    ConnectionChangedStateMachine stateMachine = new ConnectionChangedStateMachine();
    stateMachine.builder = AsyncVoidMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<ConnectionChangedStateMachine>(ref stateMachine);
  }

  [AsyncStateMachine(typeof (SocketClosedStateMachine))]
  private void OnSocketClosed(object sender, WebSocketCloseStatus closeStatus)
  {
    SocketClosedStateMachine stateMachine = new SocketClosedStateMachine();
    stateMachine.Builder = AsyncVoidMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.State = -1;
    stateMachine.Builder.Start<SocketClosedStateMachine>(ref stateMachine);
  }

  [AsyncStateMachine(typeof (HeartbeatElapsedStateMachine))]
  private void OnHeartbeatElapsed(object sender, ElapsedEventArgs e)
  {
    HeartbeatElapsedStateMachine stateMachine = new HeartbeatElapsedStateMachine();
    stateMachine.builder = AsyncVoidMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<HeartbeatElapsedStateMachine>(ref stateMachine);
  }

  [AsyncStateMachine(typeof (CheckTimeoutStateMachine))]
  public Task CheckTimeoutAsync()
  {
    CheckTimeoutStateMachine stateMachine = new CheckTimeoutStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.State = -1;
    stateMachine.Builder.Start<CheckTimeoutStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  public void StopReconnectTimer()
  {
    // Same pattern as StopHeartbeatTimer, applied to reconnectTimer and OnReconnectTimerElapsed.
    if (!IsTimerEnabled(this.reconnectTimer))
      return;
    RemoveElapsedHandler(this.reconnectTimer, new ElapsedEventHandler(this.OnReconnectTimerElapsed));
    StopTimer(this.reconnectTimer);
  }

  [AsyncStateMachine(typeof (CloseAsyncStateMachine))]
  public Task CloseAsync(bool enableRequested = false)
  {
    CloseAsyncStateMachine stateMachine = new CloseAsyncStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.EnableRequested = enableRequested;
    stateMachine.State = -1;
    stateMachine.Builder.Start<CloseAsyncStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void HandleReconnectRequested(object sender, EventArgs e)
  {
    LogInformation("");
    // Two seconds gives a TotalMilliseconds of 2000, which becomes the reconnect tick interval.
    // faultedHandler is invoked only if it has subscribers.
    SetInterval(this.reconnectTimer, TimeSpan.FromSeconds(2.0).TotalMilliseconds);
    this.faultedHandler?.Invoke((object) this, EventArgs.Empty);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void RaiseStatusChanged(object sender, WebSocketCloseStatus closeStatus)
  {
    // The delegate is copied to a local so a concurrent unsubscribe between the null check and the
    // call cannot leave it null.
    EventHandler<CountdownEventArgs> handler = this.itemRemoved;
    if (handler != null)
    {
      // IsFirstAttempt is true only while no reconnect is in progress.
      CountdownEventArgs args = new CountdownEventArgs()
      {
        IsFirstAttempt = !this.isReconnecting
      };
      TimeSpan interval = TimeSpan.FromMilliseconds(GetInterval(this.reconnectTimer));
      // The cast truncates: an interval of 2000 ms reports 2 seconds, and 2500 ms would also
      // report 2.
      args.Seconds = (int) interval.TotalSeconds;
      handler(this, args);
    }
    LogInformation("");
    // When disposed or already reconnecting, the status is still reported above, but the timer is
    // not rearmed.
    if (this.isDisposed || this.isReconnecting)
      return;
    // A running timer is detached and stopped first, so its earlier subscription is not left
    // beside the one attached next.
    if (IsTimerEnabled(this.reconnectTimer))
    {
      RemoveElapsedHandler(this.reconnectTimer, new ElapsedEventHandler(this.OnReconnectTimerElapsed));
      StopTimer(this.reconnectTimer);
    }
    // The handler is attached before StartTimer, so it is in place before the first tick.
    AddElapsedHandler(this.reconnectTimer, new ElapsedEventHandler(this.OnReconnectTimerElapsed));
    StartTimer(this.reconnectTimer);
  }

  [AsyncStateMachine(typeof (IntervalAdjustStateMachine))]
  private void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
  {
    IntervalAdjustStateMachine stateMachine = new IntervalAdjustStateMachine();
    stateMachine.builder = AsyncVoidMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<IntervalAdjustStateMachine>(ref stateMachine);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void RefreshClientState(object sender, EventArgs e)
  {
    LogDebug("");
    // Sends, in order, a text frame and a binary frame carrying GetItemLabel(CurrentSession), then
    // a ping frame carrying GetSourceName(_pendingMessage), all on _secondarySocket.
    SendTextFrame(this._secondarySocket, GetItemLabel(this.CurrentSession));
    SendBinaryFrame(this._secondarySocket, GetItemLabel(this.CurrentSession));
    SendPingFrame(this._secondarySocket, GetSourceName(this._pendingMessage));
  }

  [AsyncStateMachine(typeof (InitializeAsyncStateMachine))]
  public Task InitializeAsync()
  {
    InitializeAsyncStateMachine stateMachine = new InitializeAsyncStateMachine();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine.builder.Start<InitializeAsyncStateMachine>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  public void StartTimeoutTimer()
  {
    // Acts only when timeoutTimer is enabled. It then detaches OnHeartbeatElapsed2 and stops the
    // timer, and a disabled timer is left as is.
    if (!IsTimerEnabled(this.timeoutTimer))
      return;
    RemoveElapsedHandler(this.timeoutTimer, new ElapsedEventHandler(this.OnHeartbeatElapsed2));
    StopTimer(this.timeoutTimer);
  }
}

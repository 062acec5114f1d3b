/*
 * Exposes a set of events whose subscribers are kept in private delegate fields and updated
 * without locks, plus three async entry points that each set up a state machine struct and return
 * the task of its builder. Every add and remove accessor runs the same compare-and-swap loop. It
 * takes a snapshot of the field, computes a new delegate from it with CombineHandlers or
 * RemoveHandler, and publishes that only if the field still holds the snapshot. Several events
 * write to fields with unrelated names, so follow the field, not the event name. The async methods
 * pass this instance to their machines through the Parent, Host and Owner fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public partial class ChatCommandHandler
{
	/// <summary>
	/// Backing store for IsEnabled, which callers outside the class can read but not set.
	/// </summary>
	private	bool	isEnabled;

	/// <summary>
	/// Holds the current subscriber delegate for SessionStarted; the accessors replace the whole
	/// value rather than changing it in place.
	/// </summary>
	private	EventHandler<SessionStartedEventArgs>	sessionStarted;

	private	EventHandler	startedHandler;

	private	EventHandler	stoppedHandler;

	/// <summary>
	/// Backs ValueChanged; the field name does not match the event it serves.
	/// </summary>
	private	EventHandler<CountdownEventArgs>	itemAdded;

	private	EventHandler	faultedHandler;

	/// <summary>
	/// Backs the Reset event.
	/// </summary>
	private	EventHandler	pongReceived;

	private	EventHandler<CountdownEventArgs>	itemRemoved;

	/// <summary>
	/// Backs the Completed2 event.
	/// </summary>
	private	EventHandler	bufferFlushed;

	/// <summary>
	/// Backs the Closed event.
	/// </summary>
	private	EventHandler	bufferFull;

	[AsyncStateMachine(typeof(CheckAsyncStateMachine))]
	public	Task<bool>	CheckAsync()
	{
		// Every field is assigned before Start, because Start begins running the machine at once
		// on the calling thread.
		CheckAsyncStateMachine	stateMachine = default(CheckAsyncStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.Parent = this;
		// -1 is the starting state value; all three methods use it.
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		// If the machine finishes during Start, the caller receives a task that is already
		// complete.
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(BoolRunStateMachine))]
	public	Task<bool>	CheckAsyncFlag(bool enabled = false)
	{
		BoolRunStateMachine	stateMachine = default(BoolRunStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.Host = this;
		stateMachine.Enabled = enabled;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	/// <summary>
	/// The returned Task&lt;T0&gt; comes from a builder with the same type argument as the task the
	/// operation delegate produces.
	/// </summary>
	private	Task<T0>	RunAsync<T0>(Func<Task<T0>> operation)
	{
		PageLoadStateMachine<T0>	stateMachine = default(PageLoadStateMachine<T0>);
		stateMachine.Builder = AsyncTaskMethodBuilder<T0>.Create();
		stateMachine.Owner = this;
		// The delegate is only stored here, not invoked; whatever runs it does so from Start
		// onward.
		stateMachine.Operation = operation;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	public	bool	IsEnabled
	{
		get
		{
			return isEnabled;
		}
		// Private setter, so IsEnabled is read-only outside the class.
		private set
		{
			isEnabled = value;
		}
	}

	public event EventHandler<SessionStartedEventArgs> SessionStarted
	{
		add
		{
			// Lock-free add: x holds a snapshot, value2 is computed from it, and CompareExchange
			// stores value2 only if the field still equals x, returning what the field held. If
			// another thread subscribed in between, the field holds B instead of x = A, the check
			// fails, eventHandler becomes B, and the loop merges again from B, so no subscriber is
			// lost.
			EventHandler<SessionStartedEventArgs>	x = default(EventHandler<SessionStartedEventArgs>);
			EventHandler<SessionStartedEventArgs>	eventHandler = sessionStarted;
			while (true)
			{
				x = eventHandler;
				// value2 is computed from the snapshot only and is thrown away if the exchange
				// below fails.
				EventHandler<SessionStartedEventArgs>	value2 = (EventHandler<SessionStartedEventArgs>)CombineHandlers(x, value);
				eventHandler = Interlocked.CompareExchange(ref sessionStarted, value2, x);
				// Reference equality with the snapshot means the exchange took effect.
				if (eventHandler == x)
				{
					break;
				}
			}
		}
		remove
		{
			// Removal uses the same retry loop, so a concurrent add or remove forces a recompute
			// from the newer value instead of being overwritten.
			EventHandler<SessionStartedEventArgs>	x = default(EventHandler<SessionStartedEventArgs>);
			EventHandler<SessionStartedEventArgs>	eventHandler = sessionStarted;
			while (true)
			{
				x = eventHandler;
				EventHandler<SessionStartedEventArgs>	value2 = (EventHandler<SessionStartedEventArgs>)RemoveHandler(x, value);
				eventHandler = Interlocked.CompareExchange(ref sessionStarted, value2, x);
				if (eventHandler == x)
				{
					break;
				}
			}
		}
	}

	public event EventHandler Started
	{
		add
		{
			// The snapshot is read once before the loop and afterwards refreshed from the value
			// CompareExchange returns, which saves a second read of the field on each retry.
			EventHandler	eventHandler = startedHandler;
			EventHandler	eventHandler2;
			while (true)
			{
				eventHandler2 = eventHandler;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref startedHandler, value2, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = startedHandler;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref startedHandler, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
	}

	public event EventHandler Stopped
	{
		add
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = stoppedHandler;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref stoppedHandler, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = stoppedHandler;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref stoppedHandler, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// ValueChanged stores its subscribers in itemAdded.
	/// </summary>
	public event EventHandler<CountdownEventArgs> ValueChanged
	{
		add
		{
			EventHandler<CountdownEventArgs>	x = default(EventHandler<CountdownEventArgs>);
			EventHandler<CountdownEventArgs>	eventHandler = itemAdded;
			while (true)
			{
				x = eventHandler;
				EventHandler<CountdownEventArgs>	value2 = (EventHandler<CountdownEventArgs>)CombineHandlers(x, value);
				eventHandler = Interlocked.CompareExchange(ref itemAdded, value2, x);
				if (eventHandler == x)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler<CountdownEventArgs>	x = default(EventHandler<CountdownEventArgs>);
			EventHandler<CountdownEventArgs>	eventHandler = itemAdded;
			while (true)
			{
				x = eventHandler;
				EventHandler<CountdownEventArgs>	value2 = (EventHandler<CountdownEventArgs>)RemoveHandler(x, value);
				eventHandler = Interlocked.CompareExchange(ref itemAdded, value2, x);
				if (eventHandler == x)
				{
					break;
				}
			}
		}
	}

	public event EventHandler Faulted2
	{
		// This do-while form retries while the value found in the field differs from the snapshot
		// used to build value2; it behaves like the while(true) loops elsewhere.
		add
		{
			EventHandler	eventHandler = null;
			EventHandler	eventHandler2 = faultedHandler;
			do
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref faultedHandler, value2, eventHandler);
			}
			while (eventHandler2 != eventHandler);
		}
		remove
		{
			EventHandler	eventHandler = null;
			EventHandler	eventHandler2 = faultedHandler;
			do
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref faultedHandler, value2, eventHandler);
			}
			while (eventHandler2 != eventHandler);
		}
	}

	/// <summary>
	/// Reset stores its subscribers in pongReceived.
	/// </summary>
	public event EventHandler Reset
	{
		add
		{
			EventHandler	eventHandler = pongReceived;
			EventHandler	eventHandler2;
			while (true)
			{
				eventHandler2 = eventHandler;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref pongReceived, value2, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = pongReceived;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref pongReceived, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Updated stores its subscribers in itemRemoved, separate from ValueChanged even though both
	/// use CountdownEventArgs, so subscribing to one never subscribes to the other.
	/// </summary>
	public event EventHandler<CountdownEventArgs> Updated
	{
		add
		{
			EventHandler<CountdownEventArgs>	x = default(EventHandler<CountdownEventArgs>);
			EventHandler<CountdownEventArgs>	eventHandler = itemRemoved;
			while (true)
			{
				x = eventHandler;
				EventHandler<CountdownEventArgs>	value2 = (EventHandler<CountdownEventArgs>)CombineHandlers(x, value);
				eventHandler = Interlocked.CompareExchange(ref itemRemoved, value2, x);
				if (eventHandler == x)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler<CountdownEventArgs>	x = default(EventHandler<CountdownEventArgs>);
			EventHandler<CountdownEventArgs>	eventHandler = itemRemoved;
			while (true)
			{
				x = eventHandler;
				EventHandler<CountdownEventArgs>	value2 = (EventHandler<CountdownEventArgs>)RemoveHandler(x, value);
				eventHandler = Interlocked.CompareExchange(ref itemRemoved, value2, x);
				if (eventHandler == x)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Completed2 stores its subscribers in bufferFlushed.
	/// </summary>
	public event EventHandler Completed2
	{
		add
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = bufferFlushed;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref bufferFlushed, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
		remove
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = bufferFlushed;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref bufferFlushed, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Closed stores its subscribers in bufferFull.
	/// </summary>
	public event EventHandler Closed
	{
		add
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = bufferFull;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)CombineHandlers(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref bufferFull, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
		// Each remove call goes through RemoveHandler once; the loop adds no rule of its own for
		// handlers subscribed twice or never subscribed.
		remove
		{
			EventHandler	eventHandler = default(EventHandler);
			EventHandler	eventHandler2 = bufferFull;
			while (true)
			{
				eventHandler = eventHandler2;
				EventHandler	value2 = (EventHandler)RemoveHandler(eventHandler, value);
				eventHandler2 = Interlocked.CompareExchange(ref bufferFull, value2, eventHandler);
				if (eventHandler2 == eventHandler)
				{
					break;
				}
			}
		}
	}
}

/*
 * Exposes a set of events whose subscriber lists are kept in delegate fields and updated without
 * locks, plus public operations that reset a voice and start asynchronous work. Every event
 * accessor goes through AddHandler or RemoveHandler, which retry a compare-and-swap until the
 * field holds the new delegate. CheckAsync, ProcessAsync and ExecuteAsync each fill a state
 * machine struct with a fresh builder, the owning instance and a state of -1, start it, and return
 * the builder's task. IsReady can be read by anyone but set only inside the class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public partial class SpeechEventHandler
{
		public event EventHandler<Channel2> SelectionChanged
		{
			add
			{
				AddHandler(ref selectionChangedHandler, value);
			}
			remove
			{
				RemoveHandler(ref selectionChangedHandler, value);
			}
		}

		public event EventHandler<string> MessageLogged
		{
			add
			{
				AddHandler(ref messageLoggedHandler, value);
			}
			remove
			{
				RemoveHandler(ref messageLoggedHandler, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetVoice()
		{
			adi(s(-1751781272));
			// The buffer reference is cleared first, and then the controller deletes the voice
			// stored under a fixed identifier from KnownGuids.
			buffer = null;
			controller.DeleteVoice(KnownGuids._9NOmuyisH8pCz4x7JxZ4YBNNJ6G);
		}

		[AsyncStateMachine(typeof(IdleStateMachine))]
		public Task<bool> CheckAsync()
		{
			SpeechEventHandler.IdleStateMachine stateMachine = default;
			stateMachine._kuzAFL253ybJFuIJUoASBLD8UbR = AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.Owner = this;
			// A state of -1 means not yet started, and Start runs the machine on the calling
			// thread until its first incomplete await.
			stateMachine.State = -1;
			stateMachine._kuzAFL253ybJFuIJUoASBLD8UbR.Start<SpeechEventHandler.IdleStateMachine>(ref stateMachine);
			return stateMachine._kuzAFL253ybJFuIJUoASBLD8UbR.Task;
		}

		[AsyncStateMachine(typeof(BoolTaskStateMachine))]
		public Task<bool> ProcessAsync(bool force = false)
		{
			SpeechEventHandler.BoolTaskStateMachine stateMachine = default;
			stateMachine._pjkFMjiAxjSjBOPycNbQfG1rDum = AsyncTaskMethodBuilder<bool>.Create();
			stateMachine._XWAmA5dAxei1ZDsMgtqFnP5Kogt = this;
			// The force argument is copied into the machine so its body sees the caller's value,
			// which defaults to false.
			stateMachine._ulDdTCcCJOIJHZdLDdHfUysEOBDb = force;
			stateMachine._z5OKSiMoyOlaIePDQB1nZmZ3R6E = -1;
			stateMachine._pjkFMjiAxjSjBOPycNbQfG1rDum.Start<SpeechEventHandler.BoolTaskStateMachine>(ref stateMachine);
			return stateMachine._pjkFMjiAxjSjBOPycNbQfG1rDum.Task;
		}

		private Task<T> ExecuteAsync<T>(Func<Task<T>> factory)
		{
			SpeechEventHandler.LoadStateMachine<T> stateMachine = default;
			stateMachine.Builder = AsyncTaskMethodBuilder<T>.Create();
			stateMachine.Owner = this;
			// The factory is only stored here for the state machine and is not invoked by this
			// method.
			stateMachine.Factory = factory;
			stateMachine.State = -1;
			stateMachine.Builder.Start<SpeechEventHandler.LoadStateMachine<T>>(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		public bool IsReady
		{
			get
			{
				return _QtFcHAdbceCHLFP7885ONdBO0bEA;
			}
			private set
			{
				_QtFcHAdbceCHLFP7885ONdBO0bEA = value;
			}
		}

		public event EventHandler<ChatterSnapshot> StatusChanged2
		{
			add
			{
				AddHandler(ref statusChangedHandler2, value);
			}
			remove
			{
				RemoveHandler(ref statusChangedHandler2, value);
			}
		}

		public event EventHandler Refreshed
		{
			add
			{
				AddHandler(ref refreshedHandler, value);
			}
			remove
			{
				RemoveHandler(ref refreshedHandler, value);
			}
		}

		public event EventHandler Cleared
		{
			add
			{
				AddHandler(ref clearedHandler, value);
			}
			remove
			{
				RemoveHandler(ref clearedHandler, value);
			}
		}

		public event EventHandler<SpeechEventHandler.DisconnectedEventArgs> PageLoaded
		{
			add
			{
				AddHandler(ref pageLoadedHandler, value);
			}
			remove
			{
				RemoveHandler(ref pageLoadedHandler, value);
			}
		}

		/// <summary>
		/// Saved keeps its subscribers in the heartbeat field, not in a field named after the
		/// event.
		/// </summary>
		public event EventHandler Saved
		{
			add
			{
				AddHandler(ref heartbeat, value);
			}
			remove
			{
				RemoveHandler(ref heartbeat, value);
			}
		}

		public event EventHandler Closed
		{
			add
			{
				AddHandler(ref closedHandler, value);
			}
			remove
			{
				RemoveHandler(ref closedHandler, value);
			}
		}

		public event EventHandler<SpeechEventHandler.DisconnectedEventArgs> TimedOut
		{
			add
			{
				AddHandler(ref timeoutNotifier, value);
			}
			remove
			{
				RemoveHandler(ref timeoutNotifier, value);
			}
		}

		/// <summary>
		/// Reads the field, combines the handler into it, and publishes the result only if the
		/// field still holds what was read. For example, if another thread adds handler B after
		/// this one reads null while adding A, CompareExchange returns B. The loop then retries
		/// with B and stores A+B, so no subscriber is lost.
		/// </summary>
		private static void AddHandler<T>(ref T field, T value) where T : class
		{
			T current = field;
			T previous;
			do
			{
				previous = current;
				// Combine with a null previous returns value itself, so the first subscriber needs
				// no special case.
				T combined = (T)(object)Delegate.Combine(previous as Delegate, value as Delegate);
				current = Interlocked.CompareExchange(ref field, combined, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Uses the same retry loop as AddHandler, so removals that race with other additions or
		/// removals are not overwritten.
		/// </summary>
		private static void RemoveHandler<T>(ref T field, T value) where T : class
		{
			T current = field;
			T previous;
			do
			{
				previous = current;
				// Removing the last handler yields null. Removing a handler that was never added
				// returns the list unchanged, and the swap still succeeds.
				T reduced = (T)(object)Delegate.Remove(previous as Delegate, value as Delegate);
				current = Interlocked.CompareExchange(ref field, reduced, previous);
			}
			while ((object)current != (object)previous);
		}
}

/*
 * Builds chat-user records and loads channel information for PageLoader through explicit async
 * state machines driven by AsyncTaskMethodBuilder. The viewer machine validates a login, fetches
 * the viewer through owner.ExecuteAsync only when no resolved name was supplied, then assembles a
 * ChatMessageSource and converts it with ToChatUser. ProcessingContext.RunAsync starts a machine
 * that loads channel info from apiClient, raises StatusChanged on each failure path and, on
 * success, stores the info in options and raises ChannelLoaded. Small matcher classes each hold
 * one captured value for a name comparison. In the two machines with a MoveNext, State -1 means
 * running, 0 means suspended at the single await, and -2 means finished.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class PageLoader
{
    [StructLayout(LayoutKind.Auto)]
	private struct ViewerBuildStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ChatUser> Builder;

		public PageLoader Owner;

		public string Login;

		public string ResolvedName;

		/// <summary>
		/// Carries the owner and login into the FetchAsync delegate; it is set to null when the
		/// machine finishes, either way, so the completed machine drops those references.
		/// </summary>
		private ViewerFetch fetchContext;

		public string Channel;

		public ViewerRole Role;

		private ConfiguredTaskAwaitable<ChatMessageSource>.ConfiguredTaskAwaiter configuredAwaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			ChatMessageSource result = default(ChatMessageSource);
			ConfiguredTaskAwaitable<ChatMessageSource>.ConfiguredTaskAwaiter awaiter = default(ConfiguredTaskAwaitable<ChatMessageSource>.ConfiguredTaskAwaiter);
			int num = State;
			PageLoader owner = Owner;
			ChatUser result2;
			ChatMessageSource userData;
			try
			{
				// Only the first entry creates the context and validates the login; a resumption
				// arrives with num 0 and skips this. A null or empty login throws before any fetch
				// starts.
				if (num != 0)
				{
					fetchContext = new ViewerFetch();
					fetchContext.Lookup = Owner;
					fetchContext.Login = Login;
					if (string.IsNullOrEmpty(fetchContext.Login))
					{
						throw new ArgumentOutOfRangeException("userName");
					}
				}
				// The fetch runs only when ResolvedName is null or empty; a caller-supplied name
				// goes straight to assembly. A resumption must also enter this block to read the
				// awaited result.
				if (num == 0 || string.IsNullOrEmpty(ResolvedName))
				{
					if (num != 0)
					{
						awaiter = owner.ExecuteAsync<ChatMessageSource>(new Func<Task<ChatMessageSource>>(fetchContext.FetchAsync)).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
						// When the task is still pending, the machine records state 0, parks the
						// awaiter in a field and returns; the builder calls MoveNext again once
						// the task completes.
						if (!awaiter.IsCompleted)
						{
							num = (State = 0);
							configuredAwaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = configuredAwaiter;
						configuredAwaiter = default(ConfiguredTaskAwaitable<ChatMessageSource>.ConfiguredTaskAwaiter);
						num = (State = -1);
					}
					result = awaiter.GetResult();
					// A null viewer and a null display name both throw, so ResolvedName is never
					// null past this block.
					string text = ((result != null) ? result.GetDisplayName() : null);
					if (text == null)
					{
						throw new ArgumentNullException("twitchUserName");
					}
					ResolvedName = text;
				}
				userData = new ChatMessageSource();
				userData.SetLogin(fetchContext.Login);
				userData.SetChannel(Channel);
				userData.SetDisplayName(ResolvedName);
				userData.SetRole(Role);
				// IsKnown is true only when the login appears in the owner's subscribedIds.
				userData.SetIsKnown(Owner.subscribedIds.Contains(fetchContext.Login.ToString()));
				result2 = owner.ToChatUser(userData);
			}
			catch (Exception exception)
			{
				State = -2;
				fetchContext = null;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			fetchContext = null;
			Builder.SetResult(result2);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}
    [StructLayout(LayoutKind.Auto)]
	private partial struct LoadPageStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<bool> Builder;

		public PageLoader Owner;

		private TaskAwaiter<ChannelInfo2> Awaiter;
	}
    private sealed partial class ViewerNameFilter
	{
		internal bool MatchesViewerName(VoiceProfile b)
		{
			// Compares under the current culture ignoring case, unlike the ordinal prefix match in
			// EmoteNameMatcher.
			return string.Equals(b.Name, TargetName, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	private sealed class EmoteNameMatcher
	{
		public string Prefix;

		public EmoteNameMatcher()
		{
		}

		internal bool MatchesPrefix(BannedTerm b)
		{
			return b.GetName().StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed class VoiceNameMatcher
	{
		public string NameToMatch;

		public VoiceNameMatcher()
		{
		}

		internal bool IsNameMatch(VoiceProfile b)
		{
			return string.Equals(b.Name, NameToMatch, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	private sealed class ViewerFetch
	{
		public PageLoader Lookup;

		public string Login;

		internal Task<ChatMessageSource> FetchAsync()
		{
			// Returns the pageClient task as is; the viewer machine passes this method to
			// ExecuteAsync as a delegate.
			return Lookup.pageClient.GetViewerAsync(Login);
		}
	}

	private sealed class ProcessingContext
	{
		public PageLoader Lookup;

		public bool IsMuted;

		[AsyncStateMachine(typeof(ProcessStateMachine))]
		internal Task<bool> RunAsync()
		{
			ProcessStateMachine stateMachine = default(ProcessStateMachine);
			stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.Owner = this;
			stateMachine.State = -1;
			// Start runs MoveNext synchronously on the calling thread up to the first await that
			// is not already complete.
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ProcessStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder<bool> Builder;

			public ProcessingContext Owner;

			private TaskAwaiter<ChannelInfo2> pendingAwaiter;

			[MethodImpl(MethodImplOptions.NoInlining)]
			void IAsyncStateMachine.MoveNext()
			{
				bool result;
				ChannelInfo2 info = null;
				string message = null;
				int num = State;
				ProcessingContext context = Owner;
				try
				{
					bool failed = false;
					try
					{
						TaskAwaiter<ChannelInfo2> awaiter;
						if (num != 0)
						{
							awaiter = context.Lookup.apiClient.LoadChannelAsync(context.Lookup.options).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								num = (State = 0);
								pendingAwaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
						}
						else
						{
							awaiter = pendingAwaiter;
							pendingAwaiter = default(TaskAwaiter<ChannelInfo2>);
							num = (State = -1);
						}
						info = awaiter.GetResult();
					}
					catch (LookupException ex)
					{
						Log.Error(ex, "" + ex.Message);
						if (!context.IsMuted)
						{
							context.Lookup.StatusChanged?.Invoke(context.Lookup, new ChatMessage("", "", true));
						}
						failed = true;
					}
					if (failed)
					{
						result = false;
					}
					else if (info == null)
					{
						context.Lookup.Stop();
						context.Lookup.StatusChanged?.Invoke(context.Lookup, new ChatMessage("", "", true));
						result = false;
					}
					else if (!context.Lookup.apiClient.TryResolveName(info, ref message, context.Lookup.issues))
					{
						context.Lookup.Stop();
						context.Lookup.StatusChanged?.Invoke(context.Lookup, new ChatMessage("", message, true));
						result = false;
					}
					else
					{
						// options is replaced only on success, and it is also the input to the
						// next LoadChannelAsync call.
						context.Lookup.options = info;
						context.Lookup.ChannelLoaded?.Invoke(context.Lookup, context.Lookup.options);
						result = true;
					}
				}
				catch (Exception exception)
				{
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}
	}
}

/*
 * Holds the nested helpers of SpeechEventHandler. A state machine runs the handler's RunAsync to
 * completion under the handler's cancellation token. A singleton supplies stateless selectors and
 * tests, and small classes each capture one or two values in public fields that they compare or
 * fetch against. Each capture field must be set before the method that reads it is called. Several
 * classes pass the handler's serverUri field as a ViewerRepository to fetch viewers or follower
 * data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public partial class SpeechEventHandler
{
	private partial struct AsyncRunStateMachine : IAsyncStateMachine
	{
		void IAsyncStateMachine.MoveNext()
		{
			// Any state other than 0 starts the run, 0 means resuming after a suspended await, and
			// -2 marks completion, whether it succeeded or failed.
			int state = StateNumber;
			SpeechEventHandler host = Host;
			try
			{
				TaskAwaiter awaiter;
				if (state != 0)
				{
					// Starts RunAsync with the token of host.cancellationTokenSource; if the task
					// has already finished, execution falls through to GetResult without
					// suspending.
					awaiter = GetTaskAwaiter(host.RunAsync(GetCancellationToken(host.cancellationTokenSource)));
					if (!awaiter.IsCompleted)
					{
						// The awaiter and state 0 are saved before the continuation is registered,
						// so the MoveNext call made when the task completes takes the resume
						// branch.
						StateNumber = 0;
						_SMOrocXC1rgTraSbQyFBG1yDaNEA = awaiter;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = _SMOrocXC1rgTraSbQyFBG1yDaNEA;
					// Clearing the stored awaiter drops the reference to the finished task, and
					// state -1 marks the machine as running again.
					_SMOrocXC1rgTraSbQyFBG1yDaNEA = default(TaskAwaiter);
					StateNumber = -1;
				}
				// GetResult rethrows any exception or cancellation from RunAsync, and the catch
				// below turns it into a faulted builder task.
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				// Marks the machine finished before the builder's task is faulted with the
				// exception.
				StateNumber = -2;
				Builder.SetException(exception);
				return;
			}
			StateNumber = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// Reads Token from the given source, so a null source throws NullReferenceException before
		/// RunAsync is ever called.
		/// </summary>
		internal static CancellationToken GetCancellationToken(CancellationTokenSource source)
		{
			return source.Token;
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}

	/// <summary>
	/// Shared stateless singleton whose instance methods match the signatures of the static Func
	/// fields, covering tests, projections, counting and formatting over bans, viewers, voice
	/// entries and commands. The fields start null, and nothing in this class assigns them.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly SpeechEventHandler.DelegateCache Instance = new SpeechEventHandler.DelegateCache();

		public static Func<Task<bool>, Task<bool>> IdentityBoolTask;

		public static Func<BanRecord, bool> ExpiryMissingTest;

		public static Func<BanRecord, bool> ExpiryPresentTest;

		public static Func<MessageBatch, Viewer2> TargetResolver;

		public static Func<Viewer, string> SelectName;

		public static Func<Viewer2, bool> NamedTargetTest;

		public static Func<VoiceEntry, string> SelectText;

		public static Func<VoiceEntry, VoiceEntry> ItemIdentity;

		public static Func<string, IEnumerable<VoiceEntry>, VoiceCount<string, int>> CountedPairFactory;

		public static Func<VoiceCount<string, int>, string> PairNameSelector;

		public static Func<VoiceCount<string, int>, int> PairCountSelector;

		public static Func<VoiceCommand, string> CommandSelector;

		public static Func<Viewer, string> DisplaySelector;

		public static Func<VoiceProfile, string> FullNameSelector;

		public static Func<ViewerSummary, int> OrdinalSelector;

		internal Task<bool> PassThroughTask(Task<bool> task)
		{
			return task;
		}

		/// <summary>
		/// True when ReadExpiry yields a DateTime? without a value; IsExpiryPresent returns the
		/// exact opposite, so together the two split a set of ban records into disjoint groups.
		/// </summary>
		internal bool IsExpiryMissing(BanRecord record)
		{
			DateTime? dateTime = ReadExpiry(record);
			DateTime? dateTime2 = dateTime;
			if (!dateTime2.HasValue)
			{
				return true;
			}
			return false;
		}

		internal bool IsExpiryPresent(BanRecord record)
		{
			DateTime? dateTime = ReadExpiry(record);
			DateTime? dateTime2 = dateTime;
			if (!dateTime2.HasValue)
			{
				return false;
			}
			return true;
		}

		internal Viewer2 ResolveTarget(MessageBatch batch)
		{
			return ToBindingTarget(batch);
		}

		internal string GetName(Viewer viewer)
		{
			return viewer.Name;
		}

		/// <summary>
		/// Returns whatever Viewer2.AreEqual gives when comparing the target to null, so the result
		/// depends on how that method treats a null right side.
		/// </summary>
		internal bool IsNamedTarget(Viewer2 target)
		{
			return AreSameTarget(target, null);
		}

		internal string GetText(VoiceEntry item)
		{
			return TextOf(item);
		}

		internal VoiceEntry PassItem(VoiceEntry item)
		{
			return item;
		}

		/// <summary>
		/// Materializes the items with ToList and stores their count with the key, so a key with
		/// three entries yields a pair with count 3; the sequence is enumerated once per call.
		/// </summary>
		internal VoiceCount<string, int> CreateCountedPair(string key, IEnumerable<VoiceEntry> items)
		{
			return new VoiceCount<string, int>(key, System.Linq.Enumerable.ToList(items).Count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string FormatPair(VoiceCount<string, int> pair)
		{
			// Fills a format string obtained from Module.q, passing VoiceType as argument 0 and
			// Count as argument 1 to string.Format; a format that refers to a higher index throws
			// FormatException.
			return FormatWith(Module.q<string>(1796049468), pair.VoiceType, pair.Count);
		}

		internal int GetPairCount(VoiceCount<string, int> pair)
		{
			return pair.Count;
		}

		internal string GetCommand(VoiceCommand command)
		{
			return command.Command;
		}

		internal string GetDisplay(Viewer viewer)
		{
			return viewer.Display;
		}

		internal string GetFullName(VoiceProfile profile)
		{
			return profile.Name;
		}

		/// <summary>
		/// Returns summary.GetCount() through OrdinalOf, the same value CountMatcher compares as
		/// the count.
		/// </summary>
		internal int GetOrdinal(ViewerSummary summary)
		{
			return OrdinalOf(summary);
		}

		internal static DateTime? ReadExpiry(BanRecord record)
		{
			return record.GetExpiresAt();
		}

		internal static Viewer2 ToBindingTarget(MessageBatch batch)
		{
			return batch.GetViewer();
		}

		internal static bool AreSameTarget(Viewer2 left, Viewer2 right)
		{
			return Viewer2.AreEqual(left, right);
		}

		internal static string TextOf(VoiceEntry item)
		{
			return item.GetText();
		}

		internal static string FormatWith(string format, object arg0, object arg1)
		{
			return string.Format(format, arg0, arg1);
		}

		internal static int OrdinalOf(ViewerSummary summary)
		{
			return summary.GetCount();
		}
	}

	/// <summary>
	/// Generic singleton in which T is used by no member, so each closed type gets its own Instance
	/// and static fields. Its helpers unwrap inner exceptions and test exception types.
	/// </summary>
	[Serializable]
	private sealed class ExceptionFilterCache<T>
	{
		public static readonly SpeechEventHandler.ExceptionFilterCache<T> Instance = new SpeechEventHandler.ExceptionFilterCache<T>();

		public static Func<Task<bool>, Task<bool>> IdentityBoolTask;

		public static Func<Exception, Exception> InnerExceptionSelector;

		public static Func<Exception, bool> WebExceptionTest;

		internal Task<bool> PassThroughBoolTask(Task<bool> task)
		{
			return task;
		}

		internal Exception SelectInnerException(Exception exception)
		{
			// Returns InnerException, which is null when the exception has none.
			return GetInnerException(exception);
		}

		internal bool IsWebException(Exception exception)
		{
			// Compares exact runtime types, so an exception derived from System.Net.WebException
			// yields false, and a null exception throws NullReferenceException at GetType.
			return AreTypesEqual(GetRuntimeType(exception), GetTypeFromHandle(typeof(System.Net.WebException).TypeHandle));
		}

		internal static Exception GetInnerException(Exception exception)
		{
			return exception.InnerException;
		}

		internal static Type GetRuntimeType(Exception exception)
		{
			return exception.GetType();
		}

		internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
		{
			return Type.GetTypeFromHandle(handle);
		}

		internal static bool AreTypesEqual(Type left, Type right)
		{
			return left == right;
		}
	}

	private sealed class CommandNameMatcher
	{
		public KeyedItem Reference;

		internal bool MatchesReference(KeyedItem item)
		{
			// Compares the keys of item and Reference by ordinal case-insensitive equality:
			// "Speak" matches "speak", two null keys match, and a single null key does not.
			return EqualsOrdinalIgnoreCase(GetKey(item), GetKey(Reference), StringComparison.OrdinalIgnoreCase);
		}

		internal static string GetKey(KeyedItem item)
		{
			return item.GetKey();
		}

		internal static bool EqualsOrdinalIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}
	}

	private sealed class BanDateHolder
	{
		public BanRecord Source;

		/// <summary>
		/// Ignores key and current and returns Source's expiry; a record without an expiry makes
		/// .Value throw InvalidOperationException, so only records that pass IsExpiryPresent are
		/// usable here.
		/// </summary>
		internal DateTime ReadValue(string key, DateTime current)
		{
			return ReadNullableExpiry(Source).Value;
		}

		internal static DateTime? ReadNullableExpiry(BanRecord record)
		{
			return record.GetExpiresAt();
		}
	}

	private sealed class RewardUpdateState
	{
		public ConnectedArgs Target;

		/// <summary>
		/// Case-sensitive ordinal match of the choice Id against Target's id, so "abc" and "ABC"
		/// differ, unlike the case-insensitive matchers in this class.
		/// </summary>
		internal bool MatchesTargetId(Choice choice)
		{
			return EqualsText(choice.Id, GetNameFromSource(Target));
		}

		internal static string GetNameFromSource(NameSource source)
		{
			return source.GetId();
		}

		internal static bool EqualsText(string left, string right)
		{
			return string.Equals(left, right);
		}
	}

	private sealed class RewardRemovalState
	{
		public DisconnectedArgs Source;

		/// <summary>
		/// Same exact, case-sensitive comparison as RewardUpdateState, made against the id of the
		/// DisconnectedArgs.
		/// </summary>
		internal bool MatchesSourceId(Choice choice)
		{
			return EqualsText(choice.Id, GetNameFromSource(Source));
		}

		internal static string GetNameFromSource(NameSource source)
		{
			return source.GetId();
		}

		internal static bool EqualsText(string left, string right)
		{
			return string.Equals(left, right);
		}
	}

	private sealed class RewardErrorState
	{
		public ErrorDetailArgs Source;

		/// <summary>
		/// Same exact comparison, made against the id of the ErrorDetailArgs.
		/// </summary>
		internal bool MatchesParentId(Choice choice)
		{
			return EqualsText(choice.Id, GetNameFromParent(Source));
		}

		internal static string GetNameFromParent(NameSource source)
		{
			return source.GetId();
		}

		internal static bool EqualsText(string left, string right)
		{
			return string.Equals(left, right);
		}
	}

	private sealed class OwnerIdMatcher
	{
		public DrainArgs Owner;

		public SpeechEventHandler Client;

		/// <summary>
		/// Matches the choice Id case-sensitively against the id of the owner read from Owner.
		/// </summary>
		internal bool MatchesOwnerId(Choice choice)
		{
			return EqualsText(choice.Id, GetOwnerName(GetOwnerInfo(Owner)));
		}

		internal Task<FollowerInfo> FetchResultAsync()
		{
			// Asks the repository held in Client.serverUri for follower data, with the channel
			// owner's id as the first argument and Owner's owner id as the second; both Owner and
			// Client must be set.
			return FetchResult(Client.serverUri, GetTargetText(Client.channelOwner), GetOwnerName(GetOwnerInfo(Owner)));
		}

		internal static OwnerInfo GetOwnerInfo(OwnerSource source)
		{
			return source.GetOwner();
		}

		internal static string GetOwnerName(OwnerInfo info)
		{
			return info.GetId();
		}

		internal static bool EqualsText(string left, string right)
		{
			return string.Equals(left, right);
		}

		internal static string GetTargetText(Viewer2 target)
		{
			return target.GetId();
		}

		internal static Task<FollowerInfo> FetchResult(ViewerRepository repository, string targetId, string ownerId)
		{
			return repository.GetFollowerAsync(targetId, ownerId);
		}
	}

	private sealed class ExpirySecondsCalculator
	{
		public ExpiryConfig Seconds;

		/// <summary>
		/// Ignores both arguments and returns local time now plus the configured seconds, so 300
		/// seconds read at 12:00:00 gives 12:05:00; a result outside the DateTime range makes
		/// AddSeconds throw ArgumentOutOfRangeException.
		/// </summary>
		internal DateTime ComputeExpiry(string key, DateTime current)
		{
			return DateTime.Now.AddSeconds((double)GetSeconds(Seconds));
		}

		internal static long GetSeconds(ChatContext context)
		{
			return context.GetDurationSeconds();
		}
	}

	private sealed class LoadContext
	{
		public SpeechEventHandler Client;

		public string Name;

		internal Task<Viewer2> FetchAsync()
		{
			// Fetches a viewer by Name through the repository in Client.serverUri;
			// NamedLookupRequest takes the same inputs but calls LookupViewerAsync instead.
			return FetchNamed(Client.serverUri, Name);
		}

		internal static Task<Viewer2> FetchNamed(ViewerRepository repository, string name)
		{
			return repository.FetchViewerAsync(name);
		}
	}

	private sealed class NamedLookupRequest
	{
		public SpeechEventHandler Client;

		public string Name;

		internal Task<Viewer2> LookupAsync()
		{
			return LookupNamed(Client.serverUri, Name);
		}

		internal static Task<Viewer2> LookupNamed(ViewerRepository repository, string name)
		{
			return repository.LookupViewerAsync(name);
		}
	}

	private sealed class BatchQueryRequest
	{
		public IEnumerable<string> Names;

		public SpeechEventHandler Client;

		internal Task<IEnumerable<Viewer2>> QueryAsync()
		{
			// Sends the whole name sequence in one repository call instead of one request per
			// name.
			return QueryNames(Client.serverUri, Names);
		}

		internal static Task<IEnumerable<Viewer2>> QueryNames(ViewerRepository repository, IEnumerable<string> names)
		{
			return repository.GetViewersAsync(names);
		}
	}

	private sealed class NameMatcher
	{
		public Viewer2 Target;

		internal bool MatchesName(Viewer viewer)
		{
			// Matches viewer.Name against Target's login by ordinal comparison that ignores case,
			// so "Alice" matches "alice".
			return EqualsOrdinalIgnoreCase(viewer.Name, GetTargetName(Target), StringComparison.OrdinalIgnoreCase);
		}

		internal static string GetTargetName(Viewer2 target)
		{
			return target.GetLogin();
		}

		internal static bool EqualsOrdinalIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}
	}

	private sealed class CountMatcher
	{
		public global::CountSource CountSource;

		internal bool MatchesCounts(ViewerSummary summary)
		{
			// Both count and index must equal CountSource's, and the index is read only when the
			// counts match: count 2 with index 1 against count 2 with index 3 gives false.
			if (GetCount(summary) == GetSourceCount(CountSource))
			{
				return GetIndex(summary) == GetSourceIndex(CountSource);
			}
			return false;
		}

		internal static int GetCount(ViewerSummary summary)
		{
			return summary.GetCount();
		}

		internal static int GetSourceCount(global::CountSource source)
		{
			return source.GetCount();
		}

		internal static int GetIndex(ViewerSummary summary)
		{
			return summary.GetIndex();
		}

		internal static int GetSourceIndex(global::CountSource source)
		{
			return source.GetIndex();
		}
	}

	private sealed class CommandMatcher
	{
		public string Command;

		internal bool MatchesCommand(VoiceCommand command)
		{
			// Ordinal case-insensitive comparison, so a captured "!Say" matches a command "!say".
			return EqualsOrdinalIgnoreCaseText(Command, command.Command, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsOrdinalIgnoreCaseText(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}
	}

	private sealed class ItemCursor
	{
		public FollowerInfo Session;

		internal bool MatchesSessionId(Choice choice)
		{
			// Exact, case-sensitive match of the choice Id against the id of the captured
			// FollowerInfo.
			return EqualsText(choice.Id, GetResultName(Session));
		}

		internal static string GetResultName(FollowerInfo info)
		{
			return info.GetId();
		}

		internal static bool EqualsText(string left, string right)
		{
			return string.Equals(left, right);
		}
	}

	private sealed class NameCultureMatcher
	{
		public string Name;

		internal bool MatchesName(VoiceProfile profile)
		{
			// Uses the current culture's casing rules, so the result can change with the thread's
			// culture, unlike the ordinal comparisons elsewhere here.
			return EqualsCurrentCultureIgnoreCase(profile.Name, Name, StringComparison.CurrentCultureIgnoreCase);
		}

		internal static bool EqualsCurrentCultureIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}
	}

	private sealed class StringMatcher
	{
		public string Pattern;

		internal bool MatchesText(string text)
		{
			// Compares the whole text to Pattern by ordinal comparison that ignores case; a
			// partial match gives false.
			return EqualsOrdinalIgnoreCaseValue(text, Pattern, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsOrdinalIgnoreCaseValue(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}
	}

	private sealed partial class EmoteCodeMatcher
	{
		public string Expected;

		internal bool MatchesOrdinalValue(ViewerSummary summary)
		{
			// Passes the summary's channel name, Expected and OrdinalIgnoreCase to StartsWithText,
			// so Expected must be set before this is called.
			return StartsWithText(GetChannelName(summary), Expected, StringComparison.OrdinalIgnoreCase);
		}
	}
}

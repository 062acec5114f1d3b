/*
 * Announces chat resubscriptions through async state machines that resume when their awaited tasks
 * finish. ResubNotificationStateMachine records the subscriber and awaits a user lookup. When
 * speaking and subscription events are enabled, it filters the resub message for blocked words,
 * emotes, URLs and length, fills the resub template and passes the text, a voice and a device to
 * the message store. PendingBatchStateMachine awaits one owner call made with Queue, but only when
 * Queue is not empty. Each machine uses State -1 while running, 0 while suspended on an awaiter,
 * and -2 once its builder holds a result or exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private partial struct PendingBatchStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Runs at most twice. The first pass starts the queue call only when Queue has items and
		/// otherwise finishes at once; an incomplete task suspends the machine, and the resumed
		/// pass (State 0) reads the stored awaiter.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			PageLoader owner = _THlHO4QJyUe5vp5I0Y7pSV7Kmab;
			try
			{
				TaskAwaiter awaiter;
				if (State == 0)
				{
					awaiter = Awaiter;
					// Clears the stored awaiter before GetResult so the struct keeps no stale
					// task. GetResult rethrows a fault from the awaited task into the catch below.
					Awaiter = default(TaskAwaiter);
					State = -1;
					awaiter.GetResult();
				}
				else if (Queue.Count != 0)
				{
					awaiter = GetTaskAwaiter(owner._v5rwhZroOG7ALgOFEN3k7rbjdVoA(Queue, false));
					if (!awaiter.IsCompleted)
					{
						State = 0;
						Awaiter = awaiter;
						// Registers this struct for resumption. Returning without SetResult leaves
						// the builder incomplete until MoveNext runs again.
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
					awaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				// Any exception, including one rethrown from the awaited task, ends the machine
				// and goes to the builder instead of propagating from MoveNext.
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// Uses a plain GetAwaiter, so unlike the resub machine this await is not configured with
		/// ConfigureAwait(false).
		/// </summary>
		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}

	/// <summary>
	/// Body of an async void resub announcement: with AsyncVoidMethodBuilder no caller awaits it,
	/// so faults handed to SetException are not seen by whoever started it.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ResubNotificationStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public PageLoader Owner;

		public NotifyRequest Subscription;

		/// <summary>
		/// Holds the user-lookup awaiter across a suspension; ConfigureAwait(false) lets the
		/// continuation run off the captured context.
		/// </summary>
		private ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter Awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			PageLoader owner = Owner;
			try
			{
				ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter awaiter;
				if (State != 0)
				{
					// The subscriber is added to subscribedIds before the lookup is awaited, so it
					// stays recorded even if the lookup or later steps throw.
					owner.subscribedIds.Add(GetDisplayName(Subscription));
					awaiter = owner._UhwXDYOAE5yvVVLDwuu7tgrK3qW(GetDisplayName(Subscription), GetMessage(Subscription), GetChannel(Subscription), default(ViewerRole), null).ConfigureAwait(false).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = 0;
						Awaiter = awaiter;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = Awaiter;
					Awaiter = default(ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter);
					State = -1;
				}
				// On both paths user is the lookup result; a failed lookup is rethrown here into
				// the outer catch.
				ChatUser user = awaiter.GetResult();
				// All three switches must be on, otherwise the machine completes without speaking
				// or logging.
				if (owner.settings.Enabled && owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Speak && owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Subscriptions)
				{
					string userName = ExtractText(GetUserSettings(Subscription));
					string displayName = owner._wtqIrWRkqpoJwMkpu2qo7Jz9SZ(user);
					string message = TrimText(GetRawText(Subscription));
					// ContainsBlockedWord may rewrite message by ref. A hit logs the user and
					// blanks the message, which skips the emote, URL and length steps because each
					// first tests IsEmptyText.
					if (owner.ContainsBlockedWord(ref message))
					{
						owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.t<string>(-27478571), JoinParts(Module.p<string>(1378116224), user.Display, Module.s<string>(699149258)));
						message = string.Empty;
					}
					if (!IsEmptyText(message))
					{
						// An empty list is passed as the second rule set, so only the
						// subscription's own filter rules are applied.
						owner.StripEmotes(GetFilterRules(Subscription), new List<FilterRule2>(), ref message);
					}
					if (!IsEmptyText(message) && owner.settings.UrlFilter != default(ProfanityFilterMode))
					{
						// Only the first match counts. In Strip mode a match at index 0 leaves an
						// empty string.
						int urlIndex = FindIndex(message, Module.q<string>(1591808452));
						if (urlIndex > -1)
						{
							if (owner.settings.UrlFilter == ProfanityFilterMode.Strip)
							{
								owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.r<string>(493464035), JoinParts(Module.p<string>(1378116224), user.Display, Module.t<string>(-1318821639)));
								// Keeps the text before the match: for a match at index 12,
								// characters 0 to 11 remain.
								message = SliceText(message, 0, urlIndex);
							}
							else
							{
								owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.q<string>(-933641416), JoinParts(Module.q<string>(-253733073), user.Display, Module.s<string>(1189838638)));
								message = string.Empty;
							}
						}
					}
					int wordCount;
					// ExceedsWordLimit returns the counted words through wordCount, which is
					// logged along with the dropped message.
					if (!IsEmptyText(message) && owner.ExceedsWordLimit(message, out wordCount))
					{
						owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.p<string>(-2000415561), FormatText(Module.p<string>(579106504), user.Display, wordCount, message));
						message = string.Empty;
					}
					// Template arguments in order: display name, months, streak, the name taken
					// from the user settings, and the filtered message.
					SpeechRequest<string, int, int, string, string> request = new SpeechRequest<string, int, int, string, string>(displayName, GetSubscriberMonths(Subscription), GetSubscriberStreak(Subscription), userName, message);
					string template;
					// The choice reads the raw, unfiltered text, so a resub whose message was
					// blanked by filtering still uses the with-message template, with an empty
					// message argument.
					if (!IsEmptyText(GetRawText(Subscription)) && GetTextLength(GetRawText(Subscription)) > 0)
					{
						template = owner.settings._IICZX72i9IjDgKlz25I7mOqEtat._JLR5Ffk9t2snBlCsuBvzmOEcryM(Speaker.bot.Enums.EventString.ResubWithMessage);
					}
					else
					{
						template = owner.settings._IICZX72i9IjDgKlz25I7mOqEtat._JLR5Ffk9t2snBlCsuBvzmOEcryM(Speaker.bot.Enums.EventString.Resub);
					}
					string text = TemplateFormatter.Format(template, new object[]
					{
						request
					});
					owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.r<string>(-1720848096), FormatTextArray(Module.p<string>(903921741), new object[]
					{
						user.Display,
						userName,
						GetSubscriberMonths(Subscription),
						GetSubscriberStreak(Subscription)
					}));
					owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.t<string>(-27478571), JoinParts(Module.r<string>(1546626386), text, Module.s<string>(-84397688)));
					// Resolves a voice from the event's voice setting with DefaultVoice as a
					// further candidate; a null result ends the handler without speaking.
					SpeechProfile voice = owner.voiceResolver._HmhJ8xFUI6B9OoZBt4bfUVUyXkE(owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Voice, new Guid?[]
					{
						owner.settings.DefaultVoice
					});
					if (voice != null)
					{
						PlaybackSettings playback = voice.GetRandomVoice();
						// Speech is queued only when this comparison of playback with null returns
						// false.
						if (!PlaybackSettings._YbC8t4oUhNxot1Rism4npEXkafc(playback, null))
						{
							// The voice's own device and the general settings device both go to
							// CoalesceGuid to pick the output device.
							Guid? device = _6jP1WEAMXP4jzW7escrSBxyipap.CoalesceGuid(voice.AudioDevice, owner.settings._hGbRDQspTohEIGLqZLiWnwhbQmE.DeviceGuid);
							EventContext context = new EventContext
							{
								_hxJDRU35sTDVt4HflyWcYelWeWY = Module.p<string>(1678034920),
								_DV8oUen4lj99jPPfCJ0J4Y52CrP = Subscription,
								_G1FkSwVOBTEfMKp2XFbpZArHgRb = playback,
								_BTqcrUEvBU7eLIegmchL19SacpBA = text
							};
							// Only SpeechException is caught here; it is logged at debug level and
							// through the owner, and the machine still completes normally. Other
							// exceptions reach the outer catch.
							try
							{
								owner.messageStore._vU7b9yzHbGXmtadpCsGazs2AhNL(text, playback, device, context);
							}
							catch (SpeechException)
							{
								LogDebug(JoinParts(playback.Name, Module.q<string>(-730225470), user.Display));
								owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.p<string>(-2000415561), JoinParts(playback.Name, Module.r<string>(-1249457655), user.Display));
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// These helpers each wrap one accessor or string operation and add no checks, so a null
		/// string passed to TrimText, FindIndex or GetTextLength throws into the outer catch.
		/// </summary>
		internal static string GetDisplayName(_8bR4YDIeviedO520Laz2qDYv74G request)
		{
			return request._NGQBaFHTytgzRUSuksebxe9jfBC();
		}

		internal static string GetMessage(_8bR4YDIeviedO520Laz2qDYv74G request)
		{
			return request._2TDa9rknsjShI39BjSbLMvcLInbA();
		}

		internal static string GetChannel(_8bR4YDIeviedO520Laz2qDYv74G request)
		{
			return request._skLAEQgfopM58GO9sIdrXaBLdam();
		}

		internal static ChatEventArgs2 GetUserSettings(ChatContext context)
		{
			return context._FpCzCeZPToBZugXDpzTHt4Pqd7l();
		}

		internal static string ExtractText(ChatEventArgs2 args)
		{
			return EventFormatter._GNL0NfC2L8yUpZVOWAvXlTVgMoA(args);
		}

		internal static string GetRawText(ChatContext context)
		{
			return context._8KXFLSwi6M1TBBZOPpvrhCeOVsC();
		}

		internal static string TrimText(string text)
		{
			return text.Trim();
		}

		internal static string JoinParts(string first, string second, string third)
		{
			return first + second + third;
		}

		internal static bool IsEmptyText(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static List<BannedTerm> GetFilterRules(ChatContext context)
		{
			return context._wY2SIcYXS5mvZqwLTmEmbqQt3uA();
		}

		internal static int FindIndex(string text, string value)
		{
			return text.IndexOf(value);
		}

		internal static string SliceText(string text, int start, int length)
		{
			return text.Substring(start, length);
		}

		internal static string FormatText(string format, object arg0, object arg1, object arg2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		internal static int GetSubscriberMonths(NotifyRequest request)
		{
			return request._5V1l3MQdfS2XmP2BZBKhGg9S8pi();
		}

		internal static int GetSubscriberStreak(NotifyRequest request)
		{
			return request._OW8dbJfGAxZdeFt2EOuNMNa5U2hA();
		}

		internal static int GetTextLength(string text)
		{
			return text.Length;
		}

		internal static string FormatTextArray(string format, object[] args)
		{
			return string.Format(format, args);
		}

		internal static void LogDebug(string message)
		{
			Log.Debug(message);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct ProcessMessageStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Uses the same -1, 0 and -2 scheme as the other machines, resuming on a ChatUser awaiter.
		/// </summary>
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public PageLoader Owner;

		public ChatContext Context;

		private ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter Awaiter;
	}
}

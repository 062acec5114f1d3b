/*
 * Holds the async state machines and small static helpers behind ChatCommandHandler's save and
 * resub notification methods. Each MoveNext runs its body until an awaited task is still pending.
 * It then stores the awaiter, sets State to 0 and registers itself with its
 * AsyncVoidMethodBuilder, and on the next call the State 0 branch picks the awaiter back up. Two
 * machines pass a saved-entry list to the owner's SaveEntriesAsync, and they differ only in the
 * boolean they pass. The resub machine awaits SpeakAsync for a Chatter, then filters and renders a
 * resub announcement and enqueues it on the owner's audio queue.
 */
using Serilog;
using Speaker.bot.DataModels;
using Speaker.bot.Enums;
using Speaker.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Twitch.ChatClient.Models.Events;
using Twitch.ClientApi.Models.Chat;
using Twitch.Common.Enums;
using Twitch.Common.Events;
using Twitch.Common.Models.Api;
using Twitch.Common.Models.Communication;
using Twitch.EventSub.Models.Events;
using Twitch.EventSub.Models.Payload.Channel;
using Twitch.PubSub.Models.Responses.Messages;

public partial class ChatCommandHandler
{
	private partial struct CommandStateMachine : IAsyncStateMachine
	{
		internal static string GetDisplayName(ChatTarget target)
		{
			return target.GetDisplayName();
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException when count is larger than the text length; a count
		/// equal to the length returns an empty string.
		/// </summary>
		internal static string SkipChars(string text, int count)
		{
			return text.Substring(count);
		}

		internal static bool IsEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static Task SendMessageAsync(ChatClient client, string channel, string message)
		{
			return client.SendMessageAsync(channel, message);
		}

		/// <summary>
		/// Passing false lets the continuation run without returning to the captured
		/// synchronization context.
		/// </summary>
		internal static ConfiguredTaskAwaitable AwaitWithContext(Task task, bool continueOnCapturedContext)
		{
			return task.ConfigureAwait(continueOnCapturedContext);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct SendAllStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// 0 means suspended at the save await and -2 means finished; any other value starts the
		/// body from the beginning.
		/// </summary>
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public List<SavedEntry> Recipients;

		public ChatCommandHandler Owner;

		private TaskAwaiter awaiter;

		/// <summary>
		/// An empty Recipients list skips the save and completes at once; a null list throws inside
		/// the try and so ends in SetException.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			ChatCommandHandler owner = Owner;
			try
			{
				TaskAwaiter taskAwaiter;
				if (num == 0)
				{
					taskAwaiter = awaiter;
					// Clearing the stored awaiter drops the reference to the finished task, and
					// State -1 marks the machine as running again before GetResult rethrows any
					// save failure.
					awaiter = default(TaskAwaiter);
					State = -1;
					taskAwaiter.GetResult();
				}
				else if (Recipients.Count != 0)
				{
					// Passes true as the flag, which is the only difference from
					// SaveEntriesStateMachine.
					taskAwaiter = GetTaskAwaiter(owner.SaveEntriesAsync(Recipients, true));
					if (!taskAwaiter.IsCompleted)
					{
						State = 0;
						awaiter = taskAwaiter;
						// Registers this struct as the continuation, so MoveNext runs again with
						// State 0 once the save finishes.
						Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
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

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct SaveEntriesStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public List<SavedEntry> Entries;

		public ChatCommandHandler Owner;

		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			ChatCommandHandler owner = Owner;
			try
			{
				TaskAwaiter taskAwaiter;
				if (num == 0)
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					State = -1;
					taskAwaiter.GetResult();
				}
				else if (Entries.Count != 0)
				{
					// Same flow as SendAllStateMachine, but passes false as the flag.
					taskAwaiter = GetTaskAwaiter(owner.SaveEntriesAsync(Entries, false));
					if (!taskAwaiter.IsCompleted)
					{
						State = 0;
						awaiter = taskAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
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

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct ResubNotificationStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public RefreshArgs Request;

		public ChatCommandHandler Owner;

		/// <summary>
		/// Because this awaiter comes from ConfigureAwait(false), the resumed part, SpeakResub
		/// included, may run off the original context.
		/// </summary>
		private ConfiguredTaskAwaitable<Chatter>.ConfiguredTaskAwaiter configuredAwaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			ChatCommandHandler owner = Owner;
			try
			{
				ConfiguredTaskAwaitable<Chatter>.ConfiguredTaskAwaiter chatterAwaiter;
				if (num != 0)
				{
					// When the request reports that speaking is not allowed, the user filter is
					// updated with the login and the formatted message text; SpeakAsync below runs
					// in both cases.
					if (!IsSpeakingAllowed(Request))
					{
						owner.userFilter.Update(GetUserLogin(Request), FormatText(GetMessageText(Request)));
					}
					chatterAwaiter = owner.SpeakAsync(GetUserLogin(Request), GetChannelName(Request), GetUserDisplayName(Request), default(ViewerRole), default(bool?), true).ConfigureAwait(false).GetAwaiter();
					if (!chatterAwaiter.IsCompleted)
					{
						State = 0;
						configuredAwaiter = chatterAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref chatterAwaiter, ref this);
						return;
					}
				}
				else
				{
					chatterAwaiter = configuredAwaiter;
					configuredAwaiter = default(ConfiguredTaskAwaitable<Chatter>.ConfiguredTaskAwaiter);
					State = -1;
				}
				// GetResult rethrows any SpeakAsync failure, and the catch turns it into
				// SetException, so SpeakResub is skipped.
				Chatter chatter = chatterAwaiter.GetResult();
				SpeakResub(owner, chatter);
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

		/// <summary>
		/// All three settings gates must be on before anything is logged or spoken. The message
		/// then passes through a word filter, emote tagging, a marker check and a word limit, and
		/// each of these can blank it.
		/// </summary>
		private void SpeakResub(ChatCommandHandler owner, Chatter chatter)
		{
			if (!owner.settings.Enabled)
			{
				return;
			}
			if (!owner.settings.Events.Speak)
			{
				return;
			}
			if (!owner.settings.Events.Subscriptions)
			{
				return;
			}
			string tier = FormatMessage(GetMessageText(Request));
			string displayName = owner.GetDisplayName(chatter);
			string message = TrimText(GetRawText(Request));
			// A true result clears the whole message rather than keeping the edited text.
			if (owner.FilterBadWords(ref message))
			{
				owner.RaiseLogged("Resub", ConcatText("Filtered words in resub message from ", chatter.Display, "."));
				message = string.Empty;
			}
			if (!IsEmptyText(message))
			{
				// Emote tags are built from the request's subscriber list with an empty
				// completed-item list, and the message may be rewritten through ref.
				owner.BuildEmoteTagList(GetSubscribers(Request), new List<CompletedItem>(), ref message);
			}
			if (!IsEmptyText(message) && owner.settings.UrlFilter != default(ProfanityFilterMode))
			{
				// Example: if the marker starts at index 3, Strip mode keeps characters 0 to 2,
				// and any other non-default mode clears the message.
				int index = FindIndexOf(message, "free_chatting_role_choice_1");
				if (index > -1)
				{
					if (owner.settings.UrlFilter == ProfanityFilterMode.Strip)
					{
						owner.RaiseLogged("Resub", ConcatText("Stripped link from resub message of ", chatter.Display, "."));
						message = SubstringRange(message, 0, index);
					}
					else
					{
						owner.RaiseLogged("Resub", ConcatText("Removed resub message with link from ", chatter.Display, "."));
						message = string.Empty;
					}
				}
			}
			int wordCount;
			// wordCount comes back from ExceedsMaxWords and goes into the log entry next to the
			// limit text and the removed message.
			if (!IsEmptyText(message) && owner.ExceedsMaxWords(message, out wordCount))
			{
				owner.RaiseLogged("Resub", FormatText("Resub message from {0} removed: {1} ({2}) - {3}", new object[] { chatter.Display, owner.GetLimitMessage(), wordCount, message }));
				message = string.Empty;
			}
			// The record holds, in order, the display name, viewer count, follower count, tier
			// text and filtered message, and it is the only argument passed to
			// TemplateRenderer.Render.
			StreakRewardRecord<string, int, int, string, string> record = new StreakRewardRecord<string, int, int, string, string>(displayName, GetViewerCount(Request), GetFollowerCount(Request), tier, message);
			string template;
			// The choice checks the raw text, not the filtered message, so a resub whose message
			// was filtered to empty still uses the ResubWithMessage template with an empty
			// message.
			if (!IsEmptyText(GetRawText(Request)) && GetTextLength(GetRawText(Request)) > 0)
			{
				template = owner.settings.Events.GetTemplate(EventString.ResubWithMessage);
			}
			else
			{
				template = owner.settings.Events.GetTemplate(EventString.Resub);
			}
			string text = TemplateRenderer.Render(template, new object[] { record });
			owner.RaiseLogged("Resub", FormatText("Resub from {0}: {1} ({2}/{3})", new object[] { chatter.Display, tier, GetViewerCount(Request), GetFollowerCount(Request) }));
			owner.RaiseLogged("Resub", ConcatText("Speaking: '", text, "'"));
			// The events voice is tried with the default voice as the fallback candidate. A null
			// source or a null-equal preset ends the method without speaking, after the log
			// entries above were already written.
			AudioSource source = owner.voiceSelector.SelectSource(owner.settings.Events.Voice, new Guid?[] { owner.settings.DefaultVoice });
			if (source == null)
			{
				return;
			}
			SpeechPreset preset = source.GetPreset();
			if (SpeechPreset.IsEqualTo(preset, null))
			{
				return;
			}
			Guid? device = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, owner.settings.Output.DeviceGuid);
			NamedEventInfo eventInfo = new NamedEventInfo
			{
				Name = "Resub",
				Details = Request,
				State = preset,
				Label = text
			};
			// Only SpeechException is caught here and logged twice; any other exception leaves
			// SpeakResub and reaches MoveNext's catch.
			try
			{
				owner.audioQueue.Enqueue(text, preset, device, eventInfo, false);
			}
			catch (SpeechException)
			{
				LogDebugMessage(ConcatText(preset.Name, ": Will not be spoken: ", chatter.Display));
				owner.RaiseLogged("Resub", ConcatText(preset.Name, ": Will not be spoken: ", chatter.Display));
			}
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		internal static bool IsSpeakingAllowed(UserEventArgs args)
		{
			return args.IsSpeakingAllowed();
		}

		internal static string GetUserLogin(UserEventArgs args)
		{
			return args.GetUserLogin();
		}

		internal static ChatText GetMessageText(ChatEnvelope envelope)
		{
			return envelope.GetMessageText();
		}

		internal static string FormatText(ChatText text)
		{
			return TextFormatter.FormatText(text);
		}

		internal static string GetChannelName(UserEventArgs args)
		{
			return args.GetChannelName();
		}

		internal static string GetUserDisplayName(UserEventArgs args)
		{
			return args.GetUserDisplayName();
		}

		internal static string FormatMessage(ChatText text)
		{
			return TextFormatter.FormatMessage(text);
		}

		internal static string GetRawText(ChatEnvelope envelope)
		{
			return envelope.GetRawText();
		}

		/// <summary>
		/// A null raw text throws here, which sends the resub down the builder's exception path.
		/// </summary>
		internal static string TrimText(string text)
		{
			return text.Trim();
		}

		internal static string ConcatText(string first, string second, string third)
		{
			return first + second + third;
		}

		internal static bool IsEmptyText(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static List<CacheItem> GetSubscribers(ChatEnvelope envelope)
		{
			return envelope.GetSubscribers();
		}

		/// <summary>
		/// Uses culture-sensitive string.IndexOf(string), and -1 means not found.
		/// </summary>
		internal static int FindIndexOf(string text, string value)
		{
			return text.IndexOf(value);
		}

		/// <summary>
		/// Its only caller passes the found marker index as length, which always fits inside the
		/// text.
		/// </summary>
		internal static string SubstringRange(string text, int startIndex, int length)
		{
			return text.Substring(startIndex, length);
		}
	}
}

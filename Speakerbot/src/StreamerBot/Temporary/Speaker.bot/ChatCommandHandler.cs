/*
 * Turns chat messages into queued speech and records chatters. SpeakMessage takes a message batch
 * through text cleanup, bad-word, URL and word-count checks, and an optional spoken name. It then
 * picks a speech preset and audio device by precedence and hands them to the audio queue.
 * HandleMessage and OnVoiceSpoken store a chatter through the entry logger and raise the completed
 * event with the stored result. The remaining methods detach and stop the timers, check user
 * filters, or fetch lists for the current session over the socket connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

public partial class ChatCommandHandler
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SpeakMessage(MessageBatch batch, Chatter chatter, string commandPrefix = null, SpeechPreset overridePreset = null, bool skipUserName = true)
	{
		string text = TrimText(GetMessageText(batch));
		// A true result drops the whole message; the call receives the text by reference, so it
		// may also change it.
		if (FilterBadWords(ref text))
		{
			return;
		}
		BuildEmoteTagList(GetPendingItems(batch), GetCompletedItems(batch), ref text);
		if (!IsEmptyText(commandPrefix))
		{
			// The extra one skips the character that follows the prefix. For example, a
			// three-character prefix gives start 4, so a text of length 4 or less has nothing left
			// to speak and is dropped.
			int start = GetStringLength(commandPrefix) + 1;
			if (start >= GetStringLength(text))
			{
				return;
			}
			text = SliceFrom(text, start);
		}
		// Any non-default mode searches for a marker string. Strip keeps only the text before it,
		// and every other non-default mode drops the message.
		if (this.settings.UrlFilter != default(ProfanityFilterMode))
		{
			int index = FindIndexOf(text, Module.q<string>(-370405300));
			if (index > -1)
			{
				if (this.settings.UrlFilter != ProfanityFilterMode.Strip)
				{
					return;
				}
				text = SliceText(text, 0, index);
			}
		}
		int wordCount;
		if (ExceedsMaxWords(text, out wordCount))
		{
			RaiseLogged(Module.r<string>(917435928), FormatFour(Module.t<string>(-407938726), chatter.Display, wordCount, text));
			return;
		}
		// Prefix slicing or URL stripping can leave nothing to speak.
		if (GetStringLength(text) == 0)
		{
			return;
		}
		if (!skipUserName && this.settings.SayUserName)
		{
			string name = chatter.Display;
			if (!IsEmptyText(chatter.Nickname))
			{
				name = chatter.Nickname;
			}
			// In grace mode a missing key yields DateTime.MinValue, so a chatter's first message
			// always carries the name. The timestamp is refreshed on every message, even when the
			// name is skipped. With a grace of 30 seconds, a message at 12:00:00 and another at
			// 12:00:20 gives no name on the second, and the window restarts from 12:00:20.
			if (this.settings.LastSpokeGraceSeconds > 0d)
			{
				DateTime lastSpoke;
				this._timestampsByKey.TryGetValue(chatter.Id, out lastSpoke);
				if (DateTime.Now >= lastSpoke.AddSeconds(this.settings.LastSpokeGraceSeconds))
				{
					StringBuilder builder = CreateBuilder();
					AppendText(builder, Concat(name, Module.p<string>(-450026160)));
					// The postfix is added only when the batch has no further items.
					if (!HasMoreItems(batch) && !IsEmptyText(this.settings.UserSaidPostfix))
					{
						AppendText(builder, Concat(this.settings.UserSaidPostfix, Module.r<string>(1303690305)));
					}
					AppendText(builder, text);
					text = ToText(builder);
				}
				this._timestampsByKey[chatter.Id] = DateTime.Now;
			}
			else if (!this.settings.SayUsernameLastDifferent || TextNotEquals(this._lastError, chatter.Id))
			{
				// Without a grace period the name is repeated each time unless
				// SayUsernameLastDifferent is set and the same chatter spoke last, tracked by the
				// id in _lastError.
				StringBuilder builder = CreateBuilder();
				AppendText(builder, Concat(name, Module.p<string>(-450026160)));
				if (!HasMoreItems(batch) && !IsEmptyText(this.settings.UserSaidPostfix))
				{
					AppendText(builder, Concat(this.settings.UserSaidPostfix, Module.s<string>(408583888)));
				}
				AppendText(builder, text);
				text = ToText(builder);
				this._lastError = chatter.Id;
			}
		}
		// Each later step overwrites the earlier choice: the chatter's voice, then the sticky
		// presence, then the highlight voice for pending batches. The default voice fills in only
		// if nothing matched, and an explicit override always wins and uses the settings device.
		SpeechPreset preset = null;
		Guid? deviceId = null;
		AudioSource voice = this.voiceSelector.FindProfile(chatter.VoiceId, Array.Empty<Guid?>());
		if (voice != null)
		{
			preset = voice.ToPreset();
			deviceId = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, this.settings.textToSpeech.DeviceGuid);
		}
		if (this.settings.StickyRandomVoice && SpeechPreset.IsNotEqualTo(chatter.Presence, null))
		{
			preset = chatter.Presence;
			deviceId = RandomTokenGenerator.CoalesceGuid(chatter.ConnectionId, this.settings.textToSpeech.DeviceGuid);
		}
		if (this.settings.HighlightVoiceOverride && IsPending(batch))
		{
			AudioSource highlightVoice = this.voiceSelector.FindProfile(this.settings.HighlightVoice, Array.Empty<Guid?>());
			if (highlightVoice != null)
			{
				preset = highlightVoice.ToPreset();
				deviceId = RandomTokenGenerator.CoalesceGuid(highlightVoice.AudioDevice, this.settings.textToSpeech.DeviceGuid);
			}
		}
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			AudioSource defaultVoice = this.voiceSelector.FindProfile(this.settings.DefaultVoice, Array.Empty<Guid?>());
			if (defaultVoice != null)
			{
				preset = defaultVoice.ToPreset();
				deviceId = RandomTokenGenerator.CoalesceGuid(defaultVoice.AudioDevice, this.settings.textToSpeech.DeviceGuid);
			}
		}
		if (SpeechPreset.IsNotEqualTo(overridePreset, null))
		{
			preset = overridePreset;
			deviceId = this.settings.textToSpeech.DeviceGuid;
		}
		// With no preset from any source, nothing is spoken.
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		DisplayReport report = new DisplayReport
		{
			Style = chatter,
			Layout = batch,
			State = preset,
			Label = text
		};
		// A SpeechException is logged at debug level and raised as a log event, then swallowed so
		// the caller continues.
		try
		{
			this.audioQueue.QueueSpeech(text, preset, deviceId, report, false);
		}
		catch (SpeechException)
		{
			LogDebug(ConcatThree(preset.Name, Module.q<string>(-231509487), chatter.Display));
			RaiseLogged(Module.t<string>(1555465413), ConcatThree(preset.Name, Module.s<string>(-1855614666), chatter.Display));
		}
	}

	public void Stop()
	{
		this.MessageReceived -= new EventHandler<AlternateTextSource>(this.HandleMessageReceived);
		RemoveElapsedHandler(this._reconnectTimer, new ElapsedEventHandler(this.OnReconnectTimerElapsed));
		StopTimer(this._reconnectTimer);
		RemoveElapsedHandler(this._heartbeatTimer, new ElapsedEventHandler(this.PruneExpiredEntries));
		StopTimer(this._heartbeatTimer);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal Chatter HandleMessage(PageItem item, bool persist = true)
	{
		// Storing a chatter slower than 300 ms is logged verbosely.
		Stopwatch stopwatch = StartStopwatch();
		Chatter result = this.entryLogger.AddOrUpdate(item, persist);
		StopStopwatch(stopwatch);
		TimeSpan elapsed = GetElapsed(stopwatch);
		if (elapsed.TotalMilliseconds > 300.0)
		{
			LogVerbose(FormatPair(Module.p<string>(1862927816), result.Name, elapsed.TotalMilliseconds));
		}
		// The delegate is copied to a local before the null check, so an unsubscribe between check
		// and call cannot cause a null invocation.
		EventHandler<Chatter> @event = this.completed;
		if (!(@event == null))
		{
			@event(this, result);
		}
		return result;
	}

	private Chatter OnVoiceSpoken(Chatter chatter)
	{
		// Same store-then-notify path as HandleMessage, without timing, and it always persists.
		chatter = this.entryLogger.AddOrUpdate(chatter, true);
		EventHandler<Chatter> @event = this.completed;
		if (!(@event == null))
		{
			@event(this, chatter);
		}
		return chatter;
	}

	public bool IsIgnoredUser(PageItem item)
	{
		// An item is ignored when the handler is enabled and its label matches the current
		// session's label ignoring case, or when the user filter lists it by id.
		return (this.IsEnabled && TextEqualsWith(GetItemLabel(item), GetItemLabel(this.CurrentSession), StringComparison.OrdinalIgnoreCase)) || this.userFilter.IsUserListedById(GetItemLabel(item));
	}

	public bool IsFiltered(PageItem item)
	{
		return this.userFilter.HasUserById(GetItemLabel(item));
	}

	private Task<List<PageItem>> GetChattersAsync()
	{
		return FetchItemsAsync(this._socketConnection, this.CurrentSession);
	}

	private Task<ChatState> GetChatStateAsync()
	{
		return FetchSummaryAsync(this._socketConnection);
	}

	private Task<List<PageItem>> GetViewersAsync()
	{
		return FetchItemsByKeyAsync(this._socketConnection, GetItemLabel(this.CurrentSession));
	}

	private Task<IEnumerable<PageItem>> GetModeratorsAsync()
	{
		return FetchItemSequenceAsync(this._socketConnection, GetItemLabel(this.CurrentSession));
	}

	private Task<IEnumerable<PageItem>> GetVipsAsync()
	{
		return FetchItemStreamAsync(this._socketConnection, GetItemLabel(this.CurrentSession));
	}

	/// <summary>
	/// Makes the same fetch as GetChattersAsync.
	/// </summary>
	private Task<List<PageItem>> GetViewerListAsync()
	{
		return FetchItemsAsync(this._socketConnection, this.CurrentSession);
	}

	private Task<List<BannedUser>> GetBansAsync()
	{
		return FetchRecordsAsync(this._socketConnection, GetItemLabel(this.CurrentSession));
	}

	private Task<List<Subscriber>> GetSubscribersAsync()
	{
		return FetchRecordsFilteredAsync(this._socketConnection, GetItemLabel(this.CurrentSession), true);
	}

	private bool IsIgnoredProfile(VoiceProfile profile)
	{
		return profile.Id == this.settings.IgnoredVoicesProfile;
	}
}

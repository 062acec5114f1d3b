/*
 * Fetches the viewer list, splits it into known and new chatters, and stores the new ones. It then
 * fetches the current session's bans and applies them. Permanent bans go to userFilter in one bulk
 * call. Each expiring ban updates entryLogger's ban state and records a time in _lastSeenByKey. An
 * ApiException2 from either fetch is logged and not rethrown, and a viewer list that is null skips
 * the ban step entirely.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class ChatCommandHandler
{
	private async Task SyncViewersAndBansAsync()
	{
		Stopwatch totalTimer = Stopwatch.StartNew();
		List<PageItem> pages = null;
		try
		{
			pages = await RunAsync<List<PageItem>>(GetViewerListAsync).ConfigureAwait(false);
		}
		catch (ApiException2 exception)
		{
			Log.Error(exception, Module.t<string>(-1668826353));
		}

		// pages stays null if the fetch threw or returned null, and in either case the ban sync
		// below is skipped.
		if (pages == null)
		{
			Log.Error(Module.s<string>(174212444));
		}
		else
		{
			Log.Debug(Module.p<string>(-303121083), pages.Count);

			Stopwatch splitTimer = Stopwatch.StartNew();
			(List<Chatter> knownChatters, List<Chatter> newChatters) = entryLogger.SplitChatters(pages);
			splitTimer.Stop();
			Log.Debug(string.Format(Module.r<string>(-447077003), pages.Count, knownChatters.Count, newChatters.Count, splitTimer.Elapsed.TotalMilliseconds));

			if (newChatters.Count > 0)
			{
				foreach (Chatter chatter in newChatters)
				{
					// Only chatters not already flagged as subscribed are checked, so an existing
					// true flag is never reset to false.
					if (!chatter.Subscribed)
					{
						chatter.Subscribed = userFilter.IsSubscriber(chatter.Id);
					}
				}

				List<Chatter> addedChatters = entryLogger.AddNewChatters(newChatters);
				Log.Debug(string.Format(Module.r<string>(1130476038), addedChatters.Count));
				// Only the chatters that AddNewChatters returns are merged into knownChatters, not
				// the whole newChatters list.
				knownChatters.AddRange(addedChatters);
			}

			try
			{
				Log.Debug(Module.r<string>(2040613457) + CurrentSession.GetDisplayName());
				List<BannedUser> bans = await RunAsync<List<BannedUser>>(GetBansAsync).ConfigureAwait(false);
				if (bans == null)
				{
					Log.Debug(Module.q<string>(107266876) + CurrentSession.GetDisplayName());
				}
				else
				{
					// Bans are split by two cached predicates, and a ban matching neither
					// predicate is not applied anywhere.
					List<BannedUser> permanentBans = bans.Where(DelegateCache.Instance.HasNoExpiry).ToList();
					List<BannedUser> expiringBans = bans.Where(DelegateCache.Instance.IsExpiring).ToList();

					Log.Debug(string.Format(Module.t<string>(957189102), permanentBans.Count, CurrentSession.GetDisplayName()));
					RaiseLogged(Module.q<string>(-913440515), string.Format(Module.p<string>(535562653), permanentBans.Count, CurrentSession.GetDisplayName()));
					Log.Debug(string.Format(Module.q<string>(1111925652), expiringBans.Count, CurrentSession.GetDisplayName()));
					RaiseLogged(Module.t<string>(-1633974036), string.Format(Module.t<string>(-25513489), expiringBans.Count, CurrentSession.GetDisplayName()));

					userFilter.BulkUpdateBannedUsers(permanentBans);

					foreach (BannedUser ban in expiringBans)
					{
						ExpiryReader expiryReader = new ExpiryReader();
						expiryReader.Expiry = ban;
						entryLogger.UpdateBanState(expiryReader.Expiry.GetUserId().ToString(), false);
						string key = expiryReader.Expiry.GetUserId().ToString();
						DateTime? lastSeen = expiryReader.Expiry.GetLastSeen();
						// A new key stores lastSeen, while an existing key's value is replaced by
						// the result of expiryReader.GetExpiryValue.
						_lastSeenByKey.AddOrUpdate(key, lastSeen.Value, expiryReader.GetExpiryValue);
					}
				}
			}
			catch (ApiException2 ex)
			{
				Log.Error(ex, string.Format(Module.p<string>(1255621728), ex.GetStatusCode(), ex.Message));
			}
		}

		// This line runs on every path, because both catch blocks only log ApiException2.
		totalTimer.Stop();
		Log.Debug(string.Format(Module.p<string>(-1973170250), totalTimer.Elapsed.TotalMilliseconds));
	}
}

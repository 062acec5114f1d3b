/*
 * Two async refreshers for the chat handler. SyncSubscriptionsAsync loads the viewer list, sends
 * it to the user filter as a bulk subscription update, then cycles the batch that SplitUpdated
 * separates out to the end of the entry logger's queue. RefreshPagesAsync rebuilds the key-indexed
 * page cache, merges the current session's entries into it, and stores the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class ChatCommandHandler
{
	private async Task SyncSubscriptionsAsync()
	{
		// Continues only while the session is active or suspended.
		if (!this.CurrentSession.IsActive() && !this.CurrentSession.IsSuspended())
		{
			Log.Debug("Twitch info bot for {0} has stopped.", this.CurrentSession.GetDisplayName());
			return;
		}
		Log.Debug("Updating viewer subscriptions for " + this.CurrentSession.GetName());
		List<PageItem> channels = await this.RunAsync<List<PageItem>>(this.GetViewersAsync).ConfigureAwait(false);
		// A null result means the fetch failed, so no updates are applied.
		if (channels == null)
		{
			Log.Error("Exception updating twitch channel bucket.");
			return;
		}
		Log.Debug("Got {1} bulk update eligible channels for {0}.", this.CurrentSession.GetDisplayName(), channels.Count);
		this.RaiseLogged("Viewers", string.Format("Loaded {1} viewers for {0}.", this.CurrentSession.GetDisplayName(), channels.Count));
		this.userFilter.BulkUpdateSubscriptions(channels);
		var (beenUpdated, channelBatch) = this.entryLogger.SplitUpdated(channels);
		if (channelBatch.Count > 0)
		{
			List<Chatter> cycled = this.entryLogger.MoveToEnd(channelBatch);
			Log.Debug(string.Format("Cycling {0} to the end of the queue.", cycled.Count));
			beenUpdated.AddRange(cycled);
		}
	}

	private async Task RefreshPagesAsync()
	{
		List<PageEntry> pages = await this._socketConnection.LoadPagesAsync();
		// Cleared first so keys missing from the fresh load do not linger.
		this._channelsByKey.Clear();
		foreach (PageEntry page in pages)
		{
			// TryAdd keeps the first page for a duplicate key.
			this._channelsByKey.TryAdd(page.GetKey(), page);
		}
		List<PageEntry> updates = await this._socketConnection.FetchPagesAsync(this.CurrentSession.GetId());
		foreach (PageEntry update in updates)
		{
			PageEntry existing;
			if (!this._channelsByKey.TryGetValue(update.GetKey(), out existing))
			{
				continue;
			}
			foreach (NamedEntry entry in update.GetEntries())
			{
				// Entries match by name: existing [a, b] plus update [b2, c] becomes [a, b2, c].
				int num = existing.GetEntries().FindIndex((NamedEntry e) => e.GetName() == entry.GetName());
				if (num != -1)
				{
					existing.GetEntries()[num] = entry;
				}
				else
				{
					existing.GetEntries().Add(entry);
				}
			}
		}
		this._socketEvents.StorePages(this._channelsByKey.Values.ToList<PageEntry>());
		Log.Debug(string.Format("Updated bulk cache with {0} Twitch users", this._channelsByKey.Count));
	}
}

/*
 * Keeps a list of chatters in step with a set of user records. SyncChattersAsync turns the records
 * into page keys and has entryLogger split them into known and pending chatters. It looks up the
 * pending names in batches and sets roles on the items that come back, then imports them.
 * OnElapsed, a timer handler, fetches page items and passes them to entryLogger.Replace.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
	private async Task SyncChattersAsync(List<UserRecord> Commands, bool Verbose)
	{
		if (Commands.Count == 0) {
			return;
		}

		List<PageItem> items = Commands.Select(DelegateCache.Instance.ToPageKey).ToList();
		(List<Chatter>, List<Chatter>) split = entryLogger.Split(items, Verbose);
		List<Chatter> chatUsers = split.Item1;
		List<Chatter> pendingChatUsers = split.Item2;
		Log.Debug(string.Format(Module.p<string>(-947018696), items.Count, Verbose ? Module.t<string>(-622105507) : Module.s<string>(501579160), chatUsers.Count, pendingChatUsers.Count));

		if (pendingChatUsers.Count <= 0) {
			return;
		}

		List<PageItem> groupList = new List<PageItem>();
		// Batches names by 100, so 250 pending chatters give three lookups of 100, 100 and 50.
		IEnumerable<IEnumerable<string>> chunks = StringMerger.Chunk<string>(pendingChatUsers.Select(chatter => chatter.Name), 100);
		foreach (IEnumerable<string> names in chunks) {
			PageEnumerationClosure closure = new PageEnumerationClosure();
			closure.Owner = this;
			closure.Names = names;
			// A null page skips only that batch; the other batches are still collected.
			IEnumerable<PageItem> page = await RunAsync<IEnumerable<PageItem>>(closure.EnumeratePagesAsync).ConfigureAwait(false);
			if (page != null) {
				groupList.AddRange(page);
			}
		}

		// Drops duplicate items, then keeps only those passing IsKeyNull.
		List<PageItem> found = groupList.Distinct().Where(DelegateCache.Instance.IsKeyNull).ToList();
		foreach (PageItem item in found) {
			ChatUserFilter filter = new ChatUserFilter();
			filter.Key = item;
			Chatter match = pendingChatUsers.FirstOrDefault(filter.MatchesKeyName);
			// Defaults to Viewer when no pending chatter matches the item's name.
			filter.Key.SetViewerRole(match?.Role ?? ViewerRole.Viewer);
			if (filter.Key.IsModerator()) {
				// The moderator flag depends on whether userFilter contains the viewer's name.
				filter.Key.SetModerator(userFilter.Contains(filter.Key.GetViewerName()));
			}
		}

		List<Chatter> added = entryLogger.Import(found);
		Log.Debug(string.Format(Module.r<string>(-1820902253), added.Count, Verbose ? Module.s<string>(1073470429) : Module.p<string>(379353663)));
		chatUsers.AddRange(added);
	}

	private async void OnElapsed(object sender, ElapsedEventArgs e)
	{
		try {
			List<PageItem> items = await RunAsync<List<PageItem>>(FetchPageItemsAsync).ConfigureAwait(false);
			// A null fetch logs an error and leaves entryLogger untouched; an ApiException2 is
			// caught and ignored.
			if (items == null) {
				Log.Error(Module.t<string>(-896605207));
				return;
			}
			Log.Debug(Module.q<string>(2019124159), items.Count);
			entryLogger.Replace(items, null);
		} catch (ApiException2) {
		}
	}
}

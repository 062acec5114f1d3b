/*
 * Turns viewer batches into records through the shared endpoint, then fetches the names of any
 * removedRecords page by page, sets their role and active flag, and stores them. A separate
 * routine fetches chatters and passes them to the endpoint.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	private async Task LoadVoicesAsync(List<MessageBatch> viewerDtos, bool includeDisabled)
	{
		// An empty list returns before any endpoint call.
		if (viewerDtos.Count == 0)
			return;

		var viewers = viewerDtos.Select(DelegateCache.Instance.ResolveTarget).ToList();
		var (addedRecords, removedRecords) = endpoint.ResolveViewers(viewers, includeDisabled);
		Log.Debug(string.Format("", viewers.Count, includeDisabled ? "" : "", addedRecords.Count, removedRecords.Count));

		if (removedRecords.Count <= 0)
			return;

		var collectedViewers = new List<Viewer2>();
		// Names are queried in pages of at most 100, so 250 names make requests of 100, 100 and
		// 50. A page that returns null adds nothing.
		foreach (var page in SequenceHelper.Chunk(removedRecords.Select(DelegateCache.Instance.GetName), 100))
		{
			var request = new BatchQueryRequest
			{
				Client = this,
				Names = page
			};
			var result = await ExecuteAsync(request.QueryAsync).ConfigureAwait(false);
			if (result != null)
				collectedViewers.AddRange(result);
		}

		// Duplicates are dropped before matching.
		var foundViewers = collectedViewers.Distinct().Where(DelegateCache.Instance.IsNamedTarget).ToList();
		foreach (var viewer in foundViewers)
		{
			var matcher = new NameMatcher { Target = viewer };
			var record = removedRecords.FirstOrDefault(matcher.MatchesName);
			// Viewer is the fallback role when no removed record matches the name.
			viewer.Role = record?.Role ?? ViewerRole.Viewer;
			// An inactive viewer becomes active only if retryPolicy holds its name.
			if (!viewer.IsActive)
				viewer.IsActive = retryPolicy.Contains(viewer.Name);
		}

		var stored = endpoint.AddViewers(foundViewers);
		Log.Debug(string.Format("", stored.Count, includeDisabled ? "" : ""));
		addedRecords.AddRange(stored);
	}

	private async void SaveViewers()
	{
		try
		{
			var chatters = await ExecuteAsync(GetChattersAsync).ConfigureAwait(false);
			// A null result logs an error and leaves the endpoint unchanged.
			if (chatters == null)
			{
				Log.Error("");
				return;
			}

			Log.Debug("", chatters.Count);
			endpoint.UpdateViewers(chatters, null);
		}
		catch (FatalFault)
		{
		}
	}
}

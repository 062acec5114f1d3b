/*
 * Replaces the local response cache with the server's current list, then saves it and logs the
 * entry count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class SpeechEventHandler
{
	private async Task RefreshCachedResponsesAsync()
	{
		List<CachedResponse> list = await serverUri.GetCachedResponsesAsync();
		cachedResponses.Clear();
		foreach (CachedResponse item in list)
		{
			// When two items share a key, TryAdd keeps the first one.
			cachedResponses.TryAdd(item.GetKey(), item);
		}
		logger.SaveCachedResponses(cachedResponses.Values.ToList());
		Log.Debug(string.Format("[unreadable message] {0}", cachedResponses.Count));
	}
}

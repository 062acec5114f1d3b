/*
 * Rebuilds the keyed session map from freshly fetched items, then passes its values on to the
 * event store.
 */
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class ChatCommandHandler {
    private async Task RefreshSessionsAsync() {
        var pages = await _socketConnection.FetchItems();
        _sessionsByKey.Clear();
        // TryAdd keeps the first item for each key, so later items with a duplicate key are
        // skipped.
        foreach (var page in pages) _sessionsByKey.TryAdd(page.GetKey(), page);
        _socketEvents.StoreItems(_sessionsByKey.Values.ToList());
        Log.Debug($"Refreshed the quota users, now {_sessionsByKey.Count} users");
    }
}

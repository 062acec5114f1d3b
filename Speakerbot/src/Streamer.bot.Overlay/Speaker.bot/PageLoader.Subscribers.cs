/*
 * Loads the account's subscriber list into the `_subscriberIds` set and the viewer repository, and
 * later refreshes viewers from the full chatter list. `RefreshAsync` reads `_subscriberIds` to
 * mark inactive chatters as subscribed, so it relies on `LoadPagesAsync` having filled that set
 * first.
 */
using Serilog;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

public partial class PageLoader
{
    private async Task LoadPagesAsync()
    {
        // A null or empty broadcaster type ends the load before any fetch, so `_subscriberIds`
        // keeps whatever it held.
        if (string.IsNullOrEmpty(_account.BroadcasterType))
        {
            Log.Debug("Subscriptions disabled for {Account}", _account.Display);
            return;
        }

        Log.Debug("Loading subscriptions for " + _account.Name);
        var subEvents = await ExecuteAsync<List<ChatMessage2>>(GetSubscribersAsync).ConfigureAwait(false);
        // A null result is treated as a failed fetch; returning here also leaves the previous
        // `_subscriberIds` intact.
        if (subEvents == null)
        {
            Log.Error("Failed to fetch subs");
            return;
        }

        Log.Debug("{Account}: found {Count} subscriptions", _account.Display, subEvents.Count);
        RaiseMessageLogged("Subscriptions", string.Format("{0}: {1} subscriptions", _account.Display, subEvents.Count));
        // Clearing before refilling makes the set reflect only this fetch.
        _subscriberIds.Clear();
        subEvents.ForEach(AddSubscriberId);

        var (regular, skip) = _viewerRepository.UpdateSubscribers(subEvents);
        // Entries the repository returns in `skip` are passed on to `AddNewViewers`.
        if (skip.Count > 0)
        {
            var toDelete = _viewerRepository.AddNewViewers(skip);
            Log.Debug($"Remove {toDelete.Count} subscriptions");
            regular.AddRange(toDelete);
        }
    }

    private async Task RefreshAsync()
    {
        var syncTime = Stopwatch.StartNew();
        var chatters = await ExecuteAsync<List<ChatMessage2>>(GetAllChattersAsync).ConfigureAwait(false);
        if (chatters == null)
        {
            Log.Error("Failed to fetch subs");
        }
        else
        {
            Log.Debug("Found {Count}", chatters.Count);

            var subTime = Stopwatch.StartNew();
            var (actives, inactives) = _viewerRepository.ComputeViewerDiff(chatters);
            subTime.Stop();
            Log.Debug(string.Format("Sub: {0} total, {1} active, {2} inactive in {3} ms", chatters.Count, actives.Count, inactives.Count, subTime.Elapsed.TotalMilliseconds));

            if (inactives.Count > 0)
            {
                foreach (var e in inactives)
                {
                    // This only turns the flag on, never off; the id is compared as a string
                    // because the set stores strings.
                    if (!e.Subscribed)
                        e.Subscribed = _subscriberIds.Contains(e.Id.ToString());
                }

                var toDelete = _viewerRepository.AddNewViewers(inactives);
                Log.Debug($"Remove {toDelete.Count} subscriptions");
                actives.AddRange(toDelete);
            }
        }

        // The total time includes the fetch, even when the fetch failed.
        syncTime.Stop();
        Log.Debug($"Sync: {syncTime.Elapsed.TotalMilliseconds}");
    }
}

/*
 * Refreshes role and subscription data for chat participants. UpdateViewersRolesAsync turns
 * chatter entries into ChatMessage2 records and has the viewer repository split them into two
 * groups. It looks up the second group through the API in batches of 100 names, sets each result's
 * role and subscription flag, and merges the results back into the repository.
 * FollowTimeUpdaterAsync fetches the chatter list and hands it to the repository's
 * ApplyViewerUpdates.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class PageLoader
{
    async Task UpdateViewersRolesAsync(List<ChatterEntry> items, bool includeHidden)
    {
        // An empty list skips the repository and API calls entirely.
        if (items.Count == 0)
        {
            return;
        }

        // Transform them into the standard unique viewers format
        var viewers = items.Select(item => new ChatMessage2 { Name = item.Login, Display = item.Login }).ToList();

        // And fetch corresponding viewers role from Twitch
        var (primary, secondary) = _viewerRepository.ComputeViewerPresence(viewers, includeHidden);

        Log.Debug($"Fetched moderators role for {viewers.Count} viewers - {(includeHidden ? "please be patient" : "don't worry")} ({primary.Count} / {secondary.Count})");

        if (secondary.Count > 0)
        {
            // Names are grouped by position divided by 100, so 250 names give batches of 100, 100
            // and 50.
            var batches = secondary.Select(viewer => viewer.Name).Select((name, index) => new { name, index }).GroupBy(item => item.index / 100, item => item.name);

            var collected = new List<ChatMessage2>();

            foreach (var batch in batches)
            {
                var result = await ExecuteAsync<IEnumerable<ChatMessage2>>(async () => await _api.GetUsersAsync(null, batch)).ConfigureAwait(false);
                // A failed batch yields null and is skipped, so the other batches still
                // contribute.
                if (result != null)
                {
                    collected.AddRange(result);
                }
            }

            // Duplicates are removed using ChatMessage2's equality, then any null entries are
            // dropped.
            var updated = collected
                .Distinct()
                .Where(viewer => viewer != null)
                .ToList();

            foreach (var viewer in updated)
            {
                var match = secondary.FirstOrDefault(candidate => candidate.Name == viewer.Name);

                // Results are matched back to the requested viewers by Name; a result with no
                // match gets the Viewer role.
                viewer.Role = match?.Role ?? ViewerRole.Viewer;

                // Only viewers not already marked as subscribed are checked against
                // _subscriberIds, using the string form of their Id.
                if (!viewer.Subscribed)
                {
                    var isCrown = _subscriberIds.Contains(viewer.Id.ToString());
                    viewer.Subscribed = isCrown;
                }
            }

            var newViewers = _viewerRepository.MergeViewers(updated);

            Log.Debug($"Found {newViewers.Count} new viewers - {(includeHidden ? "please be patient" : "don't worry")}");
            primary.AddRange(newViewers);
        }
    }

    async void FollowTimeUpdaterAsync()
    {
        // Only HttpRequestException is caught here.
        try
        {
            var members = await ExecuteAsync<List<ChatMessage2>>(GetChattersAsync).ConfigureAwait(false);
            if (members != null)
            {
                Log.Debug("Fetched member role for {Count} viewers", members.Count);
                _viewerRepository.ApplyViewerUpdates(members, null);
            }
            else
            {
                Log.Error("Failed to retrieve channel members !");
            }
        }
        catch (System.Net.Http.HttpRequestException)
        {
        }
    }
}

using Common;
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
        if (items.Count == 0)
        {
            return;
        }

        // Transform them into the standard unique viewers format
        var viewers = items.Select(item => new ChatMessage2(item)).ToList();

        // And fetch corresponding viewers role from Twitch
        var (primary, secondary) = _viewerRepository.PartitionViewers(viewers, includeHidden);

        Log.Debug($"Fetched moderators role for {viewers.Count} viewers - {(includeHidden ? "please be patient" : "don't worry")} ({primary.Count} / {secondary.Count})");

        if (secondary.Count > 0)
        {
            var batches = BatchSplitter.Batch(secondary.Select(viewer => viewer.UserId), 100);

            var collected = new List<ChatMessage2>();

            foreach (var batch in batches)
            {
                var result = await ExecuteAsync<IEnumerable<ChatMessage2>>(async () => await _twitchApi.GetChannelVIPsAsync(new(),
                    128, batch)).ConfigureAwait(false);
                if (result != null)
                {
                    collected.AddRange(result);
                }
            }

            var updated = collected
                .Distinct()
                .Where(viewer => viewer != null)
                .ToList();

            foreach (var viewer in updated)
            {
                var match = secondary.FirstOrDefault(candidate => candidate.UserId == viewer.UserId);

                viewer.SetRoleDependingOnOwner(match?.Role ?? ViewerRole.Viewer);

                if (!viewer.IsViewerEligible())
                {
                    var isCrown = _seenMessageIds.Contains(viewer.DatabaseId.ToString());
                    viewer.IsCrown = isCrown;
                }
            }

            var newViewers = _viewerRepository.AddViewers(updated);

            Log.Debug($"Found {newViewers.Count} new viewers - {(includeHidden ? "please be patient" : "don't worry")}");
            primary.AddRange(newViewers);
        }
    }

    async void FollowTimeUpdaterAsync()
    {
        try
        {
            var members = await ExecuteAsync<List<ChatMessage2>>(GetMessagesAsync).ConfigureAwait(false);
            if (members != null)
            {
                Log.Debug("Fetched member role for {Count} viewers", members.Count);
                _viewerRepository.SaveViewers(members, null);
            }
            else
            {
                Log.Error("Failed to retrieve channel members !");
            }
        }
        catch (ApiRequestException)
        {
        }
    }
}

/*
 * Loads the channel's chatters, has endpoint split them into known and new viewers, marks new ones
 * banned when retryPolicy says so, and stores them. It then loads ban records, hands the permanent
 * ones to retryPolicy in bulk, and disables each timed-out login with a cooldown until its expiry.
 * FatalFault from either load is logged rather than rethrown, while other exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using System.Diagnostics;

public partial class SpeechEventHandler
{
    /// <summary>
    /// Loads the chatters of the channel, stores the viewers that are new
    /// and refreshes the bans, putting users with a timed ban on cooldown.
    /// </summary>
    public async Task CheckUserChatMessageStatus()
    {
        // The timer spans the whole check, including failed loads, and is logged at the end.
        var timer = Stopwatch.StartNew();
        List<Viewer2> chatters = null;
        try
        {
            chatters = await ExecuteAsync<List<Viewer2>>(GetAllChattersAsync).ConfigureAwait(false);
        }
        catch (FatalFault ex)
        {
            Log.Error(ex, "Unable to load the chatters");
        }

        // Null here means the load threw FatalFault or returned nothing; in both cases the viewer
        // and ban steps are skipped.
        if (chatters == null)
        {
            Log.Error("No chatters were returned");
        }
        else
        {
            Log.Debug("Loaded {Count} chatters", chatters.Count);

            var splitTimer = Stopwatch.StartNew();
            var (knownViewers, newViewers) = endpoint.SplitKnownViewers(chatters);
            splitTimer.Stop();
            Log.Debug(string.Format("Chatters: {0} | Known: {1} | New: {2} | Elapsed: {3} ms", chatters.Count, knownViewers.Count, newViewers.Count, splitTimer.Elapsed.TotalMilliseconds));

            if (newViewers.Count > 0)
            {
                foreach (var viewer in newViewers)
                {
                    // A viewer already flagged as banned keeps the flag; retryPolicy is only asked
                    // about the rest.
                    if (!viewer.IsBanned)
                    {
                        viewer.IsBanned = retryPolicy.IsBanned(viewer.Id);
                    }
                }

                var addedViewers = endpoint.AddViewers(newViewers);
                // The logged count is what AddViewers returned, not newViewers.Count.
                Log.Debug(string.Format("Added {0} viewers", addedViewers.Count));
                knownViewers.AddRange(addedViewers);
            }

            try
            {
                Log.Debug("Loading bans for " + broadcaster.GetLogin());
                var bans = await ExecuteAsync<List<BanRecord>>(GetSubscribersAsync).ConfigureAwait(false);

                if (bans == null)
                {
                    Log.Debug("No bans were returned for " + broadcaster.GetLogin());
                }
                else
                {
                    // A ban without an expiry counts as permanent and one with an expiry as timed,
                    // so each record lands in exactly one list: five bans with two expiries give
                    // three permanent and two timed.
                    var permanentBans = bans.Where(x => !x.GetExpiresAt().HasValue).ToList();
                    var timedBans = bans.Where(x => x.GetExpiresAt().HasValue).ToList();

                    Log.Debug(string.Format("{0} permanent bans for {1}", permanentBans.Count, broadcaster.GetLogin()));
                    ReportStatus("Bans", string.Format("{0} permanent bans for {1}", permanentBans.Count, broadcaster.GetLogin()));

                    Log.Debug(string.Format("{0} timed bans for {1}", timedBans.Count, broadcaster.GetLogin()));
                    ReportStatus("Timeouts", string.Format("{0} timed bans for {1}", timedBans.Count, broadcaster.GetLogin()));

                    retryPolicy.BulkUpdateBannedUsers(permanentBans);

                    if (timedBans.Count > 0)
                    {
                        foreach (var ban in timedBans)
                        {
                            endpoint.SetEnabled(ban.GetUserLogin().ToString(), false);
                            // The login string keys both the endpoint and the cooldowns; a
                            // repeated login overwrites its cooldown with the later ban's expiry.
                            cooldowns.AddOrUpdate(ban.GetUserLogin().ToString(), ban.GetExpiresAt().Value, (key, existing) => ban.GetExpiresAt().Value);
                        }
                    }
                }
            }
            catch (FatalFault ex)
            {
                // Viewers added above stay stored even when the ban load fails.
                Log.Error(ex, string.Format("Unable to load the bans ({0}): {1}", ex.GetStatusCode(), ex.Message));
            }
        }

        timer.Stop();
        Log.Debug(string.Format("CheckUserChatMessageStatus Elapsed: {0} ms", timer.Elapsed.TotalMilliseconds));
    }
}

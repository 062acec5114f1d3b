/*
 * Keeps the speech handler's channel roles current: one method forces a reconnect, one registers
 * the account's user id with three services at once, and one fetches two user lists and hands them
 * to retryPolicy and endpoint. RefreshModeratorsAsync fetches the second list only when the
 * account is a moderator or VIP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class SpeechEventHandler
{
    private async Task ForceReconnectAsync()
    {
        // ReconnectAsync is not awaited, so this method completes without waiting for the
        // reconnect to finish.
        ReconnectAsync(true);
    }

    private async Task RegisterChannelAsync()
    {
        // All three calls start together; the awaited WhenAll rethrows if any of them fails, so
        // the debug log below runs only when all three succeed.
        await Task.WhenAll(new List<Task>
        {
            envelope.AddModeratorAsync(Module.s<string>(1225755161), account.GetUserId()), frame.AddVipAsync(Module.q<string>(1493651240), account.GetUserId()), payload.UpdateChannelAsync(account.GetUserName(), account.GetUserId())
        }).ConfigureAwait(continueOnCapturedContext: false);
        Log.Debug(Module.t<string>(938527914));
    }

    private async Task RefreshModeratorsAsync()
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        // The list returned by GetVisibleChattersAsync through ExecuteAsync is the one stored as
        // moderators and passed to retryPolicy and endpoint.
        List<Viewer2> moderators = (await ExecuteAsync<IEnumerable<Viewer2>>(GetVisibleChattersAsync).ConfigureAwait(continueOnCapturedContext: false)).ToList();
        retryPolicy.BulkUpdateModerators(moderators);
        retryPolicy.SetUserId(account.GetUserId());
        Log.Information(string.Format(Module.p<string>(586151636), moderators.Count, account.GetUserName()));
        WriteLog(Module.t<string>(-446781431), string.Format(Module.p<string>(300807748), moderators.Count, account.GetUserName()));
        List<Viewer2> vips = new List<Viewer2>();
        if (account.IsModerator() || account.IsVip())
        {
            IEnumerable<Viewer2> enumerable = await ExecuteAsync<IEnumerable<Viewer2>>(GetModeratorsAsync).ConfigureAwait(continueOnCapturedContext: false);
            // A null result skips the VIP update and its logs, leaving vips empty.
            if (enumerable != null)
            {
                List<Viewer2> list = enumerable.ToList();
                retryPolicy.BulkUpdateVips(list);
                vips.AddRange(list);
                Log.Information(string.Format(Module.t<string>(-1682083623), vips.Count(), account.GetUserName()));
                WriteLog(Module.p<string>(-299814089), string.Format(Module.q<string>(-525313386), vips.Count, account.GetUserName()));
            }
        }
        // Reached on both branches, so endpoint gets an empty vips list when the account lacks
        // moderator and VIP status.
        endpoint.UpdateRoles(moderators, vips);
        stopwatch.Stop();
        string format = Module.q<string>(-924989268);
        string name = account.GetUserName();
        TimeSpan elapsed = stopwatch.Elapsed;
        // The logged time covers both fetches and all updates, in milliseconds.
        Log.Debug(string.Format(format, name, elapsed.TotalMilliseconds));
    }
}

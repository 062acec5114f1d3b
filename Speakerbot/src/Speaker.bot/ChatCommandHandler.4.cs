using Serilog;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

#nullable enable

public partial class ChatCommandHandler
{
    private async Task CloseAsync()
    {
        StopAsync(true);
    }

    /// <summary>
    /// Starts the heartbeat, ping and timeout components concurrently, all keyed by the current
    /// session's id; the timeout component gets the session login instead of the shared first
    /// argument. The method finishes only when all three have initialized, and a failure in any of
    /// them surfaces here.
    /// </summary>
    private async Task StartServicesAsync()
    {
        Serilog.Log.Debug(Module.q<string>(754181806));

        await Task.WhenAll(new List<Task>
        {
            _heartbeatComponent.InitializeAsync(Module.p<string>(665930662), CurrentSession.GetId()),
            _pingComponent.InitializeAsync(Module.p<string>(665930662), CurrentSession.GetId()),
            _timeoutComponent.InitializeAsync(CurrentSession.GetLogin(), CurrentSession.GetId())
        }).ConfigureAwait(false);
    }

    private async Task UpdateRolesAsync()
    {
        var stopwatch = Stopwatch.StartNew();

        // The list is built once so that its count and the same items can be reused below without
        // enumerating the source again.
        var moderators = (await RunAsync<IEnumerable<PageItem>>(GetModeratorsAsync).ConfigureAwait(false)).ToList();
        userFilter.BulkUpdateModerators(moderators);
        userFilter.SetBroadcasterId(CurrentSession.GetId());

        Serilog.Log.Information(string.Format(Module.t<string>(1257327779), moderators.Count, CurrentSession.GetLogin()));
        RaiseLogged(Module.p<string>(79132858), string.Format(Module.s<string>(186013409), moderators.Count, CurrentSession.GetLogin()));

        // Stays empty unless the session is an affiliate or partner and the VIP lookup returns a
        // list, so the entry logger then receives no VIPs.
        var vips = new List<PageItem>();

        if (CurrentSession.IsAffiliate() || CurrentSession.IsPartner())
        {
            var result = await RunAsync<IEnumerable<PageItem>>(GetVipsAsync).ConfigureAwait(false);
            if (result != null)
            {
                var list = result.ToList();
                userFilter.BulkUpdateVips(list);
                vips.AddRange(list);

                Serilog.Log.Information(string.Format(Module.s<string>(-385877860), vips.Count, CurrentSession.GetLogin()));
                RaiseLogged(Module.r<string>(735741179), string.Format(Module.t<string>(1736780920), vips.Count, CurrentSession.GetLogin()));
            }
        }

        // Receives both role lists together, after the user filter has been updated.
        entryLogger.UpdateRoles(moderators, vips);

        stopwatch.Stop();
        Serilog.Log.Debug(string.Format(Module.r<string>(-135124955), CurrentSession.GetLogin(), stopwatch.Elapsed.TotalMilliseconds));
    }

    private async Task SyncAsync()
    {
        Serilog.Log.Debug(Module.t<string>(-2032983285));

        var tasks = new List<Task>();
        // When the session is neither active nor paused, the list stays empty and the awaited
        // WhenAll completes at once.
        if (IsActive(CurrentSession) || IsPaused(CurrentSession))
        {
            tasks.Add(RunAsync2());
        }

        await Task.WhenAll(tasks);
    }
}

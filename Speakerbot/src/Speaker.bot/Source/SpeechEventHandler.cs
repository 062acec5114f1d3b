/*
 * Refreshes viewer data for the broadcaster and merges cached pages. UpdateViewersAsync starts
 * RunAsync only when the broadcaster is connected or authorized. RunAsync fetches chatters through
 * ExecuteAsync, passes them to retryPolicy, then has endpoint split them and add the missing
 * viewers. RefreshPagesAsync rebuilds pendingRequests from serverUri's pages, overlays the
 * broadcaster's own pages and hands the merged values to logger.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

public partial class SpeechEventHandler
{
  private async System.Threading.Tasks.Task UpdateViewersAsync()
  {
    Log.Debug(Module.t<string>(-340939166));
    List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
    // If this check fails, the task list stays empty and WhenAll completes at once.
    if (this.broadcaster.IsConnected() || this.broadcaster.IsAuthorized())
      tasks.Add(this.RunAsync());
    await System.Threading.Tasks.Task.WhenAll(tasks);
  }

  private async System.Threading.Tasks.Task RunAsync()
  {
    if (this.broadcaster.IsConnected() || this.broadcaster.IsAuthorized())
    {
      Log.Debug(Module.r<string>(-747138080) + this.broadcaster.GetId());
      List<Viewer2> viewers = await this.ExecuteAsync<List<Viewer2>>(this.GetChattersByNameAsync).ConfigureAwait(false);
      // A null result is only logged as an error, and nothing is updated.
      if (viewers != null)
      {
        Log.Debug<string, int>(Module.t<string>(948655145), this.broadcaster.GetName(), viewers.Count);
        this.NotifyStatus(Module.s<string>(-223166835), string.Format(Module.s<string>(-1903311436), this.broadcaster.GetName(), viewers.Count));
        this.retryPolicy.BulkUpdateSubscriptions(viewers);
        List<Viewer> known;
        List<Viewer> missing;
        (known, missing) = this.endpoint.SplitKnown(viewers);
        if (missing.Count > 0)
        {
          // Only viewers that SplitKnown reports as missing are passed to AddViewers, so known
          // viewers are not added again.
          List<Viewer> added = this.endpoint.AddViewers(missing);
          Log.Debug(string.Format(Module.s<string>(1830808780), added.Count));
          known.AddRange(added);
        }
      }
      else
        Log.Error(Module.s<string>(1394061798));
    }
    else
      Log.Debug<string>(Module.p<string>(-1657906465), this.broadcaster.GetName());
  }

  private async System.Threading.Tasks.Task RefreshPagesAsync()
  {
    List<CachedPage> cachedPages = await this.serverUri.GetPagesAsync();
    // Clearing first drops keys from an earlier refresh. TryAdd keeps the first page when two
    // pages share a key.
    this.pendingRequests.Clear();
    foreach (CachedPage subscription in cachedPages)
      this.pendingRequests.TryAdd(subscription.GetKey(), subscription);
    foreach (CachedPage page in await this.serverUri.GetPagesAsync(this.broadcaster.Login))
    {
      CachedPage existingPage;
      // Broadcaster pages whose key is not already in the general set are skipped, not added.
      if (!this.pendingRequests.TryGetValue(page.GetKey(), out existingPage))
        continue;
      foreach (KeyedItem emoteModel1 in page.Items)
      {
        KeyedItem emoteModel2 = emoteModel1;
        List<KeyedItem> existingItems = existingPage.Items;
        // Items are matched by GetCode, and a match is replaced in place. For example, existing
        // codes A,B with incoming B,C give A, the new B, then C.
        int matchIndex = existingItems.FindIndex(item => item.GetCode() == emoteModel2.GetCode());
        if (matchIndex < 0)
          existingItems.Add(emoteModel2);
        else
          existingItems[matchIndex] = emoteModel2;
      }
    }
    this.logger(this.pendingRequests.Values.ToList<CachedPage>());
    Log.Debug(string.Format(Module.q<string>(-643358028), this.pendingRequests.Count));
  }
}

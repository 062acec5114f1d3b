/*
 * Runs a caller's async operation after bringing shared page state up to date, and handles its
 * failures. It first waits for any pending refresh. If the last refresh is over an hour old, it
 * fetches a page, logging network and aggregate errors without rethrowing them. It then runs the
 * operation: pipeline failures yield a default value, API failures are logged and rethrown, and
 * transient or retryable failures are retried by calling itself again after a delay.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public partial class PageLoader {
   private async Task<T0> ExecuteAsync<T0>(Func<Task<T0>> taskFactory) {
      if (pendingRefresh != null) {
         // Unwrap makes this await the inner Task<bool> the continuation returns, not just the
         // continuation itself.
         await pendingRefresh.ContinueWith<Task<bool>>(ClosureCache<T0>.Instance.ContinuePending, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, RefreshStateMachine<T0>.GetDefaultScheduler()).Unwrap();
      }

      // For example, with lastRefresh at 10:00, a call at 11:01 takes this branch.
      if (DateTime.Now > lastRefresh.AddHours(1d)) {
         try {
            PageLoadResult page = await RefreshStateMachine<T0>.FetchPage(client, options).ConfigureAwait(false);
            // RefreshAsync runs only when the fetch returns null; if it then reports false, the
            // operation is skipped.
            if (page == null && !await RefreshAsync(true)) {
               return default(T0);
            }
         } catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException) {
            RefreshStateMachine<T0>.LogError(ex, Module.t<string>(12849634));
         } catch (Exception ex) when (ex is AggregateException) {
            // Flattens nested inner exceptions and logs each one that passes the filter.
            foreach (Exception inner in ExceptionFlattener.Flatten<Exception>(ex, ClosureCache<T0>.Instance.SelectInner).Where(ClosureCache<T0>.Instance.IsIncluded)) {
               RefreshStateMachine<T0>.LogError(inner, Module.p<string>(-1668639100));
            }
         }
      }

      try {
         return await taskFactory().ConfigureAwait(false);
      } catch (PipelineException ex) {
         RefreshStateMachine<T0>.LogError(ex, Module.p<string>(-120412742));
         return default(T0);
      } catch (ApiException ex) {
         RefreshStateMachine<T0>.LogError(ex, Module.q<string>(693232391));
         throw;
      } catch (TransientException) {
         RefreshStateMachine<T0>.LogErrorMessage(Module.q<string>(1230956129));
         await RefreshStateMachine<T0>.Delay(150);
         return await ExecuteAsync(taskFactory);
      } catch (RetryableException ex) {
         RefreshStateMachine<T0>.LogError(ex, Module.r<string>(-640945619));
         await RefreshStateMachine<T0>.Delay(150);
         return await ExecuteAsync(taskFactory);
      }
   }

   [StructLayout(LayoutKind.Auto)]
   private partial struct RefreshStateMachine<T0> {
      internal static TaskScheduler GetDefaultScheduler() {
         return TaskScheduler.Default;
      }
   }
}

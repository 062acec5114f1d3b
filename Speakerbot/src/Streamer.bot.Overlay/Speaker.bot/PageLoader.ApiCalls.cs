/*
 * Runs a caller's fetch delegate after waiting for any pending check and, once the token is over
 * an hour old, probing the page and refreshing if needed. Fetch failures become a default result,
 * a rethrow, or a delayed retry.
 */
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

public partial class PageLoader {
    public async Task<T> ExecuteAsync<T>(Func<Task<T>> fetch) {
        if(pendingCheck != null) {
            // Waits for the pending check to end but discards its outcome, so a faulted or
            // cancelled check does not throw here.
            await pendingCheck.ContinueWith(_ => Task.FromResult(true), default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, TaskScheduler.Default).Unwrap();
        }

        // Network errors during this probe are only logged, and the fetch below still runs.
        if(DateTime.Now > tokenReceivedTime.AddHours(1)) {
            try {
                var page = await authClient.LoadPageAsync(accountToken).ConfigureAwait(false);
                // A null page triggers a refresh, and the call ends early only if that refresh
                // fails.
                if(page == null && !await RefreshAsync(true)) {
                    return default(T);
                }
            } catch(Exception e) when (e is WebException || e is HttpRequestException || e is SocketException) {
                Log.Error(e, "Web, Http or Socket exception in speakerbot role");
            } catch(AggregateException e) {
                var failures = ExceptionExtensions.Traverse(e, inner => inner.InnerException)
                    .Where(ex => ex is WebException || ex is HttpRequestException || ex is SocketException);
                foreach (var ex in failures) {
                    Log.Error(ex, "Web, Http or Socket exception in speakerbot role");
                }
            }
        }

        try {
            return await fetch().ConfigureAwait(false);
        } catch(StoreException e) {
            Log.Error(e, "Object disposed exception");
            return default(T);
        } catch(FatalFailure e) {
            Log.Error(e, "Unrecoverable exception in speakerbot role");
            throw;
        } catch(CancelledFailure) {
            Log.Error("Speakerbot failed - closing websocket and reconnecting before retries");
            // Each retry reruns the whole method, including the pending-check wait and the
            // token-age probe.
            await Task.Delay(150);
            return await ExecuteAsync(fetch);
        } catch(NetworkFailure e) {
            Log.Error(e, "Invalid operation exception");
            await Task.Delay(150);
            return await ExecuteAsync(fetch);
        }
    }
}

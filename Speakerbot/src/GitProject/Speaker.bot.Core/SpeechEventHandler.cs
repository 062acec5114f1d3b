/*
 * Creates a new cancellation source, starts a viewer refresh without awaiting it, runs the queue,
 * receive and send loops concurrently until all complete, then disconnects, shuts down and pings
 * in sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public partial class SpeechEventHandler
{
    public async Task RunAsync()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        // The returned task is discarded, so RunAsync never waits for the refresh and does not
        // observe its exceptions.
        Task.Run(new Func<Task>(RefreshViewersAsync));

        await Task.WhenAll(new List<Task>
        {
            ProcessQueueAsync(_cancellationTokenSource.Token),
            ReceiveLoopAsync(_cancellationTokenSource.Token),
            SendLoopAsync(_cancellationTokenSource.Token)
        });

        // Reached only after all three loops have finished; these three calls run one after
        // another.
        await DisconnectAsync(_cancellationTokenSource.Token);
        await ShutdownAsync(_cancellationTokenSource.Token);
        await PingAsync(_cancellationTokenSource.Token);
    }
}

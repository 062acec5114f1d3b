/*
 * Watches an open socket: a loop wakes every 5 seconds and pings when the connection is over 3
 * minutes old or silent for 30 seconds, closing it if no reply arrives within 5 seconds.
 */
using global::System;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::Serilog;
using global::WebSocketSharp;

public partial class ChannelMessagePump
{
    private async Task HeartbeatLoopAsync()
    {
        CancellationToken cancelToken = cancellation.Token;
        while (socket != null && socket.IsAlive && !cancelToken.IsCancellationRequested)
        {
            // Resetting connectedAt after a reply spaces forced pings 3 minutes apart.
            if (SystemClock.GetNow() > connectedAt.AddMinutes(3.0))
            {
                if (!await WaitForPongAsync())
                {
                    Close();
                    return;
                }
                connectedAt = SystemClock.GetNow();
            }
            else if (SystemClock.GetNow() > lastMessageAt.AddSeconds(30.0))
            {
                // Checked only when the 3-minute ping was not due, so each pass sends at most one
                // ping.
                if (!await WaitForPongAsync())
                {
                    Close();
                    return;
                }
            }
            try
            {
                // Cancellation ends the loop without closing the socket.
                await Task.Delay(5000, cancelToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }
    }

    private async Task<bool> WaitForPongAsync()
    {
        // A socket that is not open counts as answered, so the loop does not close it.
        if (!IsSocketOpen)
        {
            return true;
        }
        connectionCompletion = new TaskCompletionSource<bool>();
        await SendPingAsync();
        using (CancellationTokenSource delayCancellation = new CancellationTokenSource())
        {
            Task<bool> responseTask = connectionCompletion.Task;
            // Losing this race to the 5-second delay returns false.
            if (await Task.WhenAny(responseTask, Task.Delay(5000, delayCancellation.Token)) != responseTask)
            {
                Logger.Debug("Listen response was not received.");
                return false;
            }
            Logger.Verbose("ReceiveMessages loop has been cancelled by lifetimeCts cancellation request.");
            // Stops the unneeded delay and clears the pending completion.
            delayCancellation.Cancel();
            connectionCompletion = null;
        }
        return true;
    }
}

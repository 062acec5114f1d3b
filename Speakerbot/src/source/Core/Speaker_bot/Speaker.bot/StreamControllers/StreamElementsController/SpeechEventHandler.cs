/*
 * Reconnection timers back off: while the handler is not closed, each elapsed handler detaches
 * itself from its timer, doubles that timer's interval up to two minutes, and then reconnects,
 * restarts or connects the secondary link. A failed connect attempt schedules a retry one minute
 * later. After a reconnect, subscribers are notified, a request keyed by the current viewer is
 * sent, and the ping interval drops back to two seconds.
 */
using System;
using Serilog;

public partial class SpeechEventHandler
{
    private async void OnPrimaryElapsedAsync(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (isClosed)
        {
            return;
        }

        Log.Debug("Ping timer elapsed, reconnecting");
        // Detaching here means this handler runs at most once per attachment to the timer.
        pingTimer.Elapsed -= OnPrimaryElapsedAsync;

        // Starting from 2000 ms, the interval goes 4000, 8000 and so on until 128000, which the
        // cap below lowers to 120000.
        pingTimer.Interval *= 2;

        if (pingTimer.Interval > TimeSpan.FromMinutes(2).TotalMilliseconds)
        {
            pingTimer.Interval = TimeSpan.FromMinutes(2).TotalMilliseconds;
        }

        await ListenAsync2();
    }

    private async void OnReconnectTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (isClosed)
        {
            return;
        }

        Log.Debug("Keep-alive timer elapsed, restarting");
        keepAliveTimer.Elapsed -= OnReconnectTimerElapsed;

        keepAliveTimer.Interval *= 2;

        if (keepAliveTimer.Interval > TimeSpan.FromMinutes(2).TotalMilliseconds)
        {
            keepAliveTimer.Interval = TimeSpan.FromMinutes(2).TotalMilliseconds;
        }

        await StartAsync();
    }

    private async void OnSecondaryElapsedAsync(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (isClosed)
        {
            return;
        }

        Log.Debug("Secondary timer elapsed, reconnecting");
        secondaryTimer.Elapsed -= OnSecondaryElapsedAsync;

        secondaryTimer.Interval *= 2;

        if (secondaryTimer.Interval > TimeSpan.FromMinutes(2).TotalMilliseconds)
        {
            secondaryTimer.Interval = TimeSpan.FromMinutes(2).TotalMilliseconds;
        }

        await ConnectSecondaryAsync();
    }

    private async void RetryConnectAsync()
    {
        if (await TryConnectAsync(true))
        {
            return;
        }

        // The one-minute retry is scheduled only when TryConnectAsync reports failure.
        retryTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
        retryTimer.Start();
    }

    private async void HandleReconnectedAsync()
    {
        refreshedHandler?.Invoke(this, EventArgs.Empty);

        await logger.SendRequest(currentViewer.GetKey());

        // Resetting to two seconds restarts the ping backoff from its shortest step.
        pingTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        Log.Information("Connection refreshed");
    }
}

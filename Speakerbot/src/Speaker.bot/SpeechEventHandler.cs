/*
 * Connects and disconnects an event stream client. ConnectAsync loads stored account credentials,
 * validates the existing token or runs authorization, fetches the current user, marks the handler
 * ready and starts the listening and queue tasks. It returns early without setting IsReady when
 * validation or authorization fails, or when there is no token and skipDelay is true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public partial class SpeechEventHandler
{
    private async Task DisconnectAsync(bool reconnect)
    {
        if (keepAliveTimer.Enabled)
        {
            keepAliveTimer.Elapsed -= OnReconnectTimerElapsed;
            keepAliveTimer.Stop();
        }

        if (reconnect)
        {
            // A reconnect uses a 2-second (2000 ms) interval.
            keepAliveTimer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
        }

        if (eventStream.IsRunning())
        {
            // The flag is stored only while the stream is running; otherwise it keeps its earlier
            // value.
            autoReconnect = reconnect;
            eventStream.Stop();
        }
    }

    private async Task ConnectAsync(bool skipDelay)
    {
        isClosed = false;

        // With no stored credentials, an empty MessageBuffer is used, so the token check below
        // takes the authorization branch.
        if (!controller.TryGetCredentials(KnownGuids.Account, out buffer))
        {
            buffer = new MessageBuffer();
        }

        buffer.SetClientId(defaultSettings.ClientId);
        buffer.SetScopes(defaultSettings.Scopes);

        if (!string.IsNullOrEmpty(buffer.GetAccessToken()))
        {
            if (!await ValidateTokenAsync(false))
            {
                return;
            }
        }
        else
        {
            if (skipDelay)
            {
                return;
            }

            if (!await AuthorizeAsync())
            {
                return;
            }
        }

        Log.Information(Module.t<string>(945913172));

        currentUser = await ExecuteAsync<ChatterSnapshot>(GetCurrentUserAsync).ConfigureAwait(false);
        Log.Information(Module.s<string>(1448921930) + currentUser.GetDisplayName() + Module.s<string>(1090336669));

        IsReady = true;
        statusChangedHandler2?.Invoke(this, currentUser);

        // listenTask is created once, and later calls await that same task.
        if (listenTask == null)
        {
            listenTask = Task.Run(() => ListenAsync());
        }

        await listenTask;

        // These three tasks start only after listenTask has completed.
        await Task.WhenAll(new List<Task> { ListenAsync2(), ProcessQueueAsync(), StartAsync() }).ConfigureAwait(false);

        pingTimer = new Timer();
        // 5 minutes gives 300000 ms.
        pingTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
        pingTimer.Elapsed += OnPingTimerElapsed;
    }
}

using System;
using System.Net.WebSockets;

public partial class SpeechEventHandler
{
    private void FlushBuffer(object sender, EventArgs e)
    {
        LogDebug(Module.s<string>(-465707834));
        RemoveListener(channel, GetListener(flushListener));
        AddListener(channel, GetListener(flushListener));
        SendBuffer(channel, TakeBuffer(buffer));
    }

    public void Stop()
    {
        if (keepAliveTimer.Enabled)
        {
            keepAliveTimer.Elapsed -= OnReconnectTimerElapsed;
            keepAliveTimer.Stop();
        }
    }

    private void OnReady(object sender, EventArgs e)
    {
        LogInformation(Module.t<string>(52121531));
        keepAliveTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;

        connectedHandlers?.Invoke(this, EventArgs.Empty);
    }

    private void OnClosed(object sender, WebSocketCloseStatus status)
    {
        disconnected?.Invoke(this, new DisconnectedEventArgs
        {
            WillReconnect = !autoReconnect,
            ReconnectDelaySeconds = (int)TimeSpan.FromMilliseconds(keepAliveTimer.Interval).TotalSeconds
        });

        LogInformation(Module.p<string>(1644091148));

        if (isClosed)
        {
            return;
        }

        if (autoReconnect)
        {
            return;
        }

        if (keepAliveTimer.Enabled)
        {
            keepAliveTimer.Elapsed -= OnReconnectTimerElapsed;
            keepAliveTimer.Stop();
        }

        keepAliveTimer.Elapsed += OnReconnectTimerElapsed;
        keepAliveTimer.Start();
    }

    public void SendText(string text, bool viaLogger)
    {
        if (viaLogger)
        {
            WriteMessage(logger, text);
        }
        else
        {
            SendMessage(channel, text);
        }
    }

    private void LogMessage(string message, string detail = null)
    {
        WaitFor(WriteLog(logger, message, detail), 1);
    }

    private void RaiseLogMessage(string source, string message)
    {
        logMessageHandler?.Invoke(this, new Tuple<string, string>(source, message));
    }

    private void OnMessageDeleted(object sender, DisposeArgs args)
    {
        if (!settings.StopAndSkipOnMessageDeleted)
        {
            return;
        }

        ViewerStatus status = _2G0HHsBEB4YQIw3JVAnaoUiM6OM.FindVoice(GetMessageId(args), GetUserName(args));
        if (!IsSkipped(status) && !IsBanned(status))
        {
            return;
        }

        RaiseLogMessage(Module.s<string>(-223166835),
            string.Concat(GetDisplayName(args),
                Module.q<string>(1539374968),
                IsSkipped(status) ? Module.s<string>(-1174822520) : string.Empty,
                IsBanned(status) ? string.Format(Module.r<string>(-356808662), (object)GetBanDuration(status)) : string.Empty));
    }
}

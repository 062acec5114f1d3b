using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Timers;

public partial class PageLoader
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnHeartbeatStarted(object b, EventArgs x)
  {
    this.LogInformation(Module.t<string>(361715262));
    this.heartbeatTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
    EventHandler eventHandler = this.reconnectHandler;
    if (eventHandler == null)
    {
      return;
    }
    eventHandler(this, EventArgs.Empty);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnCloseRequested(object b, WebSocketCloseStatus x)
  {
    EventHandler<SpeakerStatus> eventHandler = this.closeHandler;
    if (eventHandler != null)
    {
      SpeakerStatus status = new SpeakerStatus
      {
        WillReconnect = !this.isSecure,
        Priority = (int)TimeSpan.FromMilliseconds(this.heartbeatTimer.Interval).TotalSeconds
      };
      eventHandler(this, status);
    }
    this.LogInformation(Module.r<string>(805454091));
    if (this.isConnected)
    {
      return;
    }
    if (this.isSecure)
    {
      return;
    }
    if (this.heartbeatTimer.Enabled)
    {
      this.heartbeatTimer.Elapsed -= OnTimerElapsed;
      this.heartbeatTimer.Stop();
    }
    this.heartbeatTimer.Elapsed += OnTimerElapsed;
    this.heartbeatTimer.Start();
  }

  public void SendText(string b, bool x)
  {
    if (x)
    {
      this.SetSocketUrl(this.clientSocket, b);
      return;
    }
    this.SetIrcCommand(this.diagnosticsSink, b);
  }

  private void EnqueueMessage(string b)
  {
    this.SendRoomMessageAsync(this.clientSocket, b).Wait(1);
  }

  private void RaisePairReceived(string b, string x)
  {
    EventHandler<Tuple<string, string>> eventHandler = this.pairHandler;
    if (eventHandler == null)
    {
      return;
    }
    eventHandler(this, new Tuple<string, string>(b, x));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnMessageReceived(object b, DeliveryInfo x)
  {
    MessageEnvelope voice;
    if (!this.settings.StopAndSkipOnMessageDeleted)
    {
      return;
    }
    voice = this._viewerRepository.FindVoice(this.GetReplyParentId(x), this.GetUserDisplayName(x));
    if (!this.IsModerator(voice) && !this.IsVip(voice))
    {
      return;
    }
    this.RaisePairReceived(Module.r<string>(1271763692), string.Concat(this.GetReplyBody(x), Module.p<string>(-793638288), this.IsModerator(voice) ? Module.t<string>(-1959552957) : string.Empty, this.IsVip(voice) ? string.Format(Module.t<string>(1407123083), this.GetModeratorLevel(voice)) : string.Empty));
  }

  private void OnCooldownTimerElapsed(object b, ElapsedEventArgs x)
  {
    if (this.cooldowns.IsEmpty)
    {
      return;
    }
    using (IEnumerator<KeyValuePair<string, DateTime>> enumerator = this.cooldowns.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<string, DateTime> keyValuePair = enumerator.Current;
        if (DateTime.Now >= keyValuePair.Value)
        {
          this._viewerRepository.Remove(keyValuePair.Key);
          this.cooldowns.TryRemove(keyValuePair.Key, out DateTime dateTime);
        }
      }
    }
  }
}

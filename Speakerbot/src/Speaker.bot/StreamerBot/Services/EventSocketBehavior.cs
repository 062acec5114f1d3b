/*
 * Wraps each WebSocket client connection so that its open, close and incoming messages reach
 * callbacks supplied at construction, and keeps a per-connection set of subscribed event kinds.
 * UpdateSubscriptions edits that set, and ForwardEvent serializes and sends an envelope only when
 * its kind is in it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Serilog;
using Speaker.bot.Services.Events.Models;
using WebSocketSharp;
using WebSocketSharp.Server;

public class ConfigState {
  public string Title { get; set; }
  public JObject Payload { get; set; }
}

internal class EventSocketBehavior : WebSocketBehavior {
  private readonly Action<EventSocketBehavior> _onOpen;

  private readonly Action<EventSocketBehavior> _onClose;
  private readonly Action<IWebSocketSession, string> _onMessage;

  /// <summary>
  /// Used as a concurrent set with an ignored byte value, so adding a duplicate kind or removing an
  /// absent one changes nothing.
  /// </summary>
  private readonly ConcurrentDictionary<EventType, byte> _subscriptions = new();

  public EventSocketBehavior() {
    throw new ArgumentException("Test");
  }

  public EventSocketBehavior(Action<EventSocketBehavior> onOpen, Action<EventSocketBehavior> onClose, Action<IWebSocketSession, string> onMessage) {
    _onOpen = onOpen;
    _onClose = onClose;
    _onMessage = onMessage;
  }

  protected override void OnOpen() {
    _onOpen?.Invoke(this);
  }

  protected override void OnClose(CloseEventArgs e) {
    _onClose?.Invoke(this);
  }

  protected override void OnMessage(MessageEventArgs e) {
    var data = e.Data;
    // Binary frames are decoded as UTF-8 so the message callback gets a string.
    if (e.IsBinary) data = Encoding.UTF8.GetString(e.RawData);

    _onMessage?.Invoke(this, data);
  }

  public void UpdateSubscriptions(List<EventType> events, bool subscribe = true) {
    Serilog.Log.Debug("[StreamerBot-WebsocketConnection: " + ID + "]" + (!subscribe ? " [UNSUBSCRIBE]" : "") + " Updating Event Subscritions with " + string.Join(", ", events));
    foreach (var eventType in events)
      if (subscribe)
        _subscriptions.TryAdd(eventType, 0);
      else
        _subscriptions.TryRemove(eventType, out _);
  }

  public void ForwardEvent(EventEnvelope2 envelope) {
    // Unsubscribed kinds are dropped without sending, so a connection with an empty set receives
    // nothing.
    if (!_subscriptions.TryGetValue(envelope.Event.EventKind, out _)) return;

    var json = envelope.ToJson();
    Serilog.Log.Verbose("[StreamerBot-WebsocketConnection: " + ID + "] Sending Event with " + json);
    Send(json);
  }
}

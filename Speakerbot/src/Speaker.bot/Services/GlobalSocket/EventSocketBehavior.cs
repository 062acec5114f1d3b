/*
 * Lets a WebSocketSharp session pass its open, close and incoming messages to callbacks given at
 * construction, and keeps a per-session set of event types that decides which events reach the
 * client. UpdateSubscriptions adds or removes types from that set, and SendEvent serializes and
 * sends an event only while its type is in the set.
 */
using Serilog;
using Speaker.bot.Services.Events.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using WebSocketSharp.Server;
    
namespace Speaker.bot.Services.GlobalSocket
{
    internal class EventSocketBehavior : WebSocketBehavior
    {
        /// <summary>
        /// Used as a concurrent set: only key presence matters, and the byte value is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<EventType, byte> _subscriptions = new ConcurrentDictionary<EventType, byte>();
        private readonly Action<EventSocketBehavior> _onOpen;
        private readonly Action<EventSocketBehavior> _onClose;
        private readonly Action<IWebSocketSession, string> _onMessage;

        /// <summary>
        /// The parameterless constructor throws, so each instance must be built with the callback
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventSocketBehavior() => throw new ArgumentException("Use other constructor");

        public EventSocketBehavior(Action<EventSocketBehavior> onOpen, Action<EventSocketBehavior> onClose, Action<IWebSocketSession, string> onMessage)
        {
            _onOpen = onOpen;
            _onClose = onClose;
            _onMessage = onMessage;
        }

        protected override void OnOpen() => _onOpen?.Invoke(this);

        protected override void OnClose(WebSocketSharp.CloseEventArgs e) => _onClose?.Invoke(this);

        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            var data = e.Data;
            // Binary frames are decoded as UTF-8, so the message callback receives text either
            // way.
            if (e.IsBinary)
                data = Encoding.UTF8.GetString(e.RawData); 

            _onMessage?.Invoke(this, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSubscriptions(List<EventType> events, bool enabled = true)
        {
            Log.Debug("[bot-sockets]: " + ID + " " + (!enabled ? "not " : "") + "sending: " + string.Join(", ", events));
            // TryAdd and TryRemove make duplicate or unknown types harmless no-ops.
            foreach (var eventType in events)
                if (enabled)
                    _subscriptions.TryAdd(eventType, 0);
                else _subscriptions.TryRemove(eventType, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendEvent(EventSubscription2 subscription)
        {
            // Events whose type this session has not subscribed to are dropped without sending.
            if (!_subscriptions.TryGetValue(subscription.Event.Type, out _)) return;

            var json = subscription.ToJson();
            Log.Verbose("[bot-sockets]: " + ID + " - sending: " + json);

            Send(json);
        }
    }
}

// Stand-in for Twitch's EventSub WebSocket (part of the Twitch stand-in, see TwitchServer.cs): a session gets its welcome,
// keepalives every ten seconds, the notifications of the subscriptions made for it through Helix (POST
// eventsub/subscriptions, with Twitch's checks), and session_reconnect when Twitch moves it. Its subscriptions end with
// the connection; a client that sends anything is disconnected, as on Twitch.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandIns
{
    public class EventSubSession : WebSocketBehavior
    {
        internal TwitchServer Server;
        internal readonly string SessionId = Guid.NewGuid().ToString("N");
        internal DateTime ConnectedAt = DateTime.UtcNow;

        protected override void OnOpen() => Server.Add(this);

        protected override void OnClose(CloseEventArgs e) => Server.Remove(this);

        protected override void OnMessage(MessageEventArgs e) => Context.WebSocket.CloseAsync(4001, "Client sent inbound traffic");

        internal void Write(string text)
        {
            if (State == WebSocketState.Open)
                Send(text);
        }
    }

    public partial class TwitchServer
    {
        // The subscription types the program makes, with their version and the scope each needs ("a|b": either).
        private static readonly Dictionary<string, (string Version, string Scope)> EventTypes = new Dictionary<string, (string, string)>
        {
            ["channel.follow"] = ("2", "moderator:read:followers"), ["channel.raid"] = ("1", null),
            ["channel.channel_points_custom_reward.add"] = ("1", "channel:read:redemptions|channel:manage:redemptions"),
            ["channel.channel_points_custom_reward.update"] = ("1", "channel:read:redemptions|channel:manage:redemptions"),
            ["channel.channel_points_custom_reward.remove"] = ("1", "channel:read:redemptions|channel:manage:redemptions"),
            ["channel.channel_points_custom_reward_redemption.add"] = ("1", "channel:read:redemptions|channel:manage:redemptions"),
            ["channel.hype_train.begin"] = ("1", "channel:read:hype_train"), ["channel.hype_train.progress"] = ("1", "channel:read:hype_train"),
            ["channel.hype_train.end"] = ("1", "channel:read:hype_train"),
        };

        private readonly List<EventSubSession> _eventSubs = new List<EventSubSession>();
        private readonly List<(EventSubSession Session, JObject Subscription)> _subscriptions = new List<(EventSubSession, JObject)>();

        internal void Add(EventSubSession session)
        {
            lock (_eventSubs) _eventSubs.Add(session);
            session.Write(Frame("session_welcome", new JObject { ["session"] = Session(session, "connected") }));
        }

        internal void Remove(EventSubSession session)
        {
            lock (_eventSubs)
            {
                _eventSubs.Remove(session);
                _subscriptions.RemoveAll(s => s.Session == session);
            }
        }

        private static JObject Session(EventSubSession session, string status, string reconnectUrl = null) => new JObject
        {
            ["id"] = session.SessionId, ["status"] = status, ["connected_at"] = session.ConnectedAt.ToString("o"),
            ["keepalive_timeout_seconds"] = status == "connected" ? 10 : (int?)null, ["reconnect_url"] = reconnectUrl,
        };

        private static string Frame(string type, JObject payload, JObject subscription = null)
        {
            var metadata = new JObject { ["message_id"] = Guid.NewGuid().ToString(), ["message_type"] = type, ["message_timestamp"] = DateTime.UtcNow.ToString("o") };
            if (subscription != null)
            {
                metadata["subscription_type"] = subscription["type"];
                metadata["subscription_version"] = subscription["version"];
            }
            return new JObject { ["metadata"] = metadata, ["payload"] = payload }.ToString(Formatting.None);
        }

        private void Keepalive()
        {
            List<EventSubSession> sessions;
            lock (_eventSubs) sessions = _eventSubs.ToList();
            foreach (var session in sessions)
                session.Write(Frame("session_keepalive", new JObject()));
        }

        // POST eventsub/subscriptions: {type, version, condition, transport {method: websocket, session_id}}.
        private void Subscribe(HttpRequestEventArgs e, Grant grant, JObject body)
        {
            string type = (string)body["type"], version = (string)body["version"];
            var condition = body["condition"] as JObject ?? new JObject();
            EventSubSession session;
            lock (_eventSubs)
                session = _eventSubs.FirstOrDefault(s => s.SessionId == (string)body["transport"]?["session_id"]);
            if (!EventTypes.TryGetValue(type ?? "", out var known) || known.Version != version)
                Error(e, 400, "unknown subscription type or version");
            else if ((string)body["transport"]?["method"] != "websocket" || session == null)
                Error(e, 400, "websocket transport session does not exist or has already disconnected");
            else if (!HasScope(grant, known.Scope))
                Error(e, 403, "subscription missing proper authorization");
            else if (condition.Properties().Any(p => p.Name.EndsWith("user_id") && (string)p.Value != grant.UserId))
                Error(e, 403, "the condition's user must be the user in the token");
            else
            {
                var subscription = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString(), ["status"] = "enabled", ["type"] = type, ["version"] = version, ["condition"] = condition,
                    ["created_at"] = DateTime.UtcNow.ToString("o"), ["cost"] = 0,
                    ["transport"] = new JObject { ["method"] = "websocket", ["session_id"] = session.SessionId, ["connected_at"] = session.ConnectedAt.ToString("o") },
                };
                lock (_eventSubs)
                {
                    if (_subscriptions.Any(s => s.Session == session && (string)s.Subscription["type"] == type))
                    {
                        Error(e, 409, "subscription already exists");
                        return;
                    }
                    _subscriptions.Add((session, subscription));
                }
                Received.Enqueue("eventsub " + type);
                Send(e, 202, new JObject { ["data"] = new JArray(subscription), ["total"] = 1, ["total_cost"] = 0, ["max_total_cost"] = 10000 });
            }
        }

        /// <summary>An event on the channel (a follow, a raid, a redemption ...): notifies the sessions subscribed to it.
        /// Returns how many were.</summary>
        public int Notify(string type, JObject data)
        {
            List<(EventSubSession Session, JObject Subscription)> targets;
            lock (_eventSubs)
                targets = _subscriptions.Where(s => (string)s.Subscription["type"] == type).ToList();
            foreach (var (session, subscription) in targets)
                session.Write(Frame("notification", new JObject { ["subscription"] = subscription, ["event"] = data }, subscription));
            return targets.Count;
        }

        /// <summary>Twitch moves the EventSub sessions: each is told where to reconnect.</summary>
        public void ReconnectEventSub()
        {
            List<EventSubSession> sessions;
            lock (_eventSubs) sessions = _eventSubs.ToList();
            foreach (var session in sessions)
                session.Write(Frame("session_reconnect", new JObject { ["session"] = Session(session, "reconnecting", Url("eventsub", "ws")) }));
        }
    }
}

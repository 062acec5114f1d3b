// Stand-in for Twitch PubSub (part of the Twitch stand-in, see TwitchServer.cs): LISTEN and UNLISTEN to topics with the
// account's token (checked with the scope each topic needs), PING and PONG, MESSAGE frames for the topics listened to,
// and RECONNECT.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandIns
{
    public class PubSubSession : WebSocketBehavior
    {
        internal TwitchServer Server;
        internal readonly HashSet<string> Topics = new HashSet<string>();

        protected override void OnOpen() => Server.Add(this);

        protected override void OnClose(CloseEventArgs e) => Server.Remove(this);

        protected override void OnMessage(MessageEventArgs e) => Server.OnPubSub(this, e.Data);

        internal void Write(JObject frame)
        {
            if (State == WebSocketState.Open)
                Send(frame.ToString(Formatting.None));
        }
    }

    public partial class TwitchServer
    {
        // The topics the program listens to, with the scope each needs; the ids in a topic must be the token's user.
        private static readonly Dictionary<string, string> TopicScopes = new Dictionary<string, string>
        {
            ["chat_moderator_actions"] = "channel:moderate", ["community-points-channel-v1"] = "channel:read:redemptions|channel:manage:redemptions",
            ["channel-points-channel-v1"] = "channel:read:redemptions|channel:manage:redemptions",
        };

        private readonly List<PubSubSession> _pubSubs = new List<PubSubSession>();

        internal void Add(PubSubSession session)
        {
            lock (_pubSubs) _pubSubs.Add(session);
        }

        internal void Remove(PubSubSession session)
        {
            lock (_pubSubs) _pubSubs.Remove(session);
        }

        internal void OnPubSub(PubSubSession session, string text)
        {
            JObject frame;
            try { frame = JObject.Parse(text); }
            catch (JsonException) { frame = new JObject(); }
            string type = (string)frame["type"], error = "";
            if (type == "PING")
            {
                session.Write(new JObject { ["type"] = "PONG" });
                return;
            }
            var topics = frame["data"]?["topics"]?.ToObject<string[]>() ?? new string[0];
            var grant = Authorized((string)frame["data"]?["auth_token"]);
            if (type == "LISTEN")
            {
                foreach (var topic in topics)
                {
                    var parts = topic.Split('.');
                    if (!TopicScopes.TryGetValue(parts[0], out var scope) || parts.Length < 2)
                        error = "ERR_BADTOPIC";
                    else if (grant == null || !HasScope(grant, scope) || parts.Skip(1).Any(id => id != grant.UserId))
                        error = "ERR_BADAUTH";
                }
                if (error == "")
                    lock (_pubSubs)
                        foreach (var topic in topics)
                        {
                            session.Topics.Add(topic);
                            Received.Enqueue("pubsub LISTEN " + topic);
                        }
            }
            else if (type == "UNLISTEN")
                lock (_pubSubs)
                    session.Topics.ExceptWith(topics);
            else
                error = "ERR_BADMESSAGE";
            session.Write(new JObject { ["type"] = "RESPONSE", ["nonce"] = frame["nonce"] ?? "", ["error"] = error });
        }

        /// <summary>Sends a message on a topic to those listening to it. Returns how many were.</summary>
        public int Publish(string topic, JObject message) => Publish(t => t == topic, message);

        internal int Publish(Func<string, bool> matches, JObject message)
        {
            List<(PubSubSession, string)> targets;
            lock (_pubSubs)
                targets = _pubSubs.SelectMany(s => s.Topics.Where(matches).Select(t => (s, t))).ToList();
            foreach (var (session, topic) in targets)
                session.Write(new JObject { ["type"] = "MESSAGE", ["data"] = new JObject { ["topic"] = topic, ["message"] = message.ToString(Formatting.None) } });
            return targets.Count;
        }

        /// <summary>Twitch restarts PubSub: every connection is told to reconnect.</summary>
        public void ReconnectPubSub()
        {
            List<PubSubSession> sessions;
            lock (_pubSubs) sessions = _pubSubs.ToList();
            sessions.ForEach(s => s.Write(new JObject { ["type"] = "RECONNECT" }));
        }
    }
}

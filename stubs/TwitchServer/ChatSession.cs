// Stand-in for Twitch chat, IRC over WebSocket (part of the Twitch stand-in, see TwitchServer.cs): sign-in with the
// account's token (CAP REQ, PASS, NICK; "justinfan" reads without one), JOIN and PART, PING, PRIVMSG sent by the account
// (recorded, and needing chat:edit), and the lines Twitch sends, with their tags and only to the connections that asked
// for that capability: PRIVMSG, WHISPER, USERNOTICE (sub, resub, subgift, submysterygift, raid ...), CLEARMSG,
// CLEARCHAT (in Helix.cs), JOIN and PART of other chatters, RECONNECT.
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandIns
{
    public class ChatSession : WebSocketBehavior
    {
        internal TwitchServer Server;
        internal string Token, Login;
        internal readonly HashSet<string> Caps = new HashSet<string>();
        internal readonly HashSet<string> Channels = new HashSet<string>();

        protected override void OnOpen() => Server.Add(this);

        protected override void OnClose(CloseEventArgs e) => Server.Remove(this);

        protected override void OnMessage(MessageEventArgs e)
        {
            foreach (var line in e.Data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                Server.OnChatLine(this, line);
        }

        /// <summary>Sends one line, without its tags unless they were asked for.</summary>
        internal void Write(string line)
        {
            if (line.StartsWith("@") && !Caps.Contains("twitch.tv/tags"))
                line = line.Substring(line.IndexOf(' ') + 1);
            if (State == WebSocketState.Open)
                Send(line + "\r\n");
        }

        internal void Close() => Context.WebSocket.CloseAsync(CloseStatusCode.Away, "reconnect");
    }

    public partial class TwitchServer
    {
        private readonly List<ChatSession> _chats = new List<ChatSession>();
        private readonly Dictionary<string, string[]> _messages = new Dictionary<string, string[]>();

        internal void Add(ChatSession session)
        {
            lock (_chats) _chats.Add(session);
        }

        internal void Remove(ChatSession session)
        {
            lock (_chats) _chats.Remove(session);
        }

        internal void OnChatLine(ChatSession session, string line)
        {
            int colon = line.IndexOf(" :", StringComparison.Ordinal);
            string trailing = colon >= 0 ? line.Substring(colon + 2) : null;
            var words = (colon >= 0 ? line.Substring(0, colon) : line).Split(' ');
            string command = words[0].ToUpperInvariant(), argument = words.Length > 1 ? words[1] : trailing;
            string nick = session.Login ?? "*";
            if (session.Login == null && command != "CAP" && command != "PASS" && command != "NICK" && command != "PING")
                return;
            switch (command)
            {
                case "CAP":
                    foreach (var cap in (trailing ?? "").Split(' '))
                        session.Caps.Add(cap);
                    session.Write(":tmi.twitch.tv CAP * ACK :" + trailing);
                    break;
                case "PASS":
                    session.Token = argument?.StartsWith("oauth:") == true ? argument.Substring(6) : argument;
                    break;
                case "NICK":
                    var grant = Authorized(session.Token);
                    bool anonymous = argument.StartsWith("justinfan") && session.Token == null;
                    if (!anonymous && (grant == null || !HasScope(grant, "chat:read") || UserById(grant.UserId).Login != argument))
                    {
                        session.Write(":tmi.twitch.tv NOTICE * :Login authentication failed");
                        session.Close();
                        return;
                    }
                    session.Login = argument;
                    foreach (var (number, text) in new[] { ("001", "Welcome, GLHF!"), ("002", "Your host is tmi.twitch.tv"), ("003", "This server is rather new"),
                                                         ("004", "-"), ("375", "-"), ("372", "You are in a maze of twisty passages, all alike."), ("376", ">") })
                        session.Write(":tmi.twitch.tv " + number + " " + argument + " :" + text);
                    break;
                case "JOIN":
                case "PART":
                    foreach (var channel in argument.Split(','))
                    {
                        if (command == "JOIN") session.Channels.Add(channel);
                        else session.Channels.Remove(channel);
                        session.Write(":" + nick + "!" + nick + "@" + nick + ".tmi.twitch.tv " + command + " " + channel);
                        if (command == "JOIN")
                        {
                            session.Write(":" + nick + ".tmi.twitch.tv 353 " + nick + " = " + channel + " :" + nick);
                            session.Write(":" + nick + ".tmi.twitch.tv 366 " + nick + " " + channel + " :End of /NAMES list");
                        }
                        Received.Enqueue("chat " + command + " " + channel);
                    }
                    break;
                case "PING":
                    session.Write(":tmi.twitch.tv PONG tmi.twitch.tv :" + (trailing ?? argument));
                    break;
                case "PONG":
                    break;
                case "PRIVMSG":
                    var sender = Authorized(session.Token);
                    if (sender == null || !HasScope(sender, "chat:edit"))
                    {
                        session.Write("@msg-id=msg_requires_verified_phone_number :tmi.twitch.tv NOTICE " + argument + " :You don't have permission to send messages.");
                        break;
                    }
                    if (!session.Channels.Contains(argument))
                        break;
                    Received.Enqueue("chat PRIVMSG " + argument + " :" + trailing);
                    if (argument == "#" + Channel.Login)
                        Sent.Enqueue(trailing);
                    break;
                default:
                    session.Write(":tmi.twitch.tv 421 " + nick + " " + command + " :Unknown command");
                    break;
            }
        }

        /// <summary>Sends a line to the connections in the channel (only those that asked for the capability, when one is named).</summary>
        internal void ToChat(string line, string capability = null, Func<ChatSession, bool> to = null)
        {
            List<ChatSession> sessions;
            lock (_chats)
                sessions = _chats.Where(s => to?.Invoke(s) ?? s.Channels.Contains("#" + Channel.Login)).ToList();
            foreach (var session in sessions.Where(s => capability == null || s.Caps.Contains("twitch.tv/" + capability)))
                session.Write(line);
        }

        /// <summary>The "@key=value;..." prefix of a line (values escaped as IRC tags are; null values left out).</summary>
        internal static string Tags(params (string Key, string Value)[] tags) =>
            "@" + string.Join(";", tags.Where(t => t.Value != null).Select(t => t.Key + "=" +
                t.Value.Replace("\\", "\\\\").Replace(";", "\\:").Replace(" ", "\\s").Replace("\r", "\\r").Replace("\n", "\\n"))) + " ";

        // The tags Twitch puts on a chatter's lines: who they are, and their badges from the channel's roles.
        private (string, string)[] UserTags(TwitchUser user)
        {
            bool moderator, vip, subscriber;
            lock (_lock)
            {
                moderator = Moderators.Contains(user.Login);
                vip = Vips.Contains(user.Login);
                subscriber = Subscribers.ContainsKey(user.Login);
            }
            var badges = new[] { user == Channel ? "broadcaster/1" : null, moderator ? "moderator/1" : null, vip ? "vip/1" : null, subscriber ? "subscriber/0" : null };
            return new (string, string)[]
            {
                ("badges", string.Join(",", badges.Where(b => b != null))), ("color", ""), ("display-name", user.Display), ("emotes", ""),
                ("id", Guid.NewGuid().ToString()), ("mod", moderator ? "1" : "0"), ("room-id", Channel.Id), ("subscriber", subscriber ? "1" : "0"),
                ("tmi-sent-ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()), ("turbo", "0"), ("user-id", user.Id),
                ("user-type", moderator ? "mod" : ""),
            };
        }

        /// <summary>A chatter writes in the channel (with bits: a cheer). Returns the message's id.</summary>
        public string Chat(string login, string text, int bits = 0)
        {
            var user = User(login);
            var tags = UserTags(user).ToList();
            string id = tags.First(t => t.Item1 == "id").Item2;
            if (bits > 0)
                tags.Insert(1, ("bits", bits.ToString()));
            lock (_lock)
            {
                _messages[id] = new[] { user.Login, text };
                if (!Chatters.Contains(user.Login)) Chatters.Add(user.Login);
            }
            ToChat(Tags(tags.ToArray()) + ":" + user.Login + "!" + user.Login + "@" + user.Login + ".tmi.twitch.tv PRIVMSG #" + Channel.Login + " :" + text);
            return id;
        }

        /// <summary>A user whispers to the broadcaster's account.</summary>
        public void Whisper(string login, string text)
        {
            var user = User(login);
            ToChat(Tags(("badges", ""), ("color", ""), ("display-name", user.Display), ("emotes", ""), ("message-id", Guid.NewGuid().ToString("N")),
                       ("thread-id", user.Id + "_" + Channel.Id), ("turbo", "0"), ("user-id", user.Id), ("user-type", "")) +
                   ":" + user.Login + "!" + user.Login + "@" + user.Login + ".tmi.twitch.tv WHISPER " + Channel.Login + " :" + text,
                "commands", s => s.Login == Channel.Login);
        }

        /// <summary>
        /// A notice about a chatter (kind: sub, resub, subgift, anonsubgift, submysterygift, raid ...) with its "msg-param-"
        /// parameters (for a gift, "recipient-user-name" names the recipient) and the chatter's message.
        /// </summary>
        public void UserNotice(string login, string kind, string text = null, IDictionary<string, object> parameters = null)
        {
            var user = User(login);
            var tags = UserTags(user).ToList();
            tags.AddRange(new (string, string)[] { ("login", user.Login), ("msg-id", kind), ("system-msg", user.Display + " " + kind) });
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                tags.Add(("msg-param-" + parameter.Key, parameter.Value.ToString()));
                if (parameter.Key == "recipient-user-name")
                {
                    var recipient = User(parameter.Value.ToString());
                    tags.Add(("msg-param-recipient-id", recipient.Id));
                    tags.Add(("msg-param-recipient-display-name", recipient.Display));
                }
            }
            ToChat(Tags(tags.ToArray()) + ":tmi.twitch.tv USERNOTICE #" + Channel.Login + (text != null ? " :" + text : ""), "commands");
        }

        /// <summary>A moderator deletes one chat message.</summary>
        public void DeleteMessage(string messageId)
        {
            string[] message;
            lock (_lock)
                if (!_messages.TryGetValue(messageId, out message)) return;
            ToChat(Tags(("login", message[0]), ("room-id", ""), ("target-msg-id", messageId), ("tmi-sent-ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString())) +
                   ":tmi.twitch.tv CLEARMSG #" + Channel.Login + " :" + message[1], "commands");
        }

        /// <summary>A chatter joins or leaves the channel (seen by connections with the membership capability).</summary>
        public void Join(string login) => Membership(login, "JOIN");

        public void Part(string login) => Membership(login, "PART");

        private void Membership(string login, string command)
        {
            var user = User(login);
            lock (_lock)
            {
                Chatters.Remove(user.Login);
                if (command == "JOIN") Chatters.Add(user.Login);
            }
            ToChat(":" + user.Login + "!" + user.Login + "@" + user.Login + ".tmi.twitch.tv " + command + " #" + Channel.Login, "membership");
        }

        /// <summary>Twitch restarts its chat server: every chat connection is told to reconnect and is closed.</summary>
        public void DropChat()
        {
            ToChat(":tmi.twitch.tv RECONNECT", "commands", s => true);
            List<ChatSession> sessions;
            lock (_chats)
                sessions = _chats.ToList();
            sessions.ForEach(s => s.Close());
        }
    }
}

// Stand-in for Twitch's Helix web API (part of the Twitch stand-in, see TwitchServer.cs): the calls that the program's
// Helix client makes, answered from the channel's state, with Twitch's checks (the app's client id, a valid token, its
// scope, the broadcaster of the token) and its paging (first, after, pagination.cursor).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace StandIns
{
    public partial class TwitchServer
    {
        // The scope each call needs ("a|b": either).
        private static readonly Dictionary<string, string> HelixScopes = new Dictionary<string, string>
        {
            ["GET users"] = null, ["GET subscriptions"] = "channel:read:subscriptions", ["GET moderation/moderators"] = "moderation:read",
            ["GET channels/vips"] = "channel:read:vips|channel:manage:vips", ["GET chat/chatters"] = "moderator:read:chatters",
            ["GET moderation/banned"] = "moderation:read|moderator:manage:banned_users",
            ["GET channel_points/custom_rewards"] = "channel:read:redemptions|channel:manage:redemptions",
            ["POST moderation/bans"] = "moderator:manage:banned_users", ["POST eventsub/subscriptions"] = null,
        };

        private readonly Dictionary<string, BanRecord> _bans = new Dictionary<string, BanRecord>();

        private class BanRecord
        {
            public TwitchUser User, Moderator;
            public string Reason;
            public DateTime Created;
            public DateTime? Ends;
        }

        private void Helix(HttpRequestEventArgs e, string path, NameValueCollection query)
        {
            string bearer = e.Request.Headers["Authorization"] ?? "";
            var grant = Authorized(bearer.StartsWith("Bearer ") ? bearer.Substring(7) : null);
            if (e.Request.Headers["Client-Id"] != ClientId || grant == null || grant.ClientId != ClientId)
            {
                Error(e, 401, grant == null ? "Invalid OAuth token" : "Client ID and OAuth token do not match");
                return;
            }
            if (!HelixScopes.TryGetValue(e.Request.HttpMethod + " " + path, out var scope))
            {
                Error(e, 404, "Not Found");
                return;
            }
            if (!HasScope(grant, scope))
            {
                Error(e, 401, "Missing scope: " + scope.Replace("|", " or "));
                return;
            }
            string broadcaster = query["broadcaster_id"];
            if (path != "users" && path != "eventsub/subscriptions" && broadcaster != grant.UserId)
            {
                Error(e, broadcaster == null ? 400 : 403, "broadcaster_id must match the user in the token");
                return;
            }
            IEnumerable<JObject> items;
            lock (_lock)
            {
                switch (path)
                {
                    case "users":
                        var wanted = (query.GetValues("id") ?? new string[0]).Select(UserById)
                            .Concat((query.GetValues("login") ?? new string[0]).Select(FindUser)).Where(u => u != null).ToList();
                        if (query["id"] == null && query["login"] == null)
                            wanted.Add(UserById(grant.UserId));
                        items = wanted.Distinct().Select(u => new JObject
                        {
                            ["id"] = u.Id, ["login"] = u.Login, ["display_name"] = u.Display, ["type"] = "", ["broadcaster_type"] = u.BroadcasterType,
                        });
                        break;
                    case "subscriptions":
                        // The broadcaster counts as a subscriber of their own channel, as on Twitch.
                        items = new[] { new KeyValuePair<string, string>(Channel.Login, "3000") }.Concat(Subscribers)
                            .Select(s => Named(User(s.Key), new JObject { ["broadcaster_id"] = Channel.Id, ["tier"] = s.Value, ["is_gift"] = false }));
                        break;
                    case "moderation/moderators":
                        items = Moderators.Select(login => Named(User(login)));
                        break;
                    case "channels/vips":
                        items = Vips.Select(login => Named(User(login)));
                        break;
                    case "chat/chatters":
                        items = Chatters.Select(login => Named(User(login)));
                        break;
                    case "moderation/banned":
                        items = _bans.Values.Where(b => b.Ends == null || b.Ends > DateTime.UtcNow).Select(b => Named(b.User, new JObject
                        {
                            ["expires_at"] = b.Ends?.ToString("o") ?? "", ["created_at"] = b.Created.ToString("o"), ["reason"] = b.Reason ?? "",
                            ["moderator_id"] = b.Moderator.Id, ["moderator_login"] = b.Moderator.Login, ["moderator_name"] = b.Moderator.Display,
                        }));
                        break;
                    case "channel_points/custom_rewards":
                        items = Rewards.Where(r => query["only_manageable_rewards"] != "true" || r.ClientId == grant.ClientId).Select(r => new JObject
                        {
                            ["broadcaster_id"] = Channel.Id, ["id"] = r.Id, ["title"] = r.Title, ["cost"] = r.Cost,
                            ["is_user_input_required"] = r.IsUserInputRequired, ["is_enabled"] = true,
                        });
                        break;
                    case "moderation/bans":
                        var data = JObject.Parse(ReadBody(e))["data"];
                        var user = UserById((string)data?["user_id"]);
                        if (user == null || _bans.TryGetValue(user.Id, out var ban) && (ban.Ends == null || ban.Ends > DateTime.UtcNow))
                        {
                            Error(e, 400, user == null ? "The user_id field is not a user" : "The user specified in the user_id field is already banned.");
                            return;
                        }
                        int seconds = (int?)data["duration"] ?? 0;
                        Ban(user.Login, seconds, (string)data["reason"], UserById(query["moderator_id"]) ?? Channel);
                        items = new[] { new JObject { ["broadcaster_id"] = Channel.Id, ["moderator_id"] = query["moderator_id"], ["user_id"] = user.Id,
                            ["created_at"] = DateTime.UtcNow.ToString("o"), ["end_time"] = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds).ToString("o") : null } };
                        break;
                    default:
                        Subscribe(e, grant, JObject.Parse(ReadBody(e)));
                        return;
                }
            }
            // Paging: "after" is the position of the next item.
            var all = items.ToList();
            int first = Math.Min(100, int.Parse(query["first"] ?? "20"));
            int after = int.Parse(query["after"] ?? "0");
            var page = new JObject { ["data"] = new JArray(all.Skip(after).Take(first)), ["total"] = all.Count, ["pagination"] = new JObject() };
            if (after + first < all.Count)
                page["pagination"]["cursor"] = (after + first).ToString();
            Send(e, 200, page);
        }

        // A user as Helix lists one (user_id, user_login, user_name), with the fields of the item.
        private static JObject Named(TwitchUser user, JObject item = null)
        {
            item = item ?? new JObject();
            item["user_id"] = user.Id;
            item["user_login"] = user.Login;
            item["user_name"] = user.Display;
            return item;
        }

        private static void Error(HttpRequestEventArgs e, int status, string message) =>
            Send(e, status, new JObject { ["error"] = status == 401 ? "Unauthorized" : status == 403 ? "Forbidden" : "Bad Request", ["status"] = status, ["message"] = message });

        /// <summary>Bans (seconds 0) or times out a viewer: chat is told (CLEARCHAT) and so are the moderators' PubSub topics.</summary>
        public void Ban(string login, int seconds = 0, string reason = null, TwitchUser moderator = null)
        {
            var user = User(login);
            moderator = moderator ?? Channel;
            lock (_lock)
                _bans[user.Id] = new BanRecord { User = user, Moderator = moderator, Reason = reason, Created = DateTime.UtcNow, Ends = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds) : (DateTime?)null };
            ToChat(Tags(("room-id", Channel.Id), ("target-user-id", user.Id), ("ban-duration", seconds > 0 ? seconds.ToString() : null)) +
                   ":tmi.twitch.tv CLEARCHAT #" + Channel.Login + " :" + user.Login, "commands");
            var args = seconds > 0 ? new JArray(user.Login, seconds.ToString(), reason ?? "") : new JArray(user.Login, reason ?? "");
            var message = new JObject
            {
                ["type"] = "moderation_action",
                ["data"] = new JObject
                {
                    ["type"] = "chat_login_moderation", ["moderation_action"] = seconds > 0 ? "timeout" : "ban", ["args"] = args,
                    ["created_by"] = moderator.Login, ["created_by_user_id"] = moderator.Id, ["target_user_id"] = user.Id,
                    ["target_user_login"] = user.Login, ["channel_id"] = Channel.Id, ["created_at"] = DateTime.UtcNow.ToString("o"),
                },
            };
            Publish(topic => topic.StartsWith("chat_moderator_actions.") && topic.EndsWith("." + Channel.Id), message);
        }
    }
}

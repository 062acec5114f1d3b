// Stand-in for Twitch's web API client library (Twitch.ClientApi: the Helix API), which no package registry serves.
// It makes the real Helix calls over HTTP (users, subscriptions, moderators, VIPs, chatters, bans, custom rewards,
// EventSub subscriptions) to the base address it is given (the program takes it from its settings), with the client id
// and the account's token, and reads every page of a paged answer. EventSub subscriptions use 010's models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;
using Twitch.Common.Models.Api;

public class ChatChannel
{
    private static readonly HttpClient Http = new HttpClient();

    public ChatChannel(string clientId)
    {
        ClientId = clientId;
    }

    public string ClientId { get; set; }

    /// <summary>The Helix base address, ending in a slash.</summary>
    public string BaseUrl { get; set; } = "https://api.twitch.tv/helix/";

    public string AccessToken { get; private set; }

    /// <summary>Login of the signed-in account (its chat nick).</summary>
    public string UserLogin { get; set; }

    public void SetSessionToken(string token)
    {
        AccessToken = token;
    }

    /// <summary>The signed-in account (the broadcaster).</summary>
    public async Task<ChatMessage2> GetCurrentUserAsync()
    {
        var users = await GetUsersAsync(new List<string>(), null).ConfigureAwait(false);
        var user = users.FirstOrDefault();
        if (user != null)
            UserLogin = user.Name;
        return user;
    }

    /// <summary>A user by id.</summary>
    public async Task<ChatMessage2> GetViewerAsync(string id)
    {
        return (await GetUsersAsync(new List<string> { id }, null).ConfigureAwait(false)).FirstOrDefault();
    }

    /// <summary>Users by id or by login, a hundred to a call.</summary>
    public async Task<List<ChatMessage2>> GetUsersAsync(IEnumerable<string> ids, IEnumerable<string> logins)
    {
        var query = (ids ?? Enumerable.Empty<string>()).Select(id => "id=" + Uri.EscapeDataString(id))
            .Concat((logins ?? Enumerable.Empty<string>()).Select(login => "login=" + Uri.EscapeDataString(login))).ToList();
        var users = new List<ChatMessage2>();
        for (int i = 0; i == 0 || i < query.Count; i += 100)
        {
            var data = await GetPagesAsync("users?" + string.Join("&", query.Skip(i).Take(100))).ConfigureAwait(false);
            users.AddRange(data.Select(u => new ChatMessage2
            {
                Id = (string)u["id"], Name = (string)u["login"], Display = (string)u["display_name"],
                BroadcasterType = (string)u["broadcaster_type"]
            }));
        }
        return users;
    }

    public async Task<List<ChatMessage2>> GetSubscribersAsync(string broadcasterId)
    {
        var data = await GetPagesAsync("subscriptions?broadcaster_id=" + broadcasterId).ConfigureAwait(false);
        return data.Where(s => (string)s["user_id"] != broadcasterId)
            .Select(s => User(s, "user_", ViewerRole.Viewer, true)).ToList();
    }

    public async Task<List<ChatMessage2>> GetModeratorsAsync(string broadcasterId)
    {
        var data = await GetPagesAsync("moderation/moderators?broadcaster_id=" + broadcasterId).ConfigureAwait(false);
        return data.Select(s => User(s, "user_", ViewerRole.Moderator, false)).ToList();
    }

    public async Task<List<ChatMessage2>> GetVipsAsync(string broadcasterId)
    {
        var data = await GetPagesAsync("channels/vips?broadcaster_id=" + broadcasterId).ConfigureAwait(false);
        return data.Select(s => User(s, "user_", ViewerRole.Vip, false)).ToList();
    }

    /// <summary>The chatters present in the channel's chat.</summary>
    public async Task<List<ChatMessage2>> GetChattersAsync(string broadcasterId)
    {
        var data = await GetPagesAsync("chat/chatters?broadcaster_id=" + broadcasterId + "&moderator_id=" + broadcasterId).ConfigureAwait(false);
        return data.Select(s => User(s, "user_", ViewerRole.Viewer, false)).ToList();
    }

    /// <summary>Banned and timed out users, with the end of their timeout (none for a ban).</summary>
    public async Task<Dictionary<string, ViewerRecord>> GetBannedUsersAsync(string broadcasterId)
    {
        var data = await GetPagesAsync("moderation/banned?broadcaster_id=" + broadcasterId).ConfigureAwait(false);
        var bans = new Dictionary<string, ViewerRecord>();
        foreach (var ban in data)
        {
            string expires = (string)ban["expires_at"];
            bans[(string)ban["user_id"]] = new ViewerRecord
            {
                UserId = (string)ban["user_id"],
                ExpiresAt = string.IsNullOrEmpty(expires) ? (DateTime?)null : DateTime.Parse(expires).ToLocalTime()
            };
        }
        return bans;
    }

    /// <summary>The channel's custom channel-point rewards.</summary>
    public async Task<List<ChatBadge>> GetCustomRewardsAsync(string broadcasterId, bool onlyManageable)
    {
        var data = await GetPagesAsync("channel_points/custom_rewards?broadcaster_id=" + broadcasterId +
                                       (onlyManageable ? "&only_manageable_rewards=true" : string.Empty)).ConfigureAwait(false);
        return data.Select(r => new ChatBadge
        {
            Id = (string)r["id"], Title = (string)r["title"], Cost = (int?)r["cost"] ?? 0,
            IsUserInputRequired = (bool?)r["is_user_input_required"] ?? false
        }).ToList();
    }

    /// <summary>Times a user out (seconds &gt; 0) or bans them.</summary>
    public async Task RequestAsync(string broadcasterId, string userId, int seconds, string reason)
    {
        var data = new JObject { ["user_id"] = userId, ["reason"] = reason ?? string.Empty };
        if (seconds > 0)
            data["duration"] = seconds;
        await SendAsync(HttpMethod.Post, "moderation/bans?broadcaster_id=" + broadcasterId + "&moderator_id=" + broadcasterId,
            new JObject { ["data"] = data }).ConfigureAwait(false);
    }

    /// <summary>Subscribes an EventSub WebSocket session to one event.</summary>
    public async Task<EventSubSubscriptionList> SubscribeAsync(string type, string version, Dictionary<string, string> condition, string sessionId)
    {
        var subscription = new EventSubSubscription
        {
            Type = type, Version = version, Condition = condition,
            Transport = new EventSubTransportData { Method = "websocket", SessionId = sessionId }
        };
        var body = JObject.FromObject(subscription, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        body.Remove("created_at");
        body.Remove("cost");
        string answer = await SendAsync(HttpMethod.Post, "eventsub/subscriptions", body).ConfigureAwait(false);
        return JsonConvert.DeserializeObject<EventSubSubscriptionList>(answer);
    }

    private static ChatMessage2 User(JToken item, string prefix, ViewerRole role, bool subscribed)
    {
        return new ChatMessage2
        {
            Id = (string)item[prefix + "id"], Name = (string)item[prefix + "login"], Display = (string)item[prefix + "name"],
            Role = role, Subscribed = subscribed
        };
    }

    private async Task<List<JToken>> GetPagesAsync(string path)
    {
        var items = new List<JToken>();
        string cursor = null;
        do
        {
            string page = path + (path.Contains("?") ? "&" : "?") + "first=100" + (cursor != null ? "&after=" + Uri.EscapeDataString(cursor) : string.Empty);
            var json = JObject.Parse(await SendAsync(HttpMethod.Get, page.Replace("?&", "?"), null).ConfigureAwait(false));
            if (json["data"] is JArray data)
                items.AddRange(data);
            cursor = (string)json["pagination"]?["cursor"];
        } while (!string.IsNullOrEmpty(cursor));
        return items;
    }

    private async Task<string> SendAsync(HttpMethod method, string path, JObject body)
    {
        using (var request = new HttpRequestMessage(method, BaseUrl + path))
        {
            request.Headers.Add("Client-Id", ClientId);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            if (body != null)
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            HttpResponseMessage response;
            try
            {
                response = await Http.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new StoreException("Helix " + path + ": " + ex.Message, ex);
            }
            using (response)
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new StoreException($"Helix {path}: {(int)response.StatusCode} {text}");
                return text;
            }
        }
    }
}

/// <summary>A custom channel-point reward as Helix lists it.</summary>
public class ChatBadge
{
    public string Id { get; set; }
    public string Title { get; set; }
    public int Cost { get; set; }
    public bool IsUserInputRequired { get; set; }
}

/// <summary>A Helix call that got no usable answer (the service's error status, or no connection); the program logs it
/// and takes the call's result as missing.</summary>
public class StoreException : Exception
{
    public StoreException(string message, Exception inner = null) : base(message, inner)
    {
    }
}

/// <summary>A failure the library cannot recover from (the program logs and rethrows it).</summary>
public class FatalFailure : Exception
{
}

/// <summary>A call cancelled because its connection closed (the program retries it).</summary>
public class CancelledFailure : Exception
{
}

/// <summary>A call made while the client was not ready (the program retries it).</summary>
public class NetworkFailure : Exception
{
}

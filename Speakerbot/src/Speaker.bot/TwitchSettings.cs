using Newtonsoft.Json;

/// <summary>
/// Where the Twitch connection goes (missing from the first commit, whose addresses and client id were lost with the
/// obfuscator's strings): the app's client id and secret, the sign-in redirect, and the chat, PubSub, EventSub, Helix
/// and OAuth addresses. The defaults are Twitch's own; a local stand-in server can be set instead.
/// </summary>
public class TwitchSettings
{
    [JsonProperty("clientId")]
    public string ClientId { get; set; } = string.Empty;

    [JsonProperty("clientSecret")]
    public string ClientSecret { get; set; } = string.Empty;

    [JsonProperty("redirectUri")]
    public string RedirectUri { get; set; } = "http://localhost:8112/";

    [JsonProperty("chatUrl")]
    public string ChatUrl { get; set; } = "wss://irc-ws.chat.twitch.tv:443";

    [JsonProperty("pubSubUrl")]
    public string PubSubUrl { get; set; } = "wss://pubsub-edge.twitch.tv/v1";

    [JsonProperty("eventSubUrl")]
    public string EventSubUrl { get; set; } = "wss://eventsub.wss.twitch.tv/ws";

    [JsonProperty("apiUrl")]
    public string ApiUrl { get; set; } = "https://api.twitch.tv/helix/";

    [JsonProperty("authUrl")]
    public string AuthUrl { get; set; } = "https://id.twitch.tv/oauth2/";
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using Speaker.bot.Models;

// The OAuth log-in that StreamerBotClient (the cloud) and StreamElementsClient use, from the maker's own library that
// the first commit lacks (`using Streamer.bot.Auth`; 007 names the client SocketIoClient and its options
// SocketIoOptions). Written from its callers: the authorization-code flow with a redirect to this machine, and refresh.
namespace Streamer.bot.Auth
{
    /// <summary>One provider's log-in: where to send the user, where to trade the code, who the program is.</summary>
    public class AuthRequestBody
    {
        public string ProviderId { get; set; }
        public string ProviderName { get; set; }
        public string ResponseType { get; set; } = "code";
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUri { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string TokenEndpoint { get; set; }
        public string UserInfoEndpoint { get; set; }
        public string LogoutEndpoint { get; set; }
        public List<string> Scopes { get; set; } = new List<string>();
    }

    /// <summary>The provider refused the log-in, or its answer could not be read.</summary>
    public class FailureException : Exception
    {
        public FailureException(string message) : base(message) { }
    }

    /// <summary>The provider could not be reached to refresh a session.</summary>
    public class ClientException : Exception
    {
        public ClientException(string message, Exception inner) : base(message, inner) { }
    }

    public class AuthApiClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly AuthRequestBody _options;

        public TimeSpan LoginTimeout { get; set; } = TimeSpan.FromMinutes(2);

        public AuthApiClient(AuthRequestBody options)
        {
            _options = options;
        }

        /// <summary>
        /// Opens the provider's log-in page (when <paramref name="openBrowser"/>), waits for its redirect to
        /// RedirectUri and trades the code for a session; null when the provider refuses the code.
        /// </summary>
        public async Task<OAuthTokens> AuthorizeAsync(string prompt, bool openBrowser, string loginHint)
        {
            var state = RandomTokenGenerator.GenerateRandomString(16);
            var query = new Dictionary<string, string>
            {
                ["response_type"] = _options.ResponseType,
                ["client_id"] = _options.ClientId,
                ["redirect_uri"] = _options.RedirectUri,
                ["scope"] = string.Join(" ", _options.Scopes ?? new List<string>()),
                ["state"] = state,
            };
            if (!string.IsNullOrEmpty(prompt)) query["prompt"] = prompt;
            if (!string.IsNullOrEmpty(loginHint)) query["login_hint"] = loginHint;
            var url = _options.AuthorizationEndpoint + (_options.AuthorizationEndpoint.Contains("?") ? "&" : "?")
                + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));

            using var listener = new HttpListener();
            listener.Prefixes.Add(_options.RedirectUri.EndsWith("/") ? _options.RedirectUri : _options.RedirectUri + "/");
            listener.Start();
            if (openBrowser)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Log.Warning("Could not open the browser ({0}); open this address to log in: {1}", ex.Message, url);
                }
            }

            var pending = listener.GetContextAsync();
            if (await Task.WhenAny(pending, Task.Delay(LoginTimeout)).ConfigureAwait(false) != pending)
                throw new TimeoutException(_options.ProviderName + ": no answer from the log-in page.");

            var context = await pending.ConfigureAwait(false);
            var answer = context.Request.QueryString;
            var page = Encoding.UTF8.GetBytes("<html><body>" + _options.ProviderName + ": you can close this window.</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();

            if (!string.IsNullOrEmpty(answer["error"]))
                throw new FailureException(answer["error_description"] ?? answer["error"]);
            if (answer["state"] != state || string.IsNullOrEmpty(answer["code"]))
                throw new FailureException(_options.ProviderName + ": the log-in answer does not match the request.");

            return await RequestTokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = answer["code"],
                ["redirect_uri"] = _options.RedirectUri,
            }, null).ConfigureAwait(false);
        }

        /// <summary>A new session from the session's refresh token; null when the provider refuses it.</summary>
        public async Task<OAuthTokens> RefreshAsync(OAuthTokens session)
        {
            try
            {
                return await RequestTokenAsync(new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = session.RefreshToken,
                }, session.RefreshToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new ClientException(ex.Message, ex);
            }
            catch (TaskCanceledException ex)
            {
                throw new ClientException(ex.Message, ex);
            }
        }

        private async Task<OAuthTokens> RequestTokenAsync(Dictionary<string, string> form, string refreshToken)
        {
            form["client_id"] = _options.ClientId;
            form["client_secret"] = _options.ClientSecret;
            using var response = await Http.PostAsync(_options.TokenEndpoint, new FormUrlEncodedContent(form)).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500)
            {
                Log.Debug("{0}: the token request was refused: {1}", _options.ProviderName, body);
                return null;
            }
            response.EnsureSuccessStatusCode();

            JObject json;
            try
            {
                json = JObject.Parse(body);
            }
            catch (Exception)
            {
                throw new FailureException(_options.ProviderName + ": the token answer is not JSON.");
            }

            var expiresIn = json.Value<long?>("expires_in") ?? 0;
            return new OAuthTokens
            {
                AccessToken = json.Value<string>("access_token"),
                RefreshToken = json.Value<string>("refresh_token") ?? refreshToken,
                ExpiresIn = expiresIn,
                ClientId = _options.ClientId,
                ClientSecret = _options.ClientSecret,
                ExpiresAt = DateTimeOffset.Now.AddSeconds(expiresIn),
            };
        }
    }
}

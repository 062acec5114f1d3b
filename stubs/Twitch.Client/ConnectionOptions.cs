// Stand-in for the OAuth client of Twitch's client library (Twitch.ClientApi), which no package registry serves. It
// does Twitch's OAuth for real over HTTP at the addresses it is given (the program takes them from its settings):
// sign-in by the authorization-code flow (the browser opens the authorize page, a local listener on the redirect
// address takes the code, the token endpoint exchanges it), token validation with the scopes it must carry, refresh
// and revocation. ConnectOptions is the builder the program fills; ConnectionOptions is the client built from it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using Speaker.bot.Models;

public class ConnectOptions
{
    public string Name { get; set; }
    public string RedirectUri { get; set; }
    public string ListenerPrefix { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string AuthorizeUrl { get; set; }
    public string TokenUrl { get; set; }
    public string ValidateUrl { get; set; }
    public string RevokeUrl { get; set; }
    public string UserAgent { get; set; }
}

/// <summary>The answer of the validate endpoint: who the token belongs to and what it may do.</summary>
public class TokenValidation
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public List<string> Scopes { get; set; } = new List<string>();
    public long ExpiresIn { get; set; }
}

/// <summary>An OAuth call that failed on the way (no answer, or an error status other than "invalid token").</summary>
public class ClosedSocketException : Exception
{
    public ClosedSocketException(string message) : base(message)
    {
    }
}

public class ConnectionOptions
{
    private static readonly HttpClient Http = new HttpClient();
    private readonly ConnectOptions _options;

    public ConnectionOptions(ConnectOptions options)
    {
        _options = options;
    }

    public ConnectOptions Options => _options;

    /// <summary>How long sign-in waits for the browser to come back.</summary>
    public TimeSpan SignInTimeout { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>Signs in: the user grants the scopes in the browser, the code comes back to the redirect address.</summary>
    public async Task<OAuthTokens> AuthorizeAsync(IEnumerable<string> scopes)
    {
        string state = Guid.NewGuid().ToString("N");
        string url = _options.AuthorizeUrl + "?response_type=code&client_id=" + Uri.EscapeDataString(_options.ClientId ?? string.Empty) +
                     "&redirect_uri=" + Uri.EscapeDataString(_options.RedirectUri) + "&state=" + state +
                     "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes));
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(_options.ListenerPrefix ?? _options.RedirectUri);
            listener.Start();
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Information(ex, "Open this address to sign in to Twitch: {Url}", url);
            }
            var contextTask = listener.GetContextAsync();
            if (await Task.WhenAny(contextTask, Task.Delay(SignInTimeout)).ConfigureAwait(false) != contextTask)
                return null;
            var context = contextTask.Result;
            string code = context.Request.QueryString["code"];
            bool valid = code != null && context.Request.QueryString["state"] == state;
            byte[] page = System.Text.Encoding.UTF8.GetBytes(valid ? "Signed in. You can close this page." : "Sign-in failed.");
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
            if (!valid)
                return null;
            return await TokenAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = _options.RedirectUri
            }).ConfigureAwait(false);
        }
    }

    /// <summary>Validates a token: null when Twitch no longer accepts it.</summary>
    public async Task<TokenValidation> LoadPageAsync(OAuthTokens token)
    {
        using (var request = new HttpRequestMessage(HttpMethod.Get, _options.ValidateUrl))
        {
            request.Headers.TryAddWithoutValidation("Authorization", "OAuth " + token?.AccessToken);
            using (var response = await Http.SendAsync(request).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    return null;
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new ClosedSocketException($"validate: {(int)response.StatusCode} {text}");
                var json = JObject.Parse(text);
                return new TokenValidation
                {
                    UserId = (string)json["user_id"], Login = (string)json["login"],
                    Scopes = json["scopes"]?.ToObject<List<string>>() ?? new List<string>(), ExpiresIn = (long?)json["expires_in"] ?? 0
                };
            }
        }
    }

    /// <summary>Gets a new access token with the refresh token: null when the refresh token is no longer valid.</summary>
    public Task<OAuthTokens> RefreshAsync(OAuthTokens token)
    {
        return TokenAsync(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = token?.RefreshToken ?? string.Empty });
    }

    /// <summary>Checks that a token is accepted and carries every scope the program needs.</summary>
    public bool Validate(OAuthTokens token, ref string error, List<string> scopes)
    {
        TokenValidation validation;
        try
        {
            validation = LoadPageAsync(token).GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is ClosedSocketException)
        {
            error = ex.Message;
            return false;
        }
        if (validation == null)
        {
            error = "The Twitch token is not valid.";
            return false;
        }
        var missing = scopes.Where(scope => !validation.Scopes.Contains(scope)).ToList();
        if (missing.Count > 0)
        {
            error = "The Twitch token lacks the scopes: " + string.Join(", ", missing);
            return false;
        }
        return true;
    }

    public async Task RevokeAsync(OAuthTokens token)
    {
        if (string.IsNullOrEmpty(token?.AccessToken))
            return;
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["client_id"] = _options.ClientId ?? string.Empty, ["token"] = token.AccessToken });
        try
        {
            (await Http.PostAsync(_options.RevokeUrl, form).ConfigureAwait(false)).Dispose();
        }
        catch (HttpRequestException ex)
        {
            Log.Debug(ex, "Revoking the Twitch token failed");
        }
    }

    private async Task<OAuthTokens> TokenAsync(Dictionary<string, string> fields)
    {
        fields["client_id"] = _options.ClientId ?? string.Empty;
        fields["client_secret"] = _options.ClientSecret ?? string.Empty;
        HttpResponseMessage response;
        try
        {
            response = await Http.PostAsync(_options.TokenUrl, new FormUrlEncodedContent(fields)).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw new ClosedSocketException(ex.Message);
        }
        using (response)
        {
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                return null;
            if (!response.IsSuccessStatusCode)
                throw new ClosedSocketException($"token: {(int)response.StatusCode} {text}");
            var json = JObject.Parse(text);
            return new OAuthTokens
            {
                AccessToken = (string)json["access_token"], RefreshToken = (string)json["refresh_token"],
                ExpiresIn = (long?)json["expires_in"] ?? 0
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Semver;

// The cloud API that StreamerBotClient talks to after its log-in (missing from the first commit; written from
// StreamerBotClient and the updaters): it announces this instance and looks up releases, on the client's base address,
// with the session's access token.

/// <summary>The cloud's answer to an instance announcing itself.</summary>
public class ConnectionStateEventArgs : EventArgs
{
    [JsonProperty("reason")]
    public string Reason { get; set; }
}

/// <summary>A cloud request failed (ReleaseCheckException in the other updaters).</summary>
public class ChannelException : Exception
{
    public ChannelException(string message, Exception inner = null) : base(message, inner) { }
}

/// <summary>The instance could not announce itself to the cloud.</summary>
public class ConnectionException : ChannelException
{
    public ConnectionException(string message, Exception inner = null) : base(message, inner) { }
}

/// <summary>One release on an update channel (ActionInfo, ActionDescriptor, UpdateInformation in the other updaters).</summary>
public class ActionEntry
{
    [JsonProperty("version")] private string _version;
    [JsonProperty("title")] private string _title;
    [JsonProperty("summary")] private string _summary;
    [JsonProperty("notes")] private string _notes;
    [JsonProperty("fileName")] private string _fileName;
    [JsonProperty("downloadUrl")] private string _downloadUrl;
    [JsonProperty("sha256")] private string _sha256;

    public string GetVersion() => _version;
    public string GetTitle() => _title ?? _version;
    public string GetSummary() => _summary;
    public string GetNotes() => _notes;
    public string GetFileName() => _fileName;
    public string GetDownloadUrl() => _downloadUrl;

    public bool IsNewerThan(SemVersion current) =>
        SemVersion.TryParse(_version, SemVersionStyles.Any, out var version) && version.ComparePrecedenceTo(current) > 0;

    /// <summary>Whether the downloaded archive is there and is this release's file.</summary>
    public bool HasArchive(string path)
    {
        if (!File.Exists(path))
            return false;
        if (string.IsNullOrEmpty(_sha256))
            return true;
        using var sha = SHA256.Create();
        using var file = File.OpenRead(path);
        return string.Equals(BitConverter.ToString(sha.ComputeHash(file)).Replace("-", ""), _sha256, StringComparison.OrdinalIgnoreCase);
    }
}

public class StreamerBotSocket
{
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string _baseUrl;
    private readonly string _instanceId;
    private readonly string _version;
    private readonly string _buildType;
    private readonly string _product;
    private string _token;

    public StreamerBotSocket(string baseApiUrl, string instanceId, string version, string buildType, string product)
    {
        _baseUrl = baseApiUrl.EndsWith("/") ? baseApiUrl : baseApiUrl + "/";
        _instanceId = instanceId;
        _version = version;
        _buildType = buildType;
        _product = product;
    }

    public void SetToken(string token) => _token = token;

    public void Send(string message) => _ = SendAsync(HttpMethod.Post, "messages", new StringContent(message, Encoding.UTF8, "text/plain"));

    public async Task<ConnectionStateEventArgs> ConnectAsync()
    {
        var body = new JObject
        {
            ["instanceId"] = _instanceId,
            ["version"] = _version,
            ["buildType"] = _buildType,
            ["product"] = _product,
        };
        try
        {
            var text = await SendAsync(HttpMethod.Post, "instances", new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json")).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<ConnectionStateEventArgs>(text) ?? new ConnectionStateEventArgs();
        }
        catch (ChannelException ex)
        {
            throw new ConnectionException(ex.Message, ex);
        }
        catch (JsonException ex)
        {
            throw new ConnectionException(ex.Message, ex);
        }
    }

    public async Task<Dictionary<string, ActionEntry>> GetEntriesAsync(string name) =>
        Parse<Dictionary<string, ActionEntry>>(await SendAsync(HttpMethod.Get, name + "?product=" + Uri.EscapeDataString(_product), null).ConfigureAwait(false));

    public async Task<ActionEntry> GetEntryAsync(string group, string id) =>
        Parse<ActionEntry>(await SendAsync(HttpMethod.Get, group + "/" + Uri.EscapeDataString(id), null).ConfigureAwait(false));

    public Task<string> GetStringAsync(string path) => SendAsync(HttpMethod.Get, path, null);

    private static T Parse<T>(string text)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
        catch (JsonException ex)
        {
            throw new ChannelException(ex.Message, ex);
        }
    }

    private async Task<string> SendAsync(HttpMethod method, string path, HttpContent content)
    {
        using var request = new HttpRequestMessage(method, path.Contains("://") ? path : _baseUrl + path.TrimStart('/')) { Content = content };
        if (!string.IsNullOrEmpty(_token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        try
        {
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new ChannelException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + text);
            return text;
        }
        catch (HttpRequestException ex)
        {
            throw new ChannelException(ex.Message, ex);
        }
        catch (TaskCanceledException ex)
        {
            throw new ChannelException(ex.Message, ex);
        }
    }
}

using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

// The updater's download of a release archive (missing from the first commit; written from UpdateForm's calls): it
// streams the URL into the file, reports the progress, and ends with one of the completed, cancelled or error callbacks.
public sealed class DownloadJob : IDisposable
{
    private readonly string _url;
    private readonly string _filePath;
    private readonly HttpClient _client;
    private readonly bool _ownsClient;
    private readonly CancellationToken _token;
    private Action<long?, long, double?> _progress;
    private Action _completed;
    private Action _cancelled;
    private Action _error;

    public DownloadJob(string url, string filePath, HttpClient client, CancellationToken token)
    {
        _url = url;
        _filePath = filePath;
        _ownsClient = client == null;
        _client = client ?? new HttpClient();
        _token = token;
    }

    /// <summary>Called with the total size (when known), the bytes received and the percent done (when known).</summary>
    public void AddProgressCallback(Action<long?, long, double?> callback) => _progress += callback;

    public void AddCompletedCallback(Action callback) => _completed += callback;

    public void AddCancelledCallback(Action callback) => _cancelled += callback;

    public void AddErrorCallback(Action callback) => _error += callback;

    public async Task StartDownloadAsync()
    {
        try
        {
            using (var response = await _client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, _token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength;
                using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var target = File.Create(_filePath))
                {
                    var buffer = new byte[81920];
                    long received = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, _token).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, _token).ConfigureAwait(false);
                        received += read;
                        _progress?.Invoke(total, received, total > 0 ? received * 100.0 / total : null);
                    }
                }
            }
        }
        catch (OperationCanceledException) when (_token.IsCancellationRequested)
        {
            File.Delete(_filePath);
            _cancelled?.Invoke();
            return;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is OperationCanceledException)
        {
            Log.Error(ex, "Download of {Url} failed", _url);
            File.Delete(_filePath);
            _error?.Invoke();
            return;
        }

        _completed?.Invoke();
    }

    public void Dispose()
    {
        if (_ownsClient)
            _client.Dispose();
    }
}

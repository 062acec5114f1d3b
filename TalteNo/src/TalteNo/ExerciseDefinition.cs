using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Provides extension methods for programmer readability
/// </summary>
public static class HttpResponseJsonExtensions
{
    private static readonly JsonSerializer Serializer = new JsonSerializer();

    /// <summary>
    /// Reads a response message for its JSON response which can be parsed
    /// </summary>
    public static async Task<JToken> ReadAsJObjectAsync(this HttpResponseMessage response)
    {
        var streamResponse = response.Content;
        using (var streamReader = await streamResponse.ReadAsStreamAsync().ConfigureAwait(false))
        using (var sr = new StreamReader(streamReader))
        using (var reader = new JsonTextReader(sr))
        {
            // A new CancellationToken never signals, so the parse cannot be cancelled. The result
            // can be any JSON token, including an array or a plain value.
            return await JToken.ReadFromAsync(reader, new CancellationToken()).ConfigureAwait(false);
        }
    }
}

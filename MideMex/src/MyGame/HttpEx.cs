/*
 * Parses an HTTP response body as JSON by streaming it directly into a JToken, instead of first
 * reading the whole body into a string.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class HttpResponseExtensions
{

    public static async Task<JToken> ReadJsonAsync(
        this HttpResponseMessage response)
    {
        var content = response.Content;
        // The nested using blocks dispose the JSON reader, text reader and content stream when
        // parsing ends, even if it throws, and ConfigureAwait(false) keeps continuations off the
        // caller's context.
        using (var stream = await content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var streamReader = new StreamReader(stream))
                    using (var jsonReader = new JsonTextReader(streamReader))
                        return
                            await
                                JToken.ReadFromAsync(
                                    jsonReader,
                                    default(CancellationToken))
                                    .ConfigureAwait(false);

    }

    private static readonly JsonSerializer Serializer =
        new JsonSerializer();
}

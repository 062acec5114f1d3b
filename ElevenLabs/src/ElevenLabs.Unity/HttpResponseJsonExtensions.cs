/*
 * Parses an HTTP response body into a Newtonsoft JSON token tree by stacking a stream reader and a
 * JSON text reader over the content stream.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class HttpResponseJsonExtensions
{
    private static readonly JsonSerializer Serializer = CreateSerializer();

    internal static JsonSerializer CreateSerializer()
    {
        return new JsonSerializer();
    }

    public static async Task<JToken> ParseJsonAsync(this HttpResponseMessage response)
    {
        // The using blocks dispose the JSON reader, text reader and content stream only after the
        // awaited parse returns.
        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var reader = new System.IO.StreamReader(stream))
        using (var jsonReader = new JsonTextReader(reader))
        return await JToken.ReadFromAsync(jsonReader, default(System.Threading.CancellationToken)).ConfigureAwait(false);
    }
}

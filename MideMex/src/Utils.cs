/*
 * Extension that parses an HTTP response body into a JSON token, streaming the content instead of
 * loading it as a string first.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonResponseExtensions
{
    public static async Task<JToken> ReadJTokenAsync(this HttpResponseMessage response)
    {
        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var streamReader = new StreamReader(stream))
        using (var jsonReader = new JsonTextReader(streamReader))
        {
            // Parses one JSON value; the using blocks then dispose the readers and the content
            // stream.
            return await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
        }
    }

    private static readonly JsonSerializer Serializer = new JsonSerializer();
}

/*
 * Parses an HTTP response body into a JSON object by reading its content stream through a JSON
 * text reader.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace

public static class HttpResponseExtensions
{
    public static async Task<JObject> ReadJsonAsync(this HttpResponseMessage response)
    {
        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var streamReader = new StreamReader(stream))
        using (var responseReader = new JsonTextReader(streamReader))
            return (JObject)await JToken.ReadFromAsync(responseReader).ConfigureAwait(false);
    }
}

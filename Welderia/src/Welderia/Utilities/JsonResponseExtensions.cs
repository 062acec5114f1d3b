/*
 * Extension method that reads an HTTP response body as a stream and parses it into a JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;

public static class JsonResponseExtensions
{
    private static readonly JsonSerializer Serializer = new JsonSerializer();

    /// <summary>
    /// Deserializes response Stream content to Json JObject
    /// </summary>
    public static async Task<JObject> ReadJsonAsync(this HttpResponseMessage response)
    {
        using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var streamReader = new System.IO.StreamReader(responseStream))
        using (var jsonReader = new JsonTextReader(streamReader))
        {
            // Reads one JSON token; the cast throws InvalidCastException if the body's top level
            // is an array or another non-object token.
            return (JObject)await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
        }
    }
}

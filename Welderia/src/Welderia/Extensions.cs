/*
 * Adds an extension method that reads an HTTP response body and parses it as a single JSON object.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class HttpResponseJsonExtensions
{
    public static async Task<JObject> ReadJsonAsync(this HttpResponseMessage response)
    {
        using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var reader = new StreamReader(stream);
        using var jsonReader = new JsonTextReader(reader);

        // The cast throws InvalidCastException when the body's root token is an array or another
        // non-object value.
        return (JObject) await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
    }

    private static readonly JsonSerializer Serializer = new JsonSerializer();
}

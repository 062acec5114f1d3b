/*
 * Reads an HTTP response body as JSON by streaming it through nested readers instead of buffering
 * it as a string.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonResponseExtensions
{
    private static readonly JsonSerializer _jsonSerializer = CreateSerializer();

    public static async Task<JToken> ReadJsonAsync(this HttpResponseMessage httpResponseContent)
    {
        using (var stream = await httpResponseContent.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var textReader = new StreamReader(stream))
        using (var jsonReader = new JsonTextReader(textReader))
        {
            // Parses one token, whether object, array or value; malformed content makes this
            // throw.
            return await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds a serializer with default settings.
    /// </summary>
    internal static JsonSerializer CreateSerializer()
    {
        return new JsonSerializer();
    }
}

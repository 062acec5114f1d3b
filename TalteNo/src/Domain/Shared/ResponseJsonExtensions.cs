/*
 * Reads an HTTP response body as a JSON token tree by chaining content, stream, text reader and
 * JSON reader through small internal helpers, each doing one step.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ResponseJsonExtensions
{
    private static readonly JsonSerializer Serializer = CreateSerializer();
    internal static JsonSerializer CreateSerializer()
    {
        return new JsonSerializer();
    }
    public static async Task<JToken> ReadJsonAsync(this HttpResponseMessage response)
    {
        // The nested usings dispose in reverse order, so the JSON reader and stream reader close
        // before the content stream does.
        using (var stream = await ReadContentAsStream(GetContent(response)).ConfigureAwait(false))
        {
            using (var streamReader = CreateStreamReader(stream))
            using (var jsonReader = CreateJsonReader(streamReader))
            {
                // No cancellation token is passed, so this read cannot be cancelled; the result
                // may be an object, array or single value.
                return await ReadTokenAsync(jsonReader, default(CancellationToken)).ConfigureAwait(false);
            }
        }
    }
    internal static HttpContent GetContent(HttpResponseMessage response)
    {
        return response.Content;
    }
    internal static Task<System.IO.Stream> ReadContentAsStream(HttpContent content)
    {
        return content.ReadAsStreamAsync();
    }
    internal static System.IO.StreamReader CreateStreamReader(System.IO.Stream stream)
    {
        return new System.IO.StreamReader(stream);
    }
    internal static JsonTextReader CreateJsonReader(System.IO.TextReader reader)
    {
        return new JsonTextReader(reader);
    }
    /// <summary>
    /// Advances the reader to its first token if it has not read yet, then loads one complete token
    /// from there.
    /// </summary>
    internal static Task<JToken> ReadTokenAsync(JsonReader reader, CancellationToken cancellationToken)
    {
        return JToken.ReadFromAsync(reader, cancellationToken);
    }
}

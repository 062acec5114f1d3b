/*
 * Wraps an HttpClient GET and a send with a JSON body so that network failures are logged with the
 * calling member's name and the URL instead of being thrown. Both methods use the same catch
 * structure and return null on a caught failure, so callers must check the response for null.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

public static class HttpClientExtensions
{
    /// <summary>
    /// When callerName is omitted, the compiler fills it with the calling member's name.
    /// </summary>
    public static async Task<HttpResponseMessage> GetAsyncWithLogging(this HttpClient client, string url, [CallerMemberName] string callerName = null)
    {
        try
        {
            return await client.GetAsync(url).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
        {
            Log.Error(ex, Module.o<string>(-912327629), callerName, url);
        }
        catch (AggregateException ex)
        {
            // Walks the InnerException chain starting at ex and logs only entries whose exact type
            // is WebException, so subclasses are skipped.
            foreach (var exception in IterationExtensions
                         .GenerateNonNull<Exception>(ex, e => e.InnerException)
                         .Where(e => e.GetType() == typeof(WebException)))
            {
                Log.Error(exception, Module.p<string>(-938827444), callerName, url);
            }
        }

        // Reached after any caught failure, including an AggregateException with no WebException
        // in its chain; other exception types propagate.
        return null;
    }

    public static async Task<HttpResponseMessage> SendJsonAsync(this HttpClient client, string url, JObject payload, [CallerMemberName] string callerName = null)
    {
        var request = new HttpRequestMessage(new HttpMethod(Module.q<string>(-937592675)), url);
        // payload must be non-null, since ToString is called on it, and the resulting text is sent
        // UTF-8 encoded.
        request.Content = new StringContent(payload.ToString(), Encoding.UTF8, Module.r<string>(-36086254));

        try
        {
            return await client.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
        {
            Log.Error(ex, Module.r<string>(1656221031), callerName, url);
        }
        catch (AggregateException ex)
        {
            // Uses the same exact-type WebException filter as GetAsyncWithLogging.
            foreach (var exception in IterationExtensions
                         .GenerateNonNull<Exception>(ex, e => e.InnerException)
                         .Where(e => e.GetType() == typeof(WebException)))
            {
                Log.Error(exception, Module.o<string>(815814151), callerName, url);
            }
        }

        return null;
    }
}

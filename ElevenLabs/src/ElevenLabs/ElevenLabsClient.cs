/*
 * Wraps HttpClient.SendAsync in three extension methods that build a GET, a raw-string POST or a
 * JSON POST request, send it and return the response. When sending throws one of the caught
 * exception types, the method returns null, so callers must check for null before reading the
 * response. The GET and string POST methods log such failures with the calling member's name,
 * which the compiler supplies through CallerMemberName. An HTTP error status is not caught here,
 * because SendAsync still returns a response for it.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class HttpClientExtensions
{
    public static async Task<HttpResponseMessage> SendWithHeadersAsync(this HttpClient httpClient, string requestUri, Dictionary<string, string> headers = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
    {
        try
        {
            var request = new HttpRequestMessage(new HttpMethod("GET"), requestUri);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // The return value is ignored, so a header the request collection refuses,
                    // such as Content-Type, is dropped without notice.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            return await httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
        {
            Log.Error(ex, "Request failed making HTTP GET request. Caller method: {callerMemberName} Request Uri: {requestUri}", callerMemberName, requestUri);
        }
        catch (AggregateException ex) when (ex is AggregateException)
        {
            // Follows the InnerException chain starting from the aggregate and logs only entries
            // whose type is exactly WebException, so subclasses and other exception types are
            // caught but not logged.
            foreach (var e in EnumerableUnfoldExtensions.UnfoldWhileNotNull<Exception>(ex, inner => inner.InnerException).Where(inner => inner.GetType() == typeof(WebException)))
            {
                Log.Error(e, "Unhandled AggregateException! Request failed making HTTP GET request. Caller method: {callerMemberName} Request Uri: {requestUri}", callerMemberName, requestUri);
            }
        }
        // Reached only after a caught exception, and null stands for no response.
        return null;
    }

    public static async Task<HttpResponseMessage> PostStringAsync(this HttpClient httpClient, string requestUri, string body, string mediaType, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
    {
        var request = new HttpRequestMessage(new HttpMethod("POST"), requestUri);
        // Content-Type is taken from mediaType with a UTF-8 charset, and the body string is sent
        // unchanged.
        request.Content = new StringContent(
            $"{body}",
            Encoding.UTF8,
            mediaType);
        try
        {
            return await httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
        {
            Log.Error(ex, "Request failed making HTTP POST request. Caller method: {callerMemberName} Request Uri: {requestUri}", callerMemberName, requestUri);
        }
        catch (AggregateException ex) when (ex is AggregateException)
        {
            foreach (var e in EnumerableUnfoldExtensions.UnfoldWhileNotNull<Exception>(ex, inner => inner.InnerException).Where(inner => inner.GetType() == typeof(WebException)))
            {
                Log.Error(e, "Unhandled AggregateException! Request failed making HTTP POST request. Caller method: {callerMemberName} Request Uri: {requestUri}", callerMemberName, requestUri);
            }
        }
        return null;
    }

    public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient httpClient, string requestUri, JObject body, Dictionary<string, string> headers = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
    {
        var request = new HttpRequestMessage(new HttpMethod("POST"), requestUri);
        if (body != null)
        {
            // Interpolation calls JObject.ToString(), which writes the object as indented JSON.
            // When body is null, the POST is sent with no content.
            request.Content = new StringContent(
                $"{body}",
                Encoding.UTF8,
                "application/json");
        }
        if (headers != null)
        {
            foreach (var header in headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        // Here both catches end in a null return with nothing logged, unlike the other two
        // methods.
        try
        {
            return await httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
        {
        }
        catch (AggregateException ex) when (ex is AggregateException)
        {
        }
        return null;
    }
}

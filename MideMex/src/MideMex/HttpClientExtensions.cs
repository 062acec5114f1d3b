/*
 * Adds HttpClient extension methods that send one GET or POST request and return the response, or
 * null when sending fails with a network-level exception. Each method builds its own
 * HttpRequestMessage, optionally attaches a UTF-8 string body and extra headers, and awaits
 * SendAsync. Failures are logged through the static Serilog logger with the calling member's name
 * and the URL rather than thrown, so callers must check the result for null. A response with an
 * error status code is still returned, because SendAsync does not throw on status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

/// <summary>
/// No state is kept between calls, so the same HttpClient can be reused for every method here.
/// </summary>
public static class HttpClientExtensions {
  public static async Task<HttpResponseMessage> GetWithHeadersAsync(
    this HttpClient client,
    string url,
    Dictionary<string, string> headers = null,
    [CallerMemberName] string callerName = null)
  {
    // Stays null unless SendAsync completes, so any caught failure below makes the method return
    // null.
    HttpResponseMessage response = null;
    try {
      var m = new HttpRequestMessage(new HttpMethod("GET"), url);
      if (headers != null) {
        foreach (var kvp in headers) {
          // Skips format checks on the value; a header that belongs on content, such as
          // Content-Type, is rejected by the request header collection and silently dropped.
          m.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
        }
      }
      // ConfigureAwait(false) lets the continuation run without the caller's synchronization
      // context.
      response = await client.SendAsync(m).ConfigureAwait(false);
    } catch (WebException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (HttpRequestException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (SocketException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (AggregateException ae) {
      // Walks the chain of inner exceptions and logs only those whose exact type is WebException;
      // subclasses and other types in the chain are not logged.
      foreach (var ie in SequenceExtensions.Iterate<Exception>(ae, ex => ex.InnerException).Where(ex => ex.GetType() == typeof(WebException))) {
        Log.Error(ie, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
      }
    }

    // Exceptions outside the caught types, such as a TaskCanceledException from a timeout,
    // propagate to the caller instead of yielding null.
    return response;
  }

  public static async Task<HttpResponseMessage> PostStringAsync(
    this HttpClient client,
    string url,
    string body,
    string mediaType,
    [CallerMemberName] string callerName = null)
  {
    HttpResponseMessage response = null;
    try {
      var m = new HttpRequestMessage(new HttpMethod("POST"), url);
      // A null body throws here, outside the caught exception types, so the error reaches the
      // caller and no request is sent.
      m.Content = new StringContent(body.ToString(), Encoding.UTF8, mediaType);
      response = await client.SendAsync(m).ConfigureAwait(false);
    } catch (WebException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (HttpRequestException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (SocketException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (AggregateException ae) {
      foreach (var ie in SequenceExtensions.Iterate<Exception>(ae, ex => ex.InnerException).Where(ex => ex.GetType() == typeof(WebException))) {
        Log.Error(ie, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
      }
    }

    return response;
  }

  public static async Task<HttpResponseMessage> PostJsonAsync(
    this HttpClient client,
    string url,
    JObject body,
    [CallerMemberName] string callerName = null)
  {
    HttpResponseMessage response = null;
    try {
      var m = new HttpRequestMessage(new HttpMethod("POST"), url);
      // Serializes the JObject with its default formatting and sets the media type to
      // application/json.
      m.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
      response = await client.SendAsync(m).ConfigureAwait(false);
    } catch (WebException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (HttpRequestException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (SocketException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (AggregateException ae) {
      foreach (var ie in SequenceExtensions.Iterate<Exception>(ae, ex => ex.InnerException).Where(ex => ex.GetType() == typeof(WebException))) {
        Log.Error(ie, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
      }
    }

    return response;
  }

  public static async Task<HttpResponseMessage> PostJsonWithHeadersAsync(
    this HttpClient client,
    string url,
    JObject body,
    Dictionary<string, string> headers = null,
    [CallerMemberName] string callerName = null)
  {
    HttpResponseMessage response = null;
    try {
      var m = new HttpRequestMessage(new HttpMethod("POST"), url);
      // A null body sends the POST with no content at all, not an empty JSON object.
      if (body != null) {
        m.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
      }
      if (headers != null) {
        foreach (var kvp in headers) {
          m.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
        }
      }
      response = await client.SendAsync(m).ConfigureAwait(false);
    } catch (WebException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (HttpRequestException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (SocketException e) {
      Log.Error(e, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
    } catch (AggregateException ae) {
      foreach (var ie in SequenceExtensions.Iterate<Exception>(ae, ex => ex.InnerException).Where(ex => ex.GetType() == typeof(WebException))) {
        Log.Error(ie, "MideMexAPI: Error while {DoingWhat} in {RemoteUrl}.", callerName, url);
      }
    }

    // Null here means a logged network failure; any response, including 4xx or 5xx, is returned as
    // is.
    return response;
  }
}

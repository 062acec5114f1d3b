/*
 * Extension methods that send one HTTP request through a caller-supplied HttpClient and turn
 * network failures into a null result instead of an exception. Each method builds an
 * HttpRequestMessage, optionally adds headers or a string body, and awaits SendAsync with
 * ConfigureAwait(false). The first two log caught failures with the calling member's name and the
 * URI, while the JSON variant drops them silently. Callers must check for null before reading the
 * response status.
 */
using System;
using System.Collections.Generic;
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
	public static async Task<HttpResponseMessage> SendWithHeadersAsync(this HttpClient client, string requestUri, Dictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(Module.o<string>(1587941413)), requestUri);
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					// TryAddWithoutValidation skips value parsing, and a header it refuses is
					// silently dropped because its bool result is ignored.
					request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return await client.SendAsync(request).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
		{
			// Exceptions matching neither this filter nor AggregateException propagate to the
			// caller.
			Log.Error(ex, Module.p<string>(-1911606260), callerName, requestUri);
		}
		catch (AggregateException ex)
		{
			// Only exceptions whose exact type is WebException are logged, found along the
			// InnerException chain, so subclasses and other inner types are passed over, and null
			// is still returned.
			foreach (Exception webException in IterationExtensions.IterateNonNull<Exception>(ex, e => e.InnerException).Where(e => e.GetType() == typeof(WebException)))
			{
				Log.Error(webException, Module.q<string>(975063038), callerName, requestUri);
			}
		}
		return null;
	}

	public static async Task<HttpResponseMessage> SendStringContentAsync(this HttpClient client, string requestUri, string body, string contentType, [CallerMemberName] string callerName = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(Module.q<string>(-792977277)), requestUri);
		// The body is built before the try block, so a null body throws here instead of producing
		// a null result.
		request.Content = new StringContent(body.ToString(), Encoding.UTF8, contentType);
		try
		{
			return await client.SendAsync(request).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
		{
			Log.Error(ex, Module.p<string>(-2016093745), callerName, requestUri);
		}
		catch (AggregateException ex)
		{
			foreach (Exception webException in IterationExtensions.IterateNonNull<Exception>(ex, e => e.InnerException).Where(e => e.GetType() == typeof(WebException)))
			{
				Log.Error(webException, Module.r<string>(1812476409), callerName, requestUri);
			}
		}
		return null;
	}

	public static async Task<HttpResponseMessage> SendJsonWithHeadersAsync(this HttpClient client, string requestUri, JObject json, Dictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(Module.q<string>(-792977277)), requestUri);
		if (json != null)
		{
			// With null json the request is sent with no content at all.
			request.Content = new StringContent(json.ToString(), Encoding.UTF8, Module.p<string>(-1578413024));
		}
		if (headers != null)
		{
			foreach (KeyValuePair<string, string> header in headers)
			{
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
		}
		try
		{
			return await client.SendAsync(request).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
		{
		}
		catch (AggregateException)
		{
		}
		// Both catch blocks above discard failures without logging, so null is the only sign that
		// the send failed.
		return null;
	}
}

/*
 * Extension methods on HttpClient that send a request and return the response, or null when a
 * caught network failure occurs, logging it through Serilog with the calling member's name and the
 * URL. Each method builds its own HttpRequestMessage, with the HTTP method taken from a Module
 * call, and awaits SendAsync without capturing the synchronization context. Exceptions that
 * neither catch filter accepts reach the caller.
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
using Serilog;

public static class HttpClientExtensions
{
	public static async Task<HttpResponseMessage> SendRequestAsync(this HttpClient client, string url, Dictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(Module.p<string>(227195206)), url);
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					// TryAddWithoutValidation skips format checks, so header values go out as
					// given.
					request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return await client.SendAsync(request).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
		{
			Log.Error(ex, Module.s<string>(1200521821), callerName, url);
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			// FromHierarchy walks the InnerException chain, and only exceptions whose exact type
			// is WebException are logged, so subclasses of it are skipped.
			IEnumerable<Exception> webExceptions = AggregateExceptionExtensions.FromHierarchy<Exception>(ex, e => e.InnerException)
				.Where(e => e.GetType() == typeof(WebException));
			foreach (Exception inner in webExceptions)
			{
				Log.Error(inner, Module.s<string>(1200521821), callerName, url);
			}
		}
		// Callers must treat null as a logged failure.
		return null;
	}

	public static async Task<HttpResponseMessage> PostStringAsync(this HttpClient client, string url, string body, string contentType, [CallerMemberName] string callerName = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(Module.q<string>(-339684583)), url);
		// A null body throws here, before the try block, so that exception reaches the caller.
		request.Content = new StringContent(body.ToString(), Encoding.UTF8, contentType);
		try
		{
			return await client.SendAsync(request).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is SocketException)
		{
			Log.Error(ex, Module.r<string>(1597687022), callerName, url);
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			IEnumerable<Exception> webExceptions = AggregateExceptionExtensions.FromHierarchy<Exception>(ex, e => e.InnerException)
				.Where(e => e.GetType() == typeof(WebException));
			foreach (Exception inner in webExceptions)
			{
				Log.Error(inner, Module.q<string>(2109011871), callerName, url);
			}
		}
		return null;
	}
}

/*
 * Extension methods on HttpClient build a request, send it through SendAsync and return the
 * response, or null when sending throws a caught network-type exception. The first three methods
 * log a caught WebException, HttpRequestException or SocketException with the caller's member name
 * and URI. For an AggregateException, they walk its InnerException chain through
 * HierarchyExtensions.FromHierarchy and log only entries whose exact type is WebException.
 * PostJsonFormAsync catches the same exceptions but logs nothing. Other exception types reach the
 * caller, and callers must check for a null response.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

public static class HttpClientPostExtensions
{
	/// <summary>
	/// Builds a GET request with no body; each form entry becomes a request header added without
	/// header validation, and a null form sends the request with no extra headers.
	/// </summary>
	public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string requestUri, Dictionary<string, string> form = null, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage ds = new HttpRequestMessage(new HttpMethod("GET"), requestUri);
			if (form != null)
				foreach (KeyValuePair<string, string> dt in form)
					ds.Headers.TryAddWithoutValidation(dt.Key, dt.Value);
			// ConfigureAwait(false) lets the continuation run without returning to the caller's
			// synchronization context.
			HttpResponseMessage result = await client.SendAsync(ds).ConfigureAwait(continueOnCapturedContext: false);
			return result;
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is System.Net.Sockets.SocketException)
		{
			Log.Error(ex, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			// The exact GetType comparison skips subclasses of WebException and any other
			// exception type in the chain; if nothing matches, nothing is logged and null is still
			// returned.
			foreach (Exception e in Enumerable.Where(HierarchyExtensions.FromHierarchy<Exception>(ex, inner => inner.InnerException), inner => inner.GetType() == typeof(WebException)))
				Log.Error(e, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		// Reached only after a caught exception, so null is the failure signal for the caller.
		HttpResponseMessage result2 = null;
		return result2;
	}

	public static async Task<HttpResponseMessage> PostStringAsync(this HttpClient client, string requestUri, string content, string contentType, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage hf = new HttpRequestMessage(new HttpMethod("POST"), requestUri);
			// A null content throws NullReferenceException here, which no catch filter matches, so
			// it propagates to the caller.
			hf.Content = new StringContent(content.ToString(), Encoding.UTF8, contentType);
			HttpResponseMessage result = await client.SendAsync(hf).ConfigureAwait(continueOnCapturedContext: false);
			return result;
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is System.Net.Sockets.SocketException)
		{
			Log.Error(ex, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			foreach (Exception e in Enumerable.Where(HierarchyExtensions.FromHierarchy<Exception>(ex, inner => inner.InnerException), inner => inner.GetType() == typeof(WebException)))
				Log.Error(e, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		HttpResponseMessage result2 = null;
		return result2;
	}

	public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient client, string requestUri, JObject json, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage ds = new HttpRequestMessage(new HttpMethod("POST"), requestUri);
			// The JObject is serialized with JObject.ToString's default formatting and sent as
			// UTF-8 application/json; a null json throws before sending and escapes the catch
			// filters.
			ds.Content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");
			HttpResponseMessage result = await client.SendAsync(ds).ConfigureAwait(continueOnCapturedContext: false);
			return result;
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is System.Net.Sockets.SocketException)
		{
			Log.Error(ex, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			foreach (Exception e in Enumerable.Where(HierarchyExtensions.FromHierarchy<Exception>(ex, inner => inner.InnerException), inner => inner.GetType() == typeof(WebException)))
				Log.Error(e, "{ClassName} request failed, url: '{uri}'", callerName, requestUri);
		}
		HttpResponseMessage result2 = null;
		return result2;
	}

	public static async Task<HttpResponseMessage> PostJsonFormAsync(this HttpClient client, string requestUri, JObject json, Dictionary<string, string> form = null, [CallerMemberName] string callerName = null)
	{
		try
		{
			HttpRequestMessage hf = new HttpRequestMessage(new HttpMethod("POST"), requestUri);
			// A null json is accepted here and sends the POST with no body, while form entries go
			// into headers as in PostFormAsync.
			if (json != null)
				hf.Content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");
			if (form != null)
				foreach (KeyValuePair<string, string> hi in form)
					hf.Headers.TryAddWithoutValidation(hi.Key, hi.Value);
			HttpResponseMessage result = await client.SendAsync(hf).ConfigureAwait(continueOnCapturedContext: false);
			return result;
		}
		catch (Exception ex) when (ex is WebException || ex is HttpRequestException || ex is System.Net.Sockets.SocketException)
		{
		}
		catch (Exception ex) when (ex is AggregateException)
		{
			// The chain is still walked, but matches are discarded, so any failure here yields
			// null without a log entry.
			foreach (Exception _ in Enumerable.Where(HierarchyExtensions.FromHierarchy<Exception>(ex, inner => inner.InnerException), inner => inner.GetType() == typeof(WebException)))
			{
			}
		}
		HttpResponseMessage result2 = null;
		return result2;
	}
}

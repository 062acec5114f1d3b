/*
 * Builds a URL query string from a dictionary by joining key=value pairs with '&'; only the values
 * are URL-encoded, and keys are used as given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

public static class QueryStringExtensions
{
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static string ToArgumentString(this IDictionary<string, string> arguments)
	{
		return string.Join("&", from a in arguments
			select a.Key + "=" + WebUtility.UrlEncode(a.Value));
	}
}

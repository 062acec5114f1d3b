/*
 * Builds an ampersand-joined key=value query string, URL-encoding each value but leaving keys
 * unencoded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringExtensions
{
    public static string ToQueryString(this IDictionary<string, string> parameters) => string.Join("&", parameters.Select(kv => kv.Key + "=" + WebUtility.UrlEncode(kv.Value)));
}

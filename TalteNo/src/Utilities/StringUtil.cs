/*
 * Joins dictionary entries into an ampersand-separated key=value query string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringExtensions
{
    public static string ToUrlParameters(this IDictionary<string, string> parameters) =>
            string.Join("&", parameters.Select(pair => pair.Key + "=" + WebUtility.UrlEncode(pair.Value)));
}

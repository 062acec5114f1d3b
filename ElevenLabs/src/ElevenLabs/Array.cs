/*
 * Joins dictionary entries into an ampersand-separated query string, URL-encoding each value but
 * leaving keys as given.
 */
using System.Collections.Generic;
using System.Linq;

public static class QueryStringHelper
{
    public static string ToQueryString(this IDictionary<string, string> b)
    {
        return string.Join("&", b.Select(x => x.Key + "=" + System.Net.WebUtility.UrlEncode(x.Value)));
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class Ext
{
    /// <summary>
    /// Encodes this dictionary as query string with URL-encoded values.
    /// </summary>
    public static string ToQueryString(this System.Collections.Generic.IDictionary<string, string> dict)
    {
        // Only values are URL-encoded; keys go in unchanged. An empty dictionary yields an empty
        // string.
        return string.Join("&", dict.Select(kvp => kvp.Key + "=" + WebUtility.UrlEncode(kvp.Value)));
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringExtensions
{
    /// <summary>
    /// Joins the key/value pairs into a query string, URL-encoding each value.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    public static string ToQueryString(this IDictionary<string, string> parameters)
    {
        // Only values are URL-encoded; keys are concatenated exactly as given.
        return string.Join("", parameters.Select(pair => pair.Key + "" + WebUtility.UrlEncode(pair.Value)));
    }
}

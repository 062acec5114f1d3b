/*
 * Joins a dictionary into one query-style string: each pair becomes key, separator, URL-encoded
 * value, joined by another separator. Only the values are encoded; keys are inserted unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

public static class DictionaryExtensions {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToQueryString(this IDictionary<string, string> values) {
        return string.Join(Module.p<string>(-527050436), 
            values.Select(x => x.Key + Module.t<string>(-1270596446) + WebUtility.UrlEncode(x.Value)));
    }
}

/*
 * Extension helpers: one joins dictionary pairs into a query string, URL-encoding values but not
 * keys; the others lazily generate a sequence from a seed by repeated stepping while a condition
 * holds or until null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

public static class Extensions {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToQueryString(this IDictionary<string, string> Source)
        => string.Join("&", Source.Select(x => $"{x.Key}={WebUtility.UrlEncode(x.Value)}"));
}

public static class SequenceExtensions {
    public static IEnumerable<T> GenerateWhile<T>(this T seed, Func<T, T> accumulator, Func<T, bool> predicate) {

        var nextLevel = seed;

        // The predicate runs before each yield, so a failing seed, such as a null seed for
        // GenerateUntilNull, yields nothing.
        while (predicate(nextLevel)) {
            yield return nextLevel;
            nextLevel = accumulator(nextLevel);
        };
    }

    public static IEnumerable<T> GenerateUntilNull<T>(this T seed, Func<T, T> accumulator) where T : class
        => seed.GenerateWhile(accumulator, p => p != null);
}

/*
 * Builds lazy sequences by repeatedly applying a step function, stopping at the first value that
 * fails a check.
 */
using System.Collections.Generic;

public static class UnfoldExtensions
{
    public static IEnumerable<T> UnfoldWhile<T>(this T seed, System.Func<T, T> next, System.Func<T, bool> condition)
    {
        // The seed is yielded before any check, so it appears even when it fails the condition,
        // including a null seed in UnfoldWhileNonNull.
        yield return seed;
        while (true)
        {
            seed = next(seed);
            if (condition(seed) == false)
                break;
            yield return seed;
        }
    }
    public static IEnumerable<T> UnfoldWhileNonNull<T>(this T seed, System.Func<T, T> next) where T : class
    {
        return seed.UnfoldWhile(next, value => value != null);
    }
}

/*
 * Lazily yields a seed and its successive function results, stopping before the first failing or
 * null value.
 */
using System;
using System.Collections.Generic;

public static class IterationExtensions
{
    public static IEnumerable<T> IterateWhile<T>(this T seed, Func<T, T> function, Func<T, bool> condition)
    {
        // The condition is checked before each yield, so a failing seed yields nothing.
        for (var current = seed; condition(current); current = function(current))
        {
            yield return current;
        }
    }

    public static IEnumerable<T> IterateNonNull<T>(this T seed, Func<T, T> function) where T : class
    {
        return seed.IterateWhile(function, s => s != null);
    }
}

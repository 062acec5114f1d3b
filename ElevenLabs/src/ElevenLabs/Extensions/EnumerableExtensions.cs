/*
 * Builds lazy sequences by repeatedly applying a step function to a seed for as long as a
 * predicate holds.
 */
using System;
using System.Collections.Generic;

public static class EnumerableUnfoldExtensions
{
    public static IEnumerable<T> Unfold<T>(this T seed, Func<T, T> step, Func<T, bool> predicate)
    {
        var next = seed;

        // The predicate is checked before each yield, so a seed that fails it produces an empty
        // sequence and step is never called.
        while (predicate(next))
        {
            yield return next;
            next = step(next);
        }
    }

    public static IEnumerable<T> UnfoldWhileNotNull<T>(this T seed, Func<T, T> step) where T : class
    {
        return seed.Unfold(step, x => x != null);
    }
}

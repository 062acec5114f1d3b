/*
 * Builds lazy sequences by applying a step function to a seed again and again until a predicate
 * fails.
 */
using System;
using System.Collections.Generic;

public static class SequenceExtensions
{
    public static IEnumerable<T0> GenerateWhile<T0>(this T0 seed, Func<T0, T0> step, Func<T0, bool> predicate)
    {
        for (T0 current = seed; predicate(current); current = step(current))
        {
            yield return current;
        }
    }

    public static IEnumerable<T0> Iterate<T0>(this T0 seed, Func<T0, T0> step) where T0 : class
    {
        // A null seed yields an empty sequence.
        return seed.GenerateWhile(step, item => item != null);
    }
}

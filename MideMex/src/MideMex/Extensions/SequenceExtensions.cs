/*
 * Lazily generates sequences by repeatedly applying a step to a seed until a condition fails or
 * null appears.
 */
using System;
using System.Collections.Generic;

public static class SequenceExtensions
{
    public static IEnumerable<T> IterateWhile<T>(this T seed, Func<T, T> step, Func<T, bool> condition)
    {
        // The condition is checked before each yield, so a failing seed yields nothing.
        while (condition(seed))
        {
            yield return seed;
            seed = step(seed);
        }
    }


    public static IEnumerable<T> Iterate<T>(this T seed, Func<T, T> step) where T : class => seed.IterateWhile(step, i => i != null);
}

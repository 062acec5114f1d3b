/*
 * Extension methods that shuffle a list in place and pick a random element from a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

internal static class CollectionExtensions
{
    private static Random random = new Random(DateTime.UtcNow.Millisecond);

    public static void Shuffle<T>(this IList<T> list)
    {
        int index = list.Count;
        while (index > 1)
        {
            --index;
            // Drawing from 0 to index inclusive lets an element stay put, as the Fisher–Yates
            // shuffle requires.
            int num = ThreadRandom.Instance.Next(index + 1);
            T obj = list[num];
            list[num] = list[index];
            list[index] = obj;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T PickRandom<T>(this IEnumerable<T> list)
    {
        // Count enumerates the sequence once and Skip enumerates it again; empty input gives -1
        // and throws.
        int max = list.Count<T>() - 1;
        if (max < 0)
            throw new ArgumentException(nameof(list));
        int num = CollectionExtensions.random.Next(max + 1);
        if (num == 0)
            return list.First<T>();
        return list.Skip<T>(num).First<T>();
    }
}

/*
 * Supplies random helpers and a word transform: each thread lazily builds its own Random for
 * Shuffle's in-place permutation, selectRandom draws from a shared class-wide generator, and
 * WrapStarredWords drops the leading asterisk from starred words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

internal static class ThreadLocalRandom
{
    [ThreadStatic]
    private static Random _local;

    public static Random Instance
    {
        get
        {
            // The seed mixes the tick count with the thread id, so threads that start in the same
            // tick get different sequences.
            return _local ?? (_local = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
        }
    }
}

internal static class RandomPicker
{
    private static Random rng = new Random(DateTime.UtcNow.Millisecond);

    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // Fisher-Yates from the end: with 3 items, slot 2 swaps with a random slot 0..2, then
            // slot 1 swaps with slot 0..1.
            int k = ThreadLocalRandom.Instance.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T selectRandom<T>(this IEnumerable<T> list)
    {
        // Empty input throws; with total 3 and index 2, Skip(2) returns the third item.
        int total = list.Count();

        if (total <= 0)
            throw new ArgumentException("One item minimum.");

        int index = rng.Next(total);

        if (index == 0)
            return list.First();

        return list.Skip(index).First();
    }
}


public static class SsmlTemplates
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string WrapStarredWords(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        text = text.Trim();
        
        // Repeated spaces produce empty entries, which Join keeps, so the spacing between words is
        // preserved.
        var wordArray = text.Split(new char[] { ' ' });

        for (int i = 0; i < wordArray.Length; i++)
        {
            if (wordArray[i].Length > 0)
            {
                if (wordArray[i][0] == '*')
                    wordArray[i] = "" + wordArray[i].Substring(1) + "";
            }
        }
        return $"{string.Join(" ", wordArray)}";
    }
}

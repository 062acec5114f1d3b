/*
 * Gives each thread its own lazily created Random, seeded with the tick count and thread id so
 * that threads differ.
 */
using System;
using System.Threading;

internal static class ThreadRandom
{
    [ThreadStatic]
    private static Random Random;

    public static Random Instance { get => ThreadRandom.Random ?? (ThreadRandom.Random = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId)); }
}

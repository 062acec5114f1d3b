using System;

/// <summary>The shared random numbers for voice and message picks (missing from the first commit; written from its callers).</summary>
public static class RandomSource
{
    private static readonly Random Random = new Random();

    /// <summary>A number from minValue to maxValue, both included: callers pick an index with (0, Count - 1).</summary>
    public static int Next(int minValue, int maxValue)
    {
        lock (Random)
            return Random.Next(minValue, maxValue + 1);
    }

    public static double NextDouble()
    {
        lock (Random)
            return Random.NextDouble();
    }
}

/*
 * Exception whose message is the given engine name followed by " engine not found!" and that keeps
 * no other data.
 */
using System;
using System.Runtime.CompilerServices;

public class SuffixedException : Exception
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SuffixedException(string engine)
      : base(engine + " engine not found!")
    {
    }
}

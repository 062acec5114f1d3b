/*
 * Exception for a missing entry that appends a space to the given message.
 */
using System;
using System.Runtime.CompilerServices;

public class EntryNotFoundException : Exception
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EntryNotFoundException(string exception) : base(exception + " ")
    {
    }
}

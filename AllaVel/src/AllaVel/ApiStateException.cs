/*
 * Exception type carrying only an optional message, with no extra data.
 */
using System;

public class ApiStateException : Exception
{
    public ApiStateException()
    {
    }

    public ApiStateException(string message)
        : base(message)
    {
    }
}

/*
 * Exception type carrying only an optional message, with no extra data.
 */
using System;

public class ApiException : Exception
{
    public ApiException()
    {
    }

    public ApiException(string message)
        : base(message)
    {
    }
}

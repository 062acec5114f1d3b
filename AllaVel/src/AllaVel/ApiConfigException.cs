/*
 * Exception type carrying only an optional message, with no extra data.
 */
using System;

public class ApiConfigException : Exception
{
    public ApiConfigException()
    {
    }

    public ApiConfigException(string message)
        : base(message)
    {
    }
}

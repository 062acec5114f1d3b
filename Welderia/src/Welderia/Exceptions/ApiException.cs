/*
 * Exception carrying only a message, built by forwarding to Exception's constructors.
 */
using System;

public class ApiException : Exception
{
    public ApiException() : base()
    {
    }
    public ApiException(string message) : base(message)
    {
    }
}

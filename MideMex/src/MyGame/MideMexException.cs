/*
 * Exception with an optional HTTP status code; the message-only constructor leaves StatusCode at
 * its default of 0.
 */
using System;
using System.Net;

public class MideMexException : Exception
{
    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode
    {
        get { return _statusCode; }
    }

    public MideMexException(string message): base(message)
    {
    }

    public MideMexException(HttpStatusCode statusCode, string message): base(message)
    {
        _statusCode = statusCode;
    }
}

/*
 * Exception that carries an HTTP status code with its message; the message-only constructor leaves
 * StatusCode at its default of zero.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode
    {
        get { return _statusCode; }
    }

    public HttpStatusException(string message) : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode statusCode, string text) : base(text)
    {
        _statusCode = statusCode;
    }
}

/*
 * Exception that can carry an HTTP status code alongside its message, exposed read-only.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    /// <summary>
    /// Leaves StatusCode at its default value of zero.
    /// </summary>
    public HttpStatusException(string message)
        : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode statusCode, string message)
        : base(message)
    {
        _statusCode = statusCode;
    }

    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode
    {
        get { return _statusCode; }
    }
}

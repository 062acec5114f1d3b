/*
 * Exception pairing an error message with a read-only HTTP status code.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode => _statusCode;

    /// <summary>
    /// StatusCode stays at the enum default, zero.
    /// </summary>
    public HttpStatusException(string message) : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode statusCode, string message)
        : base(message)
    {
        _statusCode = statusCode;
    }
}

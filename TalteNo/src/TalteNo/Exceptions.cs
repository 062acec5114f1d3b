/*
 * An exception carrying an optional HTTP status code, fixed at construction and exposed read-only.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    /// <summary>
    /// Leaves StatusCode at zero, the enum default.
    /// </summary>
    public HttpStatusException(string message) : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode status, string message) : base(message)
    {
        _statusCode = status;
    }

    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode
    {
        get { return _statusCode; }
    }
}

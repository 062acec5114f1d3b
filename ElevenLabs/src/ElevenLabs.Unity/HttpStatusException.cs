/*
 * Exception that carries an HTTP status code with its message; the message-only constructor leaves
 * StatusCode at the enum default of zero.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _httpStatus;
    public HttpStatusCode StatusCode => _httpStatus;

    public HttpStatusException(string message) : base(message) { }

    public HttpStatusException(HttpStatusCode httpStatus, string message) : base(message)
    {
        _httpStatus = httpStatus;
    }
}

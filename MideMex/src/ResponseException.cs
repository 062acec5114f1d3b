/*
 * An exception that pairs an HTTP status code with its message.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode statusCode;
    public HttpStatusCode StatusCode => statusCode;

    /// <summary>
    /// StatusCode stays at the enum's default value of zero here.
    /// </summary>
    public HttpStatusException(string message) : base(message) { }

    public HttpStatusException(HttpStatusCode statusCode, string message) : base(message)
    {
        this.statusCode = statusCode;
    }
}

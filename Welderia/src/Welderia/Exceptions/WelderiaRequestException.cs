/*
 * Exception that can carry an HTTP status code alongside its message.
 */
using System;
using System.Net;

public class WelderiaRequestException : Exception
{
    private readonly HttpStatusCode _httpStatusCode;
    public HttpStatusCode StatusCode { get { return _httpStatusCode; } }


    /// <summary>
    /// StatusCode keeps its default value, zero, when this constructor is used.
    /// </summary>
    public WelderiaRequestException(string message) : base(message)
    {
    }

    public WelderiaRequestException(HttpStatusCode statusCode, string message) : base(message)
    {
        _httpStatusCode = statusCode;
    }
}

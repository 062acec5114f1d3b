/*
 * Defines three exception types; only HttpStatusException carries extra data, an HTTP status code.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode statusCode;

    public HttpStatusCode StatusCode
    {
        get => statusCode;
    }

    /// <summary>
    /// Leaves StatusCode at the enum's default of zero, which matches no defined HTTP status.
    /// </summary>
    public HttpStatusException(string message)
        : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode statusCode, string message)
        : base(message)
    {
        this.statusCode = statusCode;
    }
}

public class ApiException : Exception
{
    public ApiException()
    {}
    public ApiException(string message) : base(message)
    {}
}

public class ProcessException : Exception
{
    public ProcessException()
    { }
    public ProcessException(string message) : base(message)
    { }
}

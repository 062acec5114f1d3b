using System;
using System.Net;

/// <summary>
/// Represents an error not containing a response from Twitch API.
/// </summary>
public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _statusCode;
    
    /// <summary>
    /// Gets the HTTP status code.
    /// </summary>
    public HttpStatusCode StatusCode => _statusCode;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpStatusException"/> class
    /// with the specified HTTP status and message.
    /// </summary>
    /// <param name="statusCode">The status of the response.</param>
    /// <param name="message">The message describing the error.</param>
    public HttpStatusException(HttpStatusCode statusCode, string message) : base(message)
    {
        // The code is stored beside the base message so handlers can test the status directly
        // rather than reading Message.
        _statusCode = statusCode;
    }
}

using System;
using System.Net.Http;
using System.Runtime.CompilerServices;

/// <summary>
/// Represents an error returned by Twitch API.
/// </summary>
public class ApiErrorException : Exception
{
    private readonly RateLimit _response;
    
    /// <summary>
    /// Gets the error object.
    /// </summary>
    public RateLimit Response => _response;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiErrorException"/> class with the specified error.
    /// </summary>
    /// <param name="error">The error.</param>
    public ApiErrorException(RateLimit error)
    {
        _response = error;
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiErrorException"/> class
    /// with a specified deserialized <see cref="RateLimit"/> object.
    /// </summary>
    /// <param name="response">The response received from Twitch API.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ApiErrorException(HttpResponseMessage response)
    {
        var result = RateLimit.FromResponse(response);

        // FromResponse returning null makes this constructor throw a plain Exception instead, so a
        // handler catching only ApiErrorException misses unreadable error bodies.
        if (result == null) throw CreateException("Cannot deserialize the error JSON object.");

        _response = result;
    }

    /// <summary>
    /// Returns a plain Exception, not ApiErrorException, so it cannot be confused with a parsed API
    /// error.
    /// </summary>
    internal static Exception CreateException(string message)
    {
        return new Exception(message);
    }
}

using System;

/// <summary>
/// Represents an error caused from incorrect parameters.
/// </summary>
public class InvalidParameterException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidParameterException"/> class
    /// with the specified message.
    /// </summary>
    /// <param name="message">The message describing the error.</param>
    public InvalidParameterException(string message) : base(message)
    {
    }
}

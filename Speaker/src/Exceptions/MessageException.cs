/*
 * Exception that passes its message to Exception unchanged and adds no suffix or extra data.
 */
using System;

public class MessageException : Exception
{
    public MessageException(string message)
      : base(message)
    {
    }
}

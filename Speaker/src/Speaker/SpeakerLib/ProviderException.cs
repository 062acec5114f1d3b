/*
 * Exception that passes its message unchanged to the base Exception.
 */
using System;

public class ProviderException : Exception
{
    public ProviderException(string exception) : base(exception)
    {
    }
}

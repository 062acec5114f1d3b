/*
 * Plain exception whose two constructors just forward to Exception's constructors.
 */
using System;

public class ApiClientException : Exception
{
    public ApiClientException() : base()
    {
    }
    public ApiClientException(string message) : base(message)
    {
    }
}

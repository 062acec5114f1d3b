/*
 * Exception whose message adds a fixed suffix to the given text, while Details keeps that text
 * unchanged.
 */
using System;
using System.Runtime.CompilerServices;

public class DetailedException : Exception
{
    private string _details;

    public string Details
    {
        get
        {
            return this._details;
        }
        set
        {
            this._details = value;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DetailedException(string message)
      : base(message + " wrong or empty parameter!")
    {
        this.Details = message;
    }
}

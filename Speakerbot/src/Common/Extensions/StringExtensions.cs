using System;
using System.Globalization;

public static class InvariantDoubleExtensions
{
    /// <summary>
    /// Only the decimal separator is overridden, so "1.5" parses as 1.5 regardless of the current
    /// culture.
    /// </summary>
    private static readonly NumberFormatInfo _numberFormatInfo = new()
    {
        NumberDecimalSeparator = "."
    };

    /// <summary>
    /// Converts a numeric string into a double, using the '.' as decimal separator.
    /// </summary>
    /// <param name="source">The source.</param>
    public static double ToInvariantDouble(this string source)
    {
        // Empty or malformed input yields 0 rather than throwing.
        try
        {
            return Convert.ToDouble(source, _numberFormatInfo);
        }
        catch (Exception)
        {
            // Discard, return zero
            return 0;
        }
    }
}

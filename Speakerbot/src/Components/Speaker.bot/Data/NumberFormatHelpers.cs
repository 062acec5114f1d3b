/*
 * Parses a number with a period as decimal separator, whatever the current culture, and returns 0
 * on failure.
 */
using System;

public static class StringNumberExtensions
{
    private static readonly System.Globalization.NumberFormatInfo _nfi = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };

    public static double ToInvariantDouble(this String s)
    {
        try
        {
            return Convert.ToDouble(s, _nfi);
        }
        catch (Exception)
        {
        }
        // Reached when conversion throws, so text like "abc" or "1,5,3" yields 0.
        return 0D;
    }
}

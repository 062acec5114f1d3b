/*
 * Parses text to a double using '.' as the decimal point, whatever the machine culture, and
 * returns 0 instead of throwing.
 */
using System;

public static class InvariantParsingExtensions
{
    private static readonly System.Globalization.NumberFormatInfo decimalNumberFormatInfo;

    public static double SafeToDouble(this string str)
    {
		try
		{
			return Convert.ToDouble(str, decimalNumberFormatInfo);
		}
		catch (System.Exception)
		{
		}

		// Reached when parsing throws, for example on "abc", so a failure looks the same as a real
		// 0.
		return 0;
    }

    static InvariantParsingExtensions()
    {
		System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
		string numberDecimalSeparator = ".";
		numberFormatInfo.NumberDecimalSeparator = numberDecimalSeparator;
		decimalNumberFormatInfo = numberFormatInfo;
    }
}

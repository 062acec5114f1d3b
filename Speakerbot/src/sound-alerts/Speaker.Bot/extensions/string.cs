/*
 * Converts strings to double using a fixed decimal separator, returning 0 instead of throwing.
 */
using System;
using System.Globalization;

public static class StringExtensions {
    static readonly NumberFormatInfo NumberFormat;

    public static double ToDoubleSafe(this string value) {
        try {
            return Convert.ToDouble(value, NumberFormat);
        }
        catch (Exception) {
            // Any exception from the conversion yields 0, so bad input looks the same as a parsed
            // zero.
            return 0;
        }
    }

    static StringExtensions() {
        NumberFormatInfo format = new NumberFormatInfo();

        format.NumberDecimalSeparator = Module.p<string>(459553104);

        NumberFormat = format;
    }
}

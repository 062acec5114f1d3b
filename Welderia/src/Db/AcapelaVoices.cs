/*
 * Represents an option backed by a string, with two fixed instances; Find matches text to one of
 * them, ignoring case with ordinal rules, and FromString just calls Find.
 */
using System;

public class OptionValue
{
    internal string text;

    /// <summary>
    /// The texts for both options come from Module calls, not literals.
    /// </summary>
    public static readonly OptionValue FirstOption = new OptionValue(Module.q<string>(-1035072010));

    public static readonly OptionValue SecondOption = new OptionValue(Module.r<string>(1854311487));

    public OptionValue(string text)
    {
        this.text = text;
    }

    /// <summary>
    /// Checks FirstOption before SecondOption; text that matches neither gives null rather than an
    /// exception.
    /// </summary>
    public static OptionValue Find(string text)
    {
        if (EqualsIgnoreCase(FirstOption.text, text, StringComparison.OrdinalIgnoreCase))
        {
            return FirstOption;
        }
        if (EqualsIgnoreCase(SecondOption.text, text, StringComparison.OrdinalIgnoreCase))
        {
            return SecondOption;
        }
        return null;
    }

    public static OptionValue FromString(string text)
    {
        return Find(text);
    }

    internal static bool EqualsIgnoreCase(string first, string second, StringComparison comparison)
    {
        return string.Equals(first, second, comparison);
    }
}
